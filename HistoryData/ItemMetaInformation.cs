/*
 * Holder for descriptive fields that callers set freely, with one derived value: the image folder
 * computed from Resource.
 */
using System;
using System.IO;

namespace HistoryData
{
    public class ItemMetaInformation
    {
        public ItemMetaInformation()
        {
        }
        public String Resource { get; set; }
        public String Content { get; set; }
        public String Publisher { get; set; }
        public String YearCreation { get; set; }
        public String YearReturn { get; set; }
        public String License { get; set; }
        public Version Version { get; set; }
        public String DownloadBase { get; set; }
        /// <summary>
        /// A Resource without an extension is taken as a folder and one with an extension as a
        /// file: "data" gives "data/images", and "data/set.xml" gives "data/images" as well; a null
        /// Resource gives null.
        /// </summary>
        public String ImageBase
        {
            get
            {
                if (Resource == null)
                {
                    return null;
                }
                if (Path.GetExtension(Resource) == "")
                {
                    return Path.Combine(Resource, "images");
                }
                return Path.Combine(Path.GetDirectoryName(Resource), "images");
            }
        }
        public String Language { get; set; }
        public bool Modified { get; set; }
    }
}
