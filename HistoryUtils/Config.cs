using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Xml;
using System.Globalization;
using HistoryUtils;
using System.Runtime.InteropServices; 


namespace HistoryUtils
{
	/// <summary>
	/// Nur eine einzige Instanz von dieser Klasse wird auf der Festplatte gespeichert, die Allgemeinen Einstellungen. 
	/// </summary>
	public class Config
	{
		/// <summary>
		/// The static initializer runs the private constructor the first time Config is used, so
		/// every setting is loaded before Instance returns.
		/// </summary>
		private static Config appConf = new Config();
		
		public const string DefaultOffsetCreation = "";
		public const string DefaultOffsetSecondComing = "";
		public const int DefaultDotsPer1000YearMin = 1;
		public const int DefaultDotsPerMinuteMax = 600;
		public const int DefaultAutoHideMenu = 0;
		public const string DefaultImporterType = "";
		public const string DefaultImporterRessource = "";
		public const BigDateTime DefaultFilterStart = null;
		public const BigDateTime DefaultFilterEnd = null;
		public const int DefaultFilterLevel = 10;
		public const int DefaultShowImages = 0;
		public const int DefaultShowTimeScale = 1;
		public const int DefaultShowTimeScaleBeforeCreationAndForFuture = 1;
		public const int DefaultMaxDrawingWidth = 50000;
		public const int DefaultMinDrawingWidth = 100;		
		public const int DefaultShowPanels = 0;
		public const int DefaultShowPanelBorders = 0;
		public const int DefaultDefaultWidthImageImport = 60;
		public const int DefaultDefaultHeightImageImport = 30;
		public const int DefaultMaxExportSize = 9216;
		public const int DefaultRenderMode = 0;
		public const int DefaultWindowHeight = 700;
		public const int DefaultWindowWidth = 1000;
		public const string DefaultWindowState = "window";
		public const int DefaultAutoGroupItems = 1;
		
		
		[DllImport("ntdll.dll", EntryPoint = "wine_get_version")]
		private static extern string wine_get_version();


		/// <summary>
		/// In a designer process the constructor stops early, so settings, lists and the translator
		/// keep their type defaults (null, 0, false) instead of loaded values.
		/// </summary>
		private Config() {
			
			string processName = Process.GetCurrentProcess().ProcessName.ToLower();
			// Matching is done on the lower-cased process name, so any process whose name contains
			// "devenv" or "sharpdevelop" counts as design mode.
			RunsInDesignMode = (processName.IndexOf("devenv") >= 0 || processName.IndexOf("sharpdevelop")>=0);
			if(RunsInDesignMode)
				return;			
			
			// Both drive flags must be set before loadUserSettings, because LocalAppData reads
			// them to decide where config.xml lives.
			RunsFromCDROM = PathIsOnCDROM(System.Reflection.Assembly.GetExecutingAssembly().Location);
			RunsFromRemoveableDevice = PathIsOnRemoveableDevice(System.Reflection.Assembly.GetExecutingAssembly().Location);
			
			// User settings must be loaded before any get*ConfigValue call below, since those
			// calls read userSettings first.
			loadUserSettings();
			
			AutoHideMenu = getIntConfigValue("AutoHideMenu",DefaultAutoHideMenu) == 1;
			
    		OffsetCreationConfig = new BigDateTime(getStringConfigValue("OffsetCreation",DefaultOffsetCreation),BigDateTime.CalenderType.BeforeChrist, BigDateTime.ReliabilityCategory.Unsafe);
    		OffsetSecondComingConfig = new BigDateTime(getStringConfigValue("OffsetSecondComing",DefaultOffsetSecondComing),BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Unsafe);

			DotsPer1000YearMin = getIntConfigValue("DotsPer1000YearMin",DefaultDotsPer1000YearMin);
			DotsPerMinuteMax = getIntConfigValue("DotsPerMinuteMax",DefaultDotsPerMinuteMax);
			ChartFontCurrent = getFontConfigValue("ChartFont",DefaultChartFont);
			ChartBigFontCurrent = getFontConfigValue("ChartBigFont",DefaultChartBigFont);
			ChartTitleFontCurrent = getFontConfigValue("ChartTitleFont",DefaultChartTitleFont);
			// The current fonts and the active fonts start as the same Font objects; the save
			// method writes only the active ones.
			ChartFont = ChartFontCurrent;
    		ChartBigFont = ChartBigFontCurrent;
    		ChartTitleFont = ChartTitleFontCurrent;
			
			ImporterType = getStringConfigValue("ImporterType",DefaultImporterType);
			ImporterRessource = getFileConfigValue("ImporterRessource",DefaultImporterRessource);
			LastPathForImport = getFileConfigValue("LastPathForImport",null);
			LastArchive = getStringConfigValue("LastArchive",null);
			
			ChartTitle = getStringConfigValue("ChartTitle",null);
			FilterStart = getConfigValueBigDateTime("FilterStart",null);
			FilterEnd = getConfigValueBigDateTime("FilterEnd",null);
			FilterLevel = getIntConfigValue("FilterLevel",DefaultFilterLevel);
			ShowImages = getIntConfigValue("ShowImages",DefaultShowImages)>0;
			ShowTimeScale = getIntConfigValue("ShowTimeScale",DefaultShowTimeScale)>0;
			ShowTimeScaleBeforeCreationAndForFuture=getIntConfigValue("ShowTimeScaleBeforeCreationAndForFuture",DefaultShowTimeScaleBeforeCreationAndForFuture)>0;
			ShowPanels = getIntConfigValue("ShowPanels",DefaultShowPanels)>0;
			ShowPanelBorders = getIntConfigValue("ShowPanelBorders",DefaultShowPanelBorders)>0;
			MaxDrawingWidth = getIntConfigValue("MaxDrawingWidth",DefaultMaxDrawingWidth);
			MinDrawingWidth = getIntConfigValue("MinDrawingWidth",DefaultMinDrawingWidth);			
			DefaultWidthImageImport = getIntConfigValue("DefaultWidthImageImport",DefaultDefaultWidthImageImport);
			DefaultHeightImageImport = getIntConfigValue("DefaultHeightImageImport",DefaultDefaultHeightImageImport);
			MaxExportSize =getIntConfigValue("MaxExportSize",DefaultMaxExportSize);
			
			// Setting Language also builds the Translator, so it must run before anything reads
			// OffsetCreationSource or OffsetSecondComingSource.
			Language = getStringConfigValue("Language",DefaultLanguage);
			
			WindowHeight = getIntConfigValue("WindowHeight",DefaultWindowHeight);
			WindowWidth = getIntConfigValue("WindowWidth",DefaultWindowWidth);
			WindowState = getStringConfigValue("WindowState",DefaultWindowState);
			
			RenderMode = getIntConfigValue("RenderMode",DefaultRenderMode);
			
			AutoGroupItems = getIntConfigValue("AutoGroupItems",DefaultAutoGroupItems)>0;

			DeselectedNamespaces = new List<string>();
			
			string dnTemp = getStringConfigValue("DeselectedNamespaces","");
			// Namespaces are stored as "#a#b#". An empty namespace is written as the token
			// $$$empty$$$, and a literal token inside a name is doubled. For example, ["",
			// "x$$$empty$$$"] is saved as "#$$$empty$$$#x$$$empty$$$$$$empty$$$#" and reads back
			// as the same two entries.
			if(dnTemp!="") {
				char[] remove1 = { '#' };
				// The leading and trailing '#' are trimmed first so that Split does not yield
				// empty pieces at the ends.
				dnTemp = dnTemp.Trim(remove1);        
				var tmpSplit= dnTemp.Split(remove1);
				foreach(string s in tmpSplit) {
					string s2 = s;
					if(s2=="$$$empty$$$")
						s2 = "";
					else
						s2 = s.Replace("$$$empty$$$$$$empty$$$","$$$empty$$$");
					DeselectedNamespaces.Add(s2);
				}
			}
			
			// Recent files are joined with '|'. The value goes through getFileConfigValue, so the
			// HEDRIVE:\ placeholder is turned back into the folder above the program folder.
			string rf = getFileConfigValue("RecentFiles","");
			RecentFiles = new List<string>();
			
			if(rf!="") {
				char[] remove2 = { '|' };
				var rfArr = rf.Split(remove2);
				
				foreach(string s in rfArr)
					RecentFiles.Add(s);
			}		
			
			string n = getStringConfigValue("News","");
			News = new List<News>();
			if(n!="") {
				var nArr = n.Split(@"|".ToCharArray());
				foreach(string s in nArr) {
					News.Add(new News(s));
				}
			}
			// When no news is stored, or the stored value is empty, the two built-in entries are
			// added so the news list is never empty after loading.
			if(News.Count==0) {
				News.Add(new News("de#15. September 2014#HistoryExplorer 1.1 mit neuen Funktionen veröffentlicht#Der HistoryExplorer wurde um Funktionen zum Hervorheben von Einträgen und zum Anzeigen von Neuigkeiten erweitert."));
				News.Add(new News("en#15th September 2014#HistoryExplorer 1.1 with new Features released#Functions to highlight entries and to show news have been added to the HistoryExplorer."));
			}
			NewsVersion = getStringConfigValue("NewsVersion","0");
			NewsViewCount = getIntConfigValue("NewsViewCount",0);
		
			UserDefindedArchives = new List<Archive>();
			string arcs = getStringConfigValue("UserDefinedArchives","");
			// Each archive is stored as "name$base$flag" and archives are joined with '|'. Entries
			// that FromString rejects are dropped silently, not reported.
			if(arcs!=null && arcs.Trim()!="") {
				var arcArr = arcs.Split(@"|".ToCharArray());
				foreach(string arc in arcArr) {
					Archive curArchive = Archive.FromString(arc);
					if(curArchive!=null)
						UserDefindedArchives.Add(curArchive);
				}
			}
			

		}
		
		public void resetImporterSettings() {
			ImporterType = DefaultImporterType;
			ImporterRessource = DefaultImporterRessource;
		}
		
		
		private IDictionary<string, string> userSettings = new Dictionary<string, string>();

		private void loadUserSettings() {
			// Any read or parse error is swallowed. Keys read before the error stay in
			// userSettings and all other keys fall back to app.config or the defaults.
			try {
				string file = Path.Combine(LocalAppData,"config.xml");
				if(File.Exists(file)) { 
					XmlReader reader = null;
					try {
						reader = new XmlTextReader(new FileStream(file, FileMode.Open, FileAccess.Read));

						HEXml.moveToElement(reader, "Configuration");
						HEXml.moveToElement(reader, "Setting");
						while (reader.Name == "Setting") {
							string name = reader.GetAttribute("key");
							string value = reader.ReadElementContentAsString();
							// If a key appears more than once in the file, the first occurrence
							// wins.
							if (!userSettings.ContainsKey(name)) 
								userSettings.Add(name, value);

							HEXml.moveToNextElement(reader);
						}
					} finally {
						if (reader!=null)  {
							try {
								reader.Close();
							} catch {
							}
						}
					}
				}
			} catch {
			}
		}
		
		public void addEntryToRecentFilesList(string name) {
			// The list is trimmed before the duplicate is removed and the new name inserted, so it
			// can hold up to 21 entries. For example, 21 entries become 20 after trimming and 21
			// again after the insert.
			if(RecentFiles.Count>20) {
				RecentFiles.RemoveAt(RecentFiles.Count-1);
			}
			
			// A name already in the list is moved to the front rather than added twice.
			if(RecentFiles.Contains(name)) {
				RecentFiles.Remove(name);
			};
						
			RecentFiles.Insert(0,name);
		}
		
		
		private void saveUserSettings() {
			// Nothing is written when the program runs from CD, because that medium is read-only.
			if(RunsFromCDROM)
				return;
		
			if(!System.IO.Directory.Exists(LocalAppData)) {
				System.IO.Directory.CreateDirectory(LocalAppData);
			}
			
			string file = System.IO.Path.Combine(LocalAppData,"config.xml");
			
			
			
			XmlWriterSettings settings = new XmlWriterSettings();
		    settings.Indent = true;
		    // Entitizing newlines keeps multi-line values, such as news text, intact when the file
		    // is read back.
		    settings.NewLineHandling = NewLineHandling.Entitize;
		  	settings.NewLineChars="\r\n";
			
		    XmlWriter  writer = null;
			try {	
		    	writer = XmlWriter.Create(file, settings);
			    
			    writer.WriteStartDocument();
				writer.WriteStartElement("Configuration");

				// Every key in userSettings is written back, including keys loaded from the file
				// that this class never sets.
				foreach(KeyValuePair<string, string> kvp in userSettings) {
				  writer.WriteStartElement("Setting");
		    	  writer.WriteAttributeString("key", kvp.Key);
		    	  writer.WriteValue(kvp.Value);
				  writer.WriteEndElement();
		    	  
				}
			    writer.WriteEndElement();
				writer.WriteEndDocument();
			 } catch {
			} finally {
				if(writer!=null)
					writer.Close();
			}
		}
		
		/// <summary>
		/// Lookup order is the user's config.xml, then app.config appSettings, then defaultValue. A
		/// stored value is returned as is, even when it is empty.
		/// </summary>
		private string getStringConfigValue(string name, string defaultValue) {
			string ret = null;
			if (userSettings.ContainsKey(name))
				ret = userSettings[name];
			if(ret ==null)
				ret = System.Configuration.ConfigurationManager.AppSettings[name];
			if (ret == null)
				ret = defaultValue;
			return ret;
		}
		
		/// <summary>
		/// Holt eine Konfigurationseinstellung mit einem Dateipfad und ersetzt den Laufwerksplatzhalter.
		/// </summary>
		private string getFileConfigValue(string name, string defaultValue) {
			string ret = getStringConfigValue(name,defaultValue);
			
			string drive = null;
			// The program folder's parent stands in for HEDRIVE:\. When the program folder has no
			// parent, its root is used instead.
			System.IO.DirectoryInfo curPathToGetDriveLetter = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));

			if(curPathToGetDriveLetter.Parent!=null) {
				drive = curPathToGetDriveLetter.Parent.FullName;
			} else {
				drive = System.IO.Directory.GetDirectoryRoot(curPathToGetDriveLetter.FullName);				
			}
			if(ret!=null)
				ret = ret.Replace(@"HEDRIVE:\",drive);
			return ret;
		}
		
		private int getIntConfigValue(string name, int defaultValue) {
			string ret = null;
			if(userSettings.ContainsKey(name))
				ret = userSettings[name];
			if(ret == null)
				ret = System.Configuration.ConfigurationManager.AppSettings[name];
			if (ret == null) 
				return defaultValue;
			
			try {
				// A value that does not parse as an integer, such as "abc", yields defaultValue
				// instead of throwing.
				return Convert.ToInt32(ret);
			} catch {
			}
			return defaultValue;
		}
		
		private Font getFontConfigValue(string name, Font defaultValue) {
			string fontName = getStringConfigValue(name+"Name",null);
			string fontSize = getStringConfigValue(name+"Size",null);
			// Name and size must both be present; otherwise the whole default font is used, even
			// if a style is stored.
			if(fontName==null||fontSize==null)
				return defaultValue;
			
			float size = 0f;
			try {
				size = (float) Convert.ToDouble(fontSize);
			} catch {
				size = defaultValue.Size;
			}
			
			string si = getStringConfigValue(name+"Style",null);
			if(si==null) si="";
				
			FontStyle style = FontStyle.Regular;
			// If parsing fails, style is set to the enum's zero value, which is Regular. A
			// combined value such as "Bold, Italic" parses into both flags.
			Enum.TryParse(si, out style);
			
			return new Font(fontName,size,style);
		}

		
		private void setConfigValueFont(string name, Font font) {
			setConfigValue(name+"Name",font.Name);
			// The size is rounded half up to a whole number, so 10.6 is stored as "11" and a
			// fractional size is lost on reload.
			int size = (int) (font.Size + 0.5f); // Rundung!
			setConfigValue(name+"Size",size.ToString());
			setConfigValue(name+"Style",font.Style.ToString());
		}

		private void setConfigValueBigDateTime(string name, BigDateTime dt) {
			if(dt==null) {
				// A null date is stored as the text "null", which getConfigValueBigDateTime reads
				// back as defaultValue. The calendar key is left untouched.
				setConfigValue(name+"Date","null");
				return;
			}
			setConfigValue(name+"Date",dt.Date);
			setConfigValue(name+"Calender",dt.Calender.ToString());
		}
		
		private BigDateTime getConfigValueBigDateTime(string name, BigDateTime defaultValue) {
			string d = getStringConfigValue(name+"Date",null);
			string c = getStringConfigValue(name+"Calender",null);
			
			// A missing date, or the stored text "null", returns defaultValue without reading the
			// calendar key.
			if(d==null || d=="null")
				return defaultValue;
	
			
			BigDateTime.CalenderType ct = BigDateTime.CalenderType.AfterChrist;
			if(!Enum.TryParse(c, out ct))
				ct = BigDateTime.CalenderType.AfterChrist;
	

			return new BigDateTime(d,ct,BigDateTime.ReliabilityCategory.Exact);
			
		}		
		
		
		public static Config Instance {
			get { return appConf; }
		}
		
		/// <summary>
		/// Speichert die Konfigurationseinstellungen
		/// </summary>
		public void save() {
			// Settings are only copied into userSettings and written out when not running from CD.
			if(RunsFromCDROM)
				return;
		
			// Booleans are stored as 1 or 0. When loading, any value greater than 0 counts as
			// true.
			setConfigValue("AutoHideMenu",(AutoHideMenu?1:0).ToString());
			
			setConfigValue("OffsetCreation",OffsetCreationConfig.Date);
			setConfigValue("OffsetSecondComing",OffsetSecondComingConfig.Date);
			
			setConfigValueFont("ChartFont",ChartFont);
			setConfigValueFont("ChartBigFont",ChartBigFont);
			setConfigValueFont("ChartTitleFont",ChartTitleFont);

			setConfigValue("ImporterType",ImporterType);
			setConfigValueFile("ImporterRessource",ImporterRessource);
			setConfigValueFile("LastPathForImport",LastPathForImport);
			setConfigValue("LastArchive",LastArchive);
			
		
			setConfigValue("ChartTitle",ChartTitle);
			setConfigValueBigDateTime("FilterStart",FilterStart);
			setConfigValueBigDateTime("FilterEnd",FilterEnd);
			setConfigValue("FilterLevel",FilterLevel.ToString());
			setConfigValue("ShowImages",(ShowImages?1:0).ToString());
			setConfigValue("ShowPanels",(ShowPanels?1:0).ToString());
			setConfigValue("ShowPanelBorders",(ShowPanelBorders?1:0).ToString());
			
			setConfigValue("ShowTimeScale",(ShowTimeScale?1:0).ToString());
			setConfigValue("ShowTimeScaleBeforeCreationAndForFuture",(ShowTimeScaleBeforeCreationAndForFuture?1:0).ToString());
			
			setConfigValue("DefaultWidthImageImport",DefaultWidthImageImport.ToString());
			setConfigValue("DefaultHeightImageImport",DefaultHeightImageImport.ToString());
			
			setConfigValue("MaxExportSize",MaxExportSize.ToString());
			setConfigValue("Language",Language);
			
			setConfigValue("WindowHeight",WindowHeight.ToString());
			setConfigValue("WindowWidth",WindowWidth.ToString());
			setConfigValue("WindowState",WindowState);
			
			setConfigValue("RenderMode",RenderMode.ToString());

			setConfigValue("AutoGroupItems",(AutoGroupItems?1:0).ToString());

			var dnSw = new System.IO.StringWriter();
			string tmpSplit2="#";;
			// An empty or null list is stored as an empty string, which the constructor reads back
			// as an empty list.
			if(DeselectedNamespaces!=null && DeselectedNamespaces.Count!=0) {
				foreach(string s in DeselectedNamespaces) {
					string s2 = s;
					// The literal token is doubled before an empty name is replaced by the token,
					// so an escaped name can never equal the bare token.
					s2 = s2.Replace("$$$empty$$$","$$$empty$$$$$$empty$$$");
					if(s2=="") s2="$$$empty$$$";
					dnSw.Write(tmpSplit2);
					dnSw.Write(s2);
					tmpSplit2 = "#";
				}
				dnSw.Write(tmpSplit2);
			}
			setConfigValue("DeselectedNamespaces",dnSw.ToString());
			

			string outRf = "";
			string tmpSplitRf="";
			foreach(string s in RecentFiles) {
				outRf = outRf +tmpSplitRf+ s;
				tmpSplitRf = "|";
			}
			setConfigValueFile("RecentFiles",outRf);
			
			string outNt = "";
			string tmpSplitNt="";
			foreach(News curNews in News) {
				outNt = outNt +tmpSplitNt+ curNews;
				tmpSplitNt = "|";
			}
			setConfigValue("News",outNt);
			setConfigValue("NewsVersion",NewsVersion);
			setConfigValue("NewsViewCount",NewsViewCount.ToString());
			
			string outArcs = "";
			string tmpSplitArc="";
			foreach(Archive a in UserDefindedArchives) {
				outArcs = outArcs +tmpSplitArc+ a.ToConfigString();
				tmpSplitArc = "|";
			}
			setConfigValue("UserDefinedArchives",outArcs);
			
			saveUserSettings();
			
		}
		
		private void setConfigValue(string name, string value) {
			userSettings[name] = value;
		}

		private void setConfigValueFile(string name, string value) {
			// Only on a removable device is the folder above the program folder replaced by
			// HEDRIVE:\, so saved paths survive a change of drive letter.
			if(RunsFromRemoveableDevice) {
				string drive = null;
	
				System.IO.DirectoryInfo curPathToGetDriveLetter = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
				
				if(curPathToGetDriveLetter.Parent!=null) {
					drive = curPathToGetDriveLetter.Parent.FullName;
				} else {
					drive = System.IO.Directory.GetDirectoryRoot(curPathToGetDriveLetter.FullName);				
				}
				if(value!=null)
					value = value.Replace(drive,@"HEDRIVE:\");
			}
			setConfigValue(name,value);
		}		
		
		/// <summary>
		/// Setzt sämtliche Einstellungen auf den Standardwert zurück
		/// </summary>
		public void reset() {
			OffsetCreationConfig = new BigDateTime(DefaultOffsetCreation,BigDateTime.CalenderType.BeforeChrist, BigDateTime.ReliabilityCategory.Unsafe);
			OffsetSecondComingConfig = new BigDateTime(DefaultOffsetSecondComing,BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Unsafe);
			ChartFontCurrent = DefaultChartFont;
			ChartBigFontCurrent = DefaultChartBigFont;
			ChartTitleFontCurrent = DefaultChartTitleFont;
			ChartFont = ChartFontCurrent;
    		ChartBigFont = ChartBigFontCurrent;
    		ChartTitleFont = ChartTitleFontCurrent;
    		ImporterType = DefaultImporterType;
			ImporterRessource = DefaultImporterRessource;
			LastPathForImport = null;
			LastArchive = null;
    		// DefaultUserDefinedArchives returns a new list on each call, so resetting never
    		// shares a list with other code.
    		UserDefindedArchives = DefaultUserDefinedArchives;
    		DeselectedNamespaces = new List<string>();
    		ChartTitle = "";
    		FilterEnd = null;
			FilterStart = null;
			FilterLevel = DefaultFilterLevel;
			ShowImages = false;
			ShowTimeScale = true;
			ShowTimeScaleBeforeCreationAndForFuture=true;
			DefaultWidthImageImport = DefaultDefaultWidthImageImport;
			DefaultHeightImageImport = DefaultDefaultHeightImageImport;
			MaxExportSize = DefaultMaxExportSize;
			ShowImages = false;
			ShowPanels = false;
			ShowPanelBorders = false;
			NewsVersion = "0";
			NewsViewCount = 0;
			
			WindowHeight = DefaultWindowHeight;
			WindowWidth = DefaultWindowWidth;
			WindowState = DefaultWindowState;
			
			RenderMode = DefaultRenderMode;
			
			AutoGroupItems = true;
		}
		
		/// <summary>
		/// Setzt die Filteroptionen (Filter und Namespace) auf den Standardwert zurueck.
		/// </summary>
		public void resetFilters() {
    		DeselectedNamespaces = new List<string>();
    		FilterEnd = null;
			FilterStart = null;
			FilterLevel = DefaultFilterLevel;
		}
		
		public static bool PathIsOnCDROM(string path) {
			try {
				string drive = System.IO.Directory.GetDirectoryRoot(path);
				DriveInfo info = new DriveInfo(drive);
				return info.DriveType == DriveType.CDRom;
			} catch {
			}
			return false;
		}

		public static bool PathIsOnRemoveableDevice(string path) {
			try {
				string drive = System.IO.Directory.GetDirectoryRoot(path);
				DriveInfo info = new DriveInfo(drive);
				return info.DriveType == DriveType.Removable;
			} catch {
			}
			return false;
		}
		
		/// <summary>
		/// Gibt die Startzeitpunkt-Einstellung (Konfiguration).
		/// </summary>
		public BigDateTime OffsetCreationConfig { get; set; } 

		/// <summary>
		/// Gibt die Endzeitpunkt-Einstellung (Konfiguration).
		/// </summary>
		public BigDateTime OffsetSecondComingConfig { get; set; } 		
		
		/// <summary>
		/// Gibt den von der Datenquelle vorgegebenen Startzeitpunkt.
		/// Ist keiner gesetzt, ist der Wert null.
		/// </summary>
		public BigDateTime OffsetCreationData { get; private set; }
		
		/// <summary>
		/// Gibt den von der Datenquelle vorgegebenen Endzeitpunkt.
		/// Ist keiner gesetzt, ist der Wert null.
		/// </summary>
		public BigDateTime OffsetSecondComingData { get; private set; }

		/// <summary>
		/// Gibt den Text der als Datenquelle des Startzeitpunks angibt.
		/// </summary>
		public string OffsetCreationDataSource { get; private set; }

		/// <summary>
		/// Gibt den Text der als Datenquelle des Endzeitpunks angibt.
		/// </summary>
		public string OffsetSecondComingDataSource { get; private set; }
		
		public void setOffsetCreationData(string time, string source) {
			if(time!=null)
				OffsetCreationData = new BigDateTime(time,BigDateTime.CalenderType.BeforeChrist, BigDateTime.ReliabilityCategory.Unsafe);
			else 
				OffsetCreationData = null;
			OffsetCreationDataSource = source;
		}

		public void setOffsetSecondComingData(string time, string source) {
			if(time!=null)
				OffsetSecondComingData = new BigDateTime(time,BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Unsafe);
			else 
				OffsetSecondComingData = null;
			OffsetSecondComingDataSource = source;
		}

		/// <summary>
		/// Gibt den Text der angibt, wovon der Startzeitpunkt kommt.
		/// </summary>
		public string OffsetCreationSource {
			get {
				// A non-empty configured date takes precedence over a date from the data source.
				// An empty Date counts as not set.
				if(OffsetCreationConfig!=null && OffsetCreationConfig.Date!="")
					return Instance.Translator.translate("Options","Optionen");
				if(OffsetCreationData!=null)
					return OffsetCreationDataSource ;
				return "";
			}
		}
		
		/// <summary>
		/// Gibt den Text der angibt, wovon der Endzeitpunkt kommt.
		/// </summary>
		public string OffsetSecondComingSource {
			get {
				if(OffsetSecondComingConfig!=null && OffsetSecondComingConfig.Date!="")
					return Instance.Translator.translate("Options","Optionen");
				if(OffsetSecondComingData!=null)
					return OffsetSecondComingDataSource;
				return "";
			}
		}
		
		/// <summary>
		/// Gibt an, ob ein Startwert vorhanden ist, entweder von der Konfiguration oder von der Datenquelle.
		/// </summary>
		public bool HaveOffsetCreation {
			get {
				if(OffsetCreationConfig!=null && OffsetCreationConfig.Date!="")
					return true;
				if(OffsetCreationData!=null)
					return true;
				return false;
			}
		}
		
		/// <summary>
		/// Gibt an, ob ein Endwert vorhanden ist, entweder von der Konfiguration oder von der Datenquelle.
		/// </summary>
		public bool HaveOffsetSecondComing {
			get {
				if(OffsetSecondComingConfig!=null && OffsetSecondComingConfig.Date!="")
					return true;
				if(OffsetSecondComingData!=null)
					return true;
				return false;
			}
		}
		
		/// <summary>
		/// Gibt den Startzeitpunkt, wenn keiner gegeben ist, 4004 v. Chr.
		/// </summary>
		public BigDateTime OffsetCreation { 
			get {
				// The order is: configured value, then data-source value, then a fixed fallback
				// that is created anew on each call.
				if(OffsetCreationConfig!=null && OffsetCreationConfig.Date!="")
					return OffsetCreationConfig;
				if(OffsetCreationData!=null)
					return OffsetCreationData;
				return new BigDateTime("4004",BigDateTime.CalenderType.BeforeChrist, BigDateTime.ReliabilityCategory.Exact);
			}
		}
		
		/// <summary>
		/// Gibt die zweite Wiederkunft, wenn keine gegeben ist, 2050 n. Chr.
		/// </summary>		
		public BigDateTime OffsetSecondComing { 
			get {
				if(OffsetSecondComingConfig!=null && OffsetSecondComingConfig.Date!="")
					return OffsetSecondComingConfig;
				if(OffsetSecondComingData!=null)
					return OffsetSecondComingData;
				return new BigDateTime("2050",BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			}
		}		
		
		/// <summary>
		/// Gibt an, ob das Menü versteckt werden soll.
		/// </summary>
        public bool AutoHideMenu { get; set; }
        
		/// <summary>
		/// Gibt die Mindestpunktedichte in Punkten pro 1000 Jahre.
		/// </summary>
		public long DotsPer1000YearMin { get; set; }
		
		/// <summary>
		/// Gibt die maximale Punktedichte in Punkten pro Minute.
		/// </summary>
		public long DotsPerMinuteMax { get; set; }

		/// <summary>
		/// Gibt die derzeit verwendete Schriftart im Chart.
		/// </summary>
		public Font ChartFontCurrent { get; set; }
		
		/// <summary>
		/// Gibt die derzeit verwendete Schriftart im Chart zur Beschriftung von Bildern.
		/// </summary>
		public Font ChartBigFontCurrent { get; set; }
		
		/// <summary>
		/// Gibt die derzeit verwendete Schriftart im Chart zum Titel.
		/// </summary>
		public Font ChartTitleFontCurrent { get; set; }
		
		/// <summary>
		/// Gibt die gerade verwendete Schriftart des Diagramms.
		/// </summary>
		public Font ChartFont { get; set; }
		
		/// <summary>
		/// Gibt die gerade verwendete Schriftart für die Bildbeschriftung im Diagramm.
		/// </summary>
		public Font ChartBigFont { get; set; }
		
		/// <summary>
		/// Gibt die gerade verwendete Schriftart für den Titel im Diagramm.
		/// </summary>
		public Font ChartTitleFont { get; set; }
		
		/// <summary>
		/// Gibt den zuletzt verwendeten Importer.
		/// </summary>
		public string ImporterType { get; set; }
		
		/// <summary>
		/// Gibt die Ressource des zuletzt verwendeten Importers.
		/// </summary>
		public string ImporterRessource { get; set; }

		/// <summary>
		/// Gibt den letzten Pfad aus dem eine Datei importiert wurde.
		/// Kann null sein.
		/// </summary>
		public string LastPathForImport { get; set; }

		/// <summary>
		/// Gibt den letzten Archiveintrag an, mit dem eine Datei aus einem History-Server importiert worden ist.
		/// </summary>
		public string LastArchive { get; set; }

		/// <summary>
		/// Gibt die benutzerdefinierten Archive an.
		/// </summary>
		public IList<Archive> UserDefindedArchives { get; set; }

		/// <summary>
		/// Gibt den Diagrammtitel.
		/// </summary>
		public string ChartTitle { get; set; }
		
		/// <summary>
		/// Gibt die Liste der abgewählten Namespaces.
		/// </summary>
		public IList<string> DeselectedNamespaces { get; set; }
		
		/// <summary>
		/// Gibt die Liste der letzten Dateien an.
		/// </summary>
		public IList<string> RecentFiles { get; private set; }
		
		public IList<News> News { get; set; }

		/// <summary>
		/// Gibt den aktuell gesetzte Anfangszeitpunkt an. Ist er null, ist er nicht gesetzt.
		/// </summary>
		public BigDateTime FilterStart { get; set; }
		
		/// <summary>
		/// Gibt den aktuell gesetzte Endzeitpunkt an. Ist er null, ist er nicht gesetzt.
		/// </summary>
		public BigDateTime FilterEnd { get; set; }
		
		/// <summary>
		/// Gibt die aktuell gesetzte Filterstufe an.
		/// </summary>
		public int FilterLevel { get; set; }

		/// <summary>
		/// Gibt an, ob Bilder angezeigt werden sollen.
		/// </summary>
		public bool ShowImages { get; set; }

		/// <summary>
		/// Gibt an, ob eine Zeitleiste im Diagramm angezeigt werden soll.
		/// </summary>
		public bool ShowTimeScale { get; set; }

		/// <summary>
		/// Gibt an, ob eine Zeitleiste für Zeitpunkte vor der Schöpfung und nach der zweite Wiederkunft im Diagramm angezeigt werden soll.
		/// </summary>
		public bool ShowTimeScaleBeforeCreationAndForFuture { get; set; }

		/// <summary>
		/// Gibt an, ob das Tick-Panel und das Image-Panel angezeigt werden soll.
		/// </summary>
		public bool ShowPanels { get; set; }
		
		/// <summary>
		/// Gibt an, ob Ränder um die Panels angezeigt werden sollen.
		/// </summary>
		public bool ShowPanelBorders { get; set; }		
		
		/// <summary>
		/// Gibt die maximale Breite des Diagramms in Pixel an.
		/// </summary>
		public int MaxDrawingWidth { get; set; }
		
		/// <summary>
		/// Gibt die minimale Breite des Diagramm in Pixeln an.
		/// </summary>
		public int MinDrawingWidth { get; set; }
		
		/// <summary>
		/// Gibt die Standardbreite für importierte Bilder.
		/// </summary>
		public int DefaultWidthImageImport { get; set; }

		/// <summary>
		/// Gibt die Standardhöhe für importierte Bilder.
		/// </summary>
		public int DefaultHeightImageImport { get; set; }

		/// <summary>
		/// Gibt die Maximalbreite und Maximalhöhe für den Export von einem Diagramm an.
		/// </summary>
		public int MaxExportSize { get; set; }	

		/// <summary>
		/// Gibt die Version der Neuigkeiten an.
		/// </summary>
		public string NewsVersion { get; set; }
		
		/// <summary>
		/// Gibt die Anzahl der angezeigten News-Artikel an.
		/// </summary>
		public int NewsViewCount { get; set; }
		
		/// <summary>
		/// Gibt die Höhe des Hauptfensters beim letzten Schließen an.
		/// </summary>
		public int WindowHeight { get; set; }		
		
		/// <summary>
		/// Gibt die Breite des Hauptfensters beim letzten Schließen an.
		/// </summary>
		public int WindowWidth { get; set; }
		
		/// <summary>
		/// Gibt den Zustand des Hauptfensters beim letzten Schließen an.
		/// </summary>
		public string WindowState { get; set; }
		
		/// <summary>
		/// Gibt den Renderingmodus an.
		/// </summary>
		public int RenderMode { get; set; }
		
		/// <summary>
		/// Gibt an, ob ähnliche Einträge im Chart zusammengefasst werden sollen (für bessere Übersichtlichkeit).
		/// </summary>
		public bool AutoGroupItems { get; set; }

		/// <summary>
		/// Gibt an, ob das Programm von CD gestartet wurde.
		/// </summary>
		public bool RunsFromCDROM { get; private set; }

		/// <summary>
		/// Gibt an, ob das Programm von einem mobilen Datenträger gestartet wurde.
		/// </summary>
		public bool RunsFromRemoveableDevice { get; private set; }			
		
		/// <summary>
		/// Gibt an, ob das Programm aus einer Entwicklungsumgebung gestartet wurde.
		/// </summary>
		public bool RunsInDesignMode { get; private set; }
		
		
		/// <summary>
		/// Gibt die Mindestanzahl der Items an, ab der Items gruppiert werden.
		/// </summary>
		public int AutoGroupItemsMinItemCount { get { return 50; } }

		/// <summary>
		/// Gibt die Mindestgruppengröße für gruppierte Items an.
		/// </summary>
		public int AutoGroupItemsMinGroupSize { get { return 3; } }
		
		/// <summary>
		/// Gibt die minimale Breite und Höhe für ein Image an.
		/// </summary>
		public int MinImageWidthHeight { get { return 5; } }

		/// <summary>
		/// Gibt die minimale Breite und Höhe für Images im Image-Cache an.
		/// </summary>
		public int MinImageCacheWidthHeight { get { return 512; } }

		
		/// <summary>
		/// Gibt die Standardschriftart im Chart. Sie kann nicht mit dem Setter geändert werden.
		/// </summary>
		public static Font DefaultChartFont {
			get {
			// Each call returns a new Font, so callers own the instance they receive.
			return new Font("Arial Narrow", 10, FontStyle.Regular);
			}
		}
		
		/// <summary>
		/// Gibt die Standardschriftart im Chart zur Beschriftung von Bildern. Sie kann nicht mit dem Setter geändert werden.
		/// </summary>
		public static Font DefaultChartBigFont {
			get {
			return new Font("Arial Narrow", 12, FontStyle.Regular);
			}
		}
		
		/// <summary>
		/// Gibt die Standardschriftart im Chart zum Titel. Sie kann nicht mit dem Setter geändert werden.
		/// </summary>
		public static Font DefaultChartTitleFont {
			get {
			return new Font("Arial Narrow", 12, FontStyle.Bold);
			}
		}
		
		private string lang;
		public string Language {
			get {return lang;}
			set {
				lang = value;
				// Each assignment creates a new Translator for the given language code.
				translator = new Translator(lang);
			}
		}
		
		private Translator translator;
		
		public System.Version Version { get { return new System.Version("1.1.37.2"); } }
		public string DownloadBase { 
			get { 
				string s = getStringConfigValue("HistoryExplorerDownloadBase","https://downloads.example/historyexplorer/");
				// Only one trailing '/' is removed, so "a//" becomes "a/".
				if(s.EndsWith("/")) {
					s = s.Substring(0,s.Length-1);
				}
				return s;
			}

		}
			
		public static string DefaultLanguage {
			get {
				var culture = System.Globalization.CultureInfo.CurrentUICulture;  
				// Any UI culture other than German maps to English.
				if(culture.TwoLetterISOLanguageName.ToLower()=="de")
					return "de";
				else
					return "en";
			}
		}
		
		public static IList<Archive> DefaultUserDefinedArchives {
			get { return new List<Archive>(); }
		}
		
		public Translator Translator { get { return translator; } }

		/// <summary>
		/// Das Verzeichnis, indem sich das Programm befindet.
		/// </summary>
		public string AppPath { get { 
				DirectoryInfo curProg = new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
				return curProg.FullName;
			}
		}
		
		// Der Ordner HistoryExplorerAppData liegt neben dem Programmordner.
		private string LocalDeviceData{
			get {
				string drive = null;
				DirectoryInfo curPath = new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
				if(curPath.Parent!=null) {
					drive = curPath.Parent.FullName;
				} else {
					drive = Directory.GetDirectoryRoot(curPath.FullName);				
				}
				string config = Path.Combine(drive,"HistoryExplorerAppData");
				return config;
			}
		}
		
		public string LocalAppData { 
			get {
				// On CD or removable media, data goes into the HistoryExplorerAppData folder
				// beside the program folder, never into the user profile.
				if(RunsFromCDROM || RunsFromRemoveableDevice)
					return LocalDeviceData;
				
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				appData = Path.Combine(appData,"HistoryExplorer");
				return appData;
			}
		}
		
		public string UserFolder { 
			get {
				if(RunsFromCDROM || RunsFromRemoveableDevice)
					return LocalDeviceData;
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				return appData;
			}
		}
		
		public string CommonAppData { 
			get {
				if(RunsFromCDROM || RunsFromRemoveableDevice)
					return LocalDeviceData;
				// On Unix and macOS the per-user folder is used, so common data does not need a
				// shared system directory.
				if(System.Environment.OSVersion.Platform == System.PlatformID.Unix || 
					System.Environment.OSVersion.Platform == System.PlatformID.MacOSX)
					return LocalAppData;
				
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				appData = Path.Combine(appData,"HistoryExplorer");
				return appData;
			}
		}
		
		public string MyDocuments { 
			get {
				// On Unix and macOS the OS check comes before the media check, so the user folder
				// is returned even when running from removable media.
				if(System.Environment.OSVersion.Platform == System.PlatformID.Unix || 
					System.Environment.OSVersion.Platform == System.PlatformID.MacOSX)
					return UserFolder;
				if(RunsFromCDROM || RunsFromRemoveableDevice)
					return LocalDeviceData;
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				return appData;
			}
		}
		
		public string DefaultDataFolder {
			get {
				if(RunsFromCDROM || RunsFromRemoveableDevice)
					return LocalDeviceData;
				return Path.Combine(MyDocuments,"HistoryExplorer");
			}
		}
		
		public bool ShowEditorForNonWindowsOS {
			get { return getIntConfigValue("ShowEditorForNonWindowsOS",0)!=0; }
		}
		
		public bool RunsOnWine {
			get {
				if(runsOnWineChecked)
					return runsOnWineVal;
				else {
					try {
        				// The call succeeds only when ntdll exports wine_get_version. Otherwise
        				// the P/Invoke throws, and that exception is the "not Wine" result.
        				wine_get_version();
						runsOnWineVal = true;
      				}
      				catch {
        				runsOnWineVal = false;
      				}
					// The result is cached, so the native lookup happens at most once per
					// instance.
					runsOnWineChecked=true;
					return runsOnWineVal;
				}
			}
		}
		private bool runsOnWineVal = false;
		private bool runsOnWineChecked = false;		
		
		public bool IsDebugMode { get	{ return false; } }		
		
		public class Archive
		{
			private string dlBase = "";
			
			public Archive(string name, string dlbase, bool standard)
			{
				Name = name;
				DownloadBase = dlbase;
				IsStandardArchive = standard;
			}
			
			public string Name { get; set; }
			public string DownloadBase { get {return dlBase; }
				set { 
					string s = value;
					// The same rule as Config.DownloadBase applies: one trailing '/' is stripped.
					// A null value throws here.
					if(s.EndsWith("/")) {
						s = s.Substring(0,s.Length-1);
					}
					dlBase = s;
				}
			}
			public bool IsStandardArchive { get; set; }
			
			public static Archive FromString(string s) {
				if(s==null || s=="")
					return null;
				var split = s.Split(@"$".ToCharArray());
				// Exactly three '$'-separated parts are required, so a name or base that contains
				// '$' makes the whole entry invalid.
				if(split.Length!=3)
					return null;
				// Only "1" marks a standard archive; any other text means false.
				return new Archive(split[0],split[1],split[2].Equals("1"));

			}
			
			public override string ToString() {
				return Name;
			}
			
			internal string ToConfigString() {
				// This format must match FromString, with fields joined by '$' and the flag
				// written as 1 or 0.
				return Name +@"$"+ DownloadBase +@"$"+ (IsStandardArchive?"1":"0");
			}
			
		}
	
	
	}
}
