/*
 * Looks up display strings for one language in an XML file named after that language, next to the
 * running assembly. A key missing from the file is returned unchanged and remembered. save writes
 * the loaded translations and the remembered keys back to the same file, so a language file grows
 * as the program runs and is saved. Loading happens once in the constructor, and both load and
 * save swallow all errors.
 */
using HistoryUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace HistoryUtils
{
    public class Translator
    {
        string language = "";
        IDictionary<string, string> translations = new Dictionary<string, string>();
        /// <summary>
        /// Keys that were asked for but are missing from the file, each with the fallback text that
        /// was passed; only the first fallback for a key is kept.
        /// </summary>
        IDictionary<string, string> notFound = new Dictionary<string, string>();

        public Translator(string lang)
        {
            // Lowercased so it matches the file name pattern used by load, save and Languages.
            language = lang.ToLower();

            load();
        }

        public string Language
        {
            get { return language; }
        }

        /// <summary>
        /// An unknown identifier returns actualValue. After save and a reload it becomes an
        /// ordinary translation holding that text.
        /// </summary>
        public string translate(string identifier, string actualValue)
        {
            if (translations.ContainsKey(identifier))
            {
                return translations[identifier];
            }
            else
            {
                if (!notFound.ContainsKey(identifier))
                {
                    notFound.Add(identifier, actualValue);
                }
                return actualValue;
            }
        }

        public string translate(string actualValue)
        {
            return translate(actualValue, actualValue);
        }

        public IDictionary<string, string> Translations
        {
            get { return translations; }
        }


        /// <summary>
        /// Moves to the root and then the first Translation element, and reads each element's key
        /// attribute and text; with a duplicate key the first entry wins. A missing file or bad XML
        /// stops loading at that point and keeps whatever was already read.
        /// </summary>
        private void load()
        {
            XmlReader reader = null;
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                String languageFile = Path.Combine(path, "language."+language+".xml");

                XmlTextReader textReader = new XmlTextReader(new StreamReader(languageFile));
                // With no resolver, external resources such as DTDs are not fetched while reading.
                textReader.XmlResolver = null;
                reader = textReader;

                moveToElement(reader, "Translations");
                moveToElement(reader, "Translation");

                // The loop ends once the reader is on a node whose name is not Translation, such
                // as the closing root tag or the end of input.
                while (reader.Name == "Translation")
                {
                    string key = reader.GetAttribute("key");
                    string text = reader.ReadElementContentAsString();
                    if (!translations.ContainsKey(key))
                    {
                        translations.Add(key, text);
                    }
                    // Reading the content may already have reached the next element.
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        moveToNextElement(reader);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (reader != null)
                {
                    try
                    {
                        reader.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }



        /// <summary>
        /// Rewrites the file from scratch: loaded translations first, then missing keys with their
        /// fallback text. Failures are swallowed, and notFound is not cleared after saving.
        /// </summary>
        public void save()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String languageFile = Path.Combine(path, "language." + language + ".xml");
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Line breaks inside values are written as character references, so they survive
            // reading the file back.
            settings.NewLineHandling = NewLineHandling.Entitize;
            settings.NewLineChars = "\r\n";

            XmlWriter writer = null;
            try
            {
                writer = XmlWriter.Create(languageFile, settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("Translations");
                foreach (KeyValuePair<string, string> kvp in this.translations)
                {
                    writer.WriteStartElement("Translation");
                    writer.WriteAttributeString("key", kvp.Key);
                    writer.WriteValue(kvp.Value);
                    writer.WriteEndElement();
                }
                foreach (KeyValuePair<string, string> kvp in this.notFound)
                {
                    writer.WriteStartElement("Translation");
                    writer.WriteAttributeString("key", kvp.Key);
                    writer.WriteValue(kvp.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            catch
            {
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Lists the language codes taken from file names matching language.*.xml next to the
        /// assembly. When none are found it falls back to Config.Instance.Language, so the list is
        /// never empty.
        /// </summary>
        public IList<string> Languages
        {
            get
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                String[] files= Directory.GetFiles(path, "language.*.xml");
                IList<string> res = new List<string>();
                foreach (string f in files)
                {
                    string infix = Path.GetFileName(f).Replace("language.","").Replace(".xml","");
                    res.Add(infix);
                }
                if (res.Count == 0)
                {
                    res.Add(Config.Instance.Language);
                }
                return res;
            }
        }

        /// <summary>
        /// Same as HEXml.moveToNextElement: stops on the next element start and returns false at
        /// end of input.
        /// </summary>
        private bool moveToNextElement(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as HEXml.moveToElement: stays put on a matching element, otherwise searches forward
        /// by name.
        /// </summary>
        private bool moveToElement(XmlReader reader, string name)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
            {
                return true;
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
