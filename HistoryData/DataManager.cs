/*
 * Static hub for loading data: it holds the current importer, creates importers from a type key
 * and a resource string, and can raise an event once an import is done.
 */
using System;

namespace HistoryData
{
    public class DataManager
    {
        public static ItemCollection LoadedItems
        {
            get
            {
                if(Importer == null)
                {
                    return null;
                }
                return Importer.Items;
            }
        }
        /// <summary>
        /// Importer must be set beforehand. If it reports it cannot import, false is returned and
        /// none of the three steps run; otherwise they run in this order.
        /// </summary>
        public static bool LoadData()
        {
            if (!Importer.CanImport)
            {
                return false;
            }
            Importer.beforeImport();
            Importer.import();
            Importer.afterImport();
            return true;
        }
        public static HistoryData.Importer Importer { set; get; }
        public delegate void ImportEvent(Importer imp);
        public static event ImportEvent ImportDone;

        internal static void fireImportDone(Importer imp)
        {
            if (ImportDone != null)
            {
                ImportDone(imp);
            }
        }

        /// <summary>
        /// Keys are compared exactly and case-sensitively, and an unknown key yields null; "new"
        /// ignores the resource and returns an XML source flagged as new and named through the
        /// translator.
        /// </summary>
        public static HistoryData.Importer GetImporter(String type, String ressource)
        {
            if (type == "dir")
            {
                return new DirectoryImporter(ressource);
            }
            else if (type == "xml")
            {
                return new XmlData(ressource);
            }
            else if (type == "xlsx")
            {
                return new XlsxImporter(ressource);
            }
            else if (type == "new")
            {
                XmlData data = new XmlData(HistoryUtils.Config.Instance.Translator.translate("newFile", "Neue Datei"));
                data.IsNew = true;
                return data;
            }
            return null;
        }
    }
}
