/*
 * Reads and writes history data as an XML file: a HistoryData root holding an Information element
 * followed by an Items list. import walks the file forward with HEXml helpers in a fixed element
 * order, filling Information and then adding each parsed item. save writes the elements in that
 * same order and then clears every modified flag. The two static item methods are public so other
 * readers and writers can use the same item format.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.IO;
using HistoryUtils;

namespace HistoryData
{
	public class XmlData : Importer
	{

		private string filename;

		public XmlData(string fn)
		{
			IsReadOnly = Config.PathIsOnCDROM(Path.GetDirectoryName(fn));
			this.filename = fn;
		}

		/// <summary>
		/// Takes over another importer's Information and item list, so the data can be saved under
		/// the file name fn.
		/// </summary>
		public XmlData(Importer imp, string fn)
		{
			this.filename = fn;
			setData(imp);
		}

		/// <summary>
		/// Writes the XML file.
		/// </summary>
		public override void save()
		{
			// With a temporary license or when running from CD-ROM nothing is written, and the
			// modified flags stay set.
			if (License.getLicense().IsTemporary || Config.Instance.RunsFromCDROM)
			{
				return;
			}

			XmlWriterSettings cfg = new XmlWriterSettings();
			cfg.Indent = true;
			// Newlines inside text values are written as character entities, so they survive being
			// read back.
			cfg.NewLineHandling = NewLineHandling.Entitize;
			cfg.NewLineChars = "\r\n";

			using (XmlWriter writer = XmlWriter.Create(Resource, cfg))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("HistoryData");
				writer.WriteStartElement("Information");

				writer.WriteElementString("Content", Information.Content);
				writer.WriteElementString("Publisher", Information.Publisher);
				writer.WriteElementString("YearCreation", Information.YearCreation);
				writer.WriteElementString("YearReturn", Information.YearReturn);
				writer.WriteElementString("License", Information.License);

				if (Information.Version != null)
				{
					writer.WriteElementString("Version", Information.Version.ToString());
				}
				else
				{
					// A null value still writes an empty Version element, because import expects
					// every Information element in order.
					writer.WriteElementString("Version", null);
				}

				writer.WriteElementString("DownloadBase", Information.DownloadBase);
				writer.WriteElementString("Language", Information.Language);

				writer.WriteEndElement();  // Information
			
				writeItemsToXml(writer, this.AllItems);

				writer.WriteEndElement();  // HistoryData
				writer.WriteEndDocument();
				writer.Close();
			}

			// Runs only after the whole file was written, so a failed write leaves the flags set.
			resetModifiedFlags();
		}

		private void resetModifiedFlags()
		{
			Information.Modified = false;
			ListModification = false;
			IsNew = false;
			foreach (Item i in AllItems)
			{
				i.Modified = false;
			}
		}

		/// <summary>
		/// The element order must match readItemsfromXml. ChartStart and ChartEnd are written only
		/// when set, and Image only when non-empty; the reader checks for these three by name
		/// instead of expecting them.
		/// </summary>
		public static void writeItemsToXml(XmlWriter writer, IList<Item> items)
		{
			writer.WriteStartElement("Items");
			foreach (Item i in items)
			{
				writer.WriteStartElement("Item");
				writer.WriteElementString("Name", i.Name);
				if (i.Namespace != null)
				{
					writer.WriteElementString("Namespace", i.Namespace.FullName);
				}
				else
				{
					writer.WriteElementString("Namespace", null);
				}
				HEXml.WriteElementBigDateTime(writer, "Start", i.Start);
				HEXml.WriteElementBigDateTime(writer, "End", i.End);
				if (i.DetailedChartStart != null)
				{
					HEXml.WriteElementBigDateTime(writer, "ChartStart", i.DetailedChartStart);
				}
				if (i.DetailedChartEnd != null)
				{
					HEXml.WriteElementBigDateTime(writer, "ChartEnd", i.DetailedChartEnd);
				}
				writer.WriteElementString("Description", i.Description);
				writer.WriteElementString("Links", i.Links);
				writer.WriteElementString("Bibliography", i.Bibliography);
				writer.WriteElementString("Bibletexts", i.Bibletexts);
				writer.WriteElementString("Author", i.Author);

				writer.WriteElementString("Level", i.Level.ToString());
				writer.WriteElementString("Group", i.Group);

				if (i.Image != null && i.Image != "")
				{
					writer.WriteElementString("Image", i.Image);
				}

				writer.WriteEndElement();  // Item
			}
			writer.WriteEndElement();  // Items
		}		

		public override string Type => "xml";

		public override string Resource => filename;

		public override string ResourceForDisplayLong => "--- " + Config.Instance.Translator.translate("File", "Datei") + " ---\r\n" + Path.GetFileName(Resource);

		public override string ResourceForDisplayShort => Path.GetFileName(Resource);

		/// <summary>
		/// copy data into local values.
		/// </summary>
		private void setData(Importer importer)
		{
			this.Information = importer.Information;
			// The same list object is assigned, so items added here also appear in the source
			// importer.
			this.AllItems = importer.AllItems;
		}
		
		public override bool CanImport
		{
			get
			{
				return File.Exists(filename);
			}
		}

		/// <summary>
		/// Reads the XML file and fills the data structure.
		/// </summary>
		public override void import()
		{
			// New data has no file yet, so there is nothing to read.
			if (this.IsNew)
			{
				return;
			}
			
			XmlReader reader = null;

			try
			{
				XmlTextReader textReader = new XmlTextReader(new FileStream(Resource, FileMode.Open, FileAccess.Read));
				// With no resolver, external resources referenced by the file are not fetched.
				textReader.XmlResolver = null;
				reader = textReader;

				// The reader only moves forward, so these elements must appear in exactly this
				// order.
				HEXml.moveToElement(reader, "Information");
				HEXml.moveToElement(reader, "Content");
				Information.Content = reader.ReadElementContentAsString();

				HEXml.moveToElement(reader, "Publisher");
				Information.Publisher = reader.ReadElementContentAsString();

				HEXml.moveToElement(reader, "YearCreation");
				Information.YearCreation = reader.ReadElementContentAsString();
 
				HEXml.moveToElement(reader, "YearReturn");
				Information.YearReturn = reader.ReadElementContentAsString();

				HEXml.moveToElement(reader, "License");
				Information.License = reader.ReadElementContentAsString();

				HEXml.moveToElement(reader, "Version");
				string ver  = reader.ReadElementContentAsString();
				// An empty Version becomes null, matching how save writes a null Version. Text
				// that is not a version throws, and the catch logs a read error before any items
				// are added.
				if (ver == null || ver == "")
				{
					Information.Version = null;
				}
				else
				{
					Information.Version = new Version(ver);
				}

				HEXml.moveToElement(reader, "DownloadBase");
				Information.DownloadBase = reader.ReadElementContentAsString();

				HEXml.moveToElement(reader, "Language");
				Information.Language = reader.ReadElementContentAsString();
				Information.Resource = Resource;
				checkCalenderDates();

				// logImport is passed in so that skipped items reach the import log.
				IList<Item> items = readItemsfromXml(reader, Information, logImport);
				foreach (Item i in items)
				{
					addItem(i);
				}
				logImport(Config.Instance.Translator.translate("ReadSuccess", "erfolgreich gelesen") + " " + AllItems.Count);
			}
			catch
			{
				logImport(Config.Instance.Translator.translate("ReadError", "Fehler beim Lesen von") + " " + Resource);
			}
			finally
			{
				// A failure while closing is logged instead of being thrown.
				try
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
				catch
				{
					logImport(Config.Instance.Translator.translate("ReadError", "Fehler beim Lesen von") + " " + Resource);
				}
			}
		}

		/// <summary>
		/// Loops while the reader sits on an Item element. Each successful item leaves the reader
		/// on the element after it, so the loop ends once that is no longer an Item. Items that
		/// fail are logged through logHandler when one is given.
		/// </summary>
		public static IList<Item> readItemsfromXml(XmlReader reader, ItemMetaInformation imi, logHandler logHandler = null)
		{
			IList<Item> items = new List<Item>();

			HEXml.moveToElement(reader, "Item");
			while (reader.Name == "Item")
			{
				Item i = null;
				try
				{
					// item.
					i = new Item(imi);
					HEXml.moveToElement(reader, "Name");
					i.Name = reader.ReadElementContentAsString();

					HEXml.moveToElement(reader, "Namespace");
					i.Namespace = new Namespace(reader.ReadElementContentAsString());

					HEXml.moveToElement(reader, "Start");
					i.Start = HEXml.readElementBigDateTime(reader, "Start");
					i.End = HEXml.readElementBigDateTime(reader, "End");
					// An empty End, as an event is saved, leaves the reader on End.
					if (reader.Name == "End" && reader.IsEmptyElement)
					{
						HEXml.moveToNextElement(reader);
					}
					if (reader.Name == "ChartStart")
					{
						i.DetailedChartStart = HEXml.readElementBigDateTime(reader, "ChartStart");
					}
					if (reader.Name == "ChartEnd")
					{
						i.DetailedChartEnd = HEXml.readElementBigDateTime(reader, "ChartEnd");
					}
					
					HEXml.moveToElement(reader, "Description");
					i.Description = HEXml.readElementContentAsString(reader);

					HEXml.moveToElement(reader, "Links");
					i.Links = HEXml.readElementContentAsString(reader);

					HEXml.moveToElement(reader, "Bibliography");
					i.Bibliography = HEXml.readElementContentAsString(reader);

					HEXml.moveToElement(reader, "Bibletexts");
					i.Bibletexts = HEXml.readElementContentAsString(reader);

					HEXml.moveToElement(reader, "Author");
					i.Author = HEXml.readElementContentAsString(reader);

					HEXml.moveToElement(reader, "Level");
					// A missing or empty Level defaults to 1.
					i.Level = HEXml.readElementContentAsInt(reader, 1);

					HEXml.moveToElement(reader, "Group");
					i.Group = HEXml.readElementContentAsString(reader);
					
					// After Group the reader lands either on the optional Image element or on the
					// next Item.
					HEXml.moveToNextElement(reader);   // "Item"
					
					if (reader.Name == "Image")   // "Image"
					{
						i.Image = HEXml.readElementContentAsString(reader);
						HEXml.moveToNextElement(reader);   // "Item"
					}
	
					items.Add(i);
				}
				catch
				{
					if (logHandler != null)
					{
						logHandler(Config.Instance.Translator.translate("LineSkipped", "Zeile verworfen") + ": " + Config.Instance.Translator.translate("Name") + ": " + i.Name + ", " + Config.Instance.Translator.translate("Start") + ": " + i.Start + ", " + Config.Instance.Translator.translate("End", "Ende") + ": " + i.End);
					}
					// The reader is moved forward to the next Item element, so one broken item
					// does not stop the rest.
					HEXml.moveToElement(reader, "Item");
				}
			}

			return items;
		}

		
		public override void reload()
		{
			resetLists(true);
			import();
		}

		public override bool ResourceIsFile => true;

		public override IList<Importer> FileImporters
		{ 
			get
			{
				IList<Importer> importers = new List<Importer>();
				importers.Add(this);
				return importers;
			}
		}

		/// <summary>
		/// Updates the file name and Information.Resource together, so the next save and the
		/// metadata refer to the same path.
		/// </summary>
		public override void setResource(string resource)
		{
			filename = resource;
			Information.Resource = resource;
		}
	}
}
