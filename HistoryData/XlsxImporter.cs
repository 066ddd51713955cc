/*
 * Imports history items from a workbook through Excel COM automation. Whether Excel can be started
 * is probed once and cached in static fields. import reads file metadata from column 2 of the
 * first worksheet, then reads one item per row of the second worksheet, starting at row 2. The
 * column layout depends on the file format version read from the metadata. Rows that fail are
 * logged and skipped. Excel is quit and its COM references are released whether reading succeeds
 * or not.
 */
using System;
using System.Collections.Generic;

using System.IO;
using HistoryUtils;
using Microsoft.Office.Interop.Excel;

namespace HistoryData
{
	/// <summary>
	/// Reads an xlsx (Microsoft Excel) file.
	/// </summary>
	public class XlsxImporter : Importer
	{
		private string filename;
		private Version fileFormatVersion = new Version(1, 0);

		public XlsxImporter(string fn)
		{
			// The importer is read-only when Config reports the file's directory as being on a
			// CD-ROM.
			IsReadOnly = Config.PathIsOnCDROM(Path.GetDirectoryName(fn));
			filename = fn;
		}

		public override string Type => "xlsx";

		public override string Resource => filename;

		public override string ResourceForDisplayLong => "--- " + Config.Instance.Translator.translate("File", "Datei") + " ---\r\n" + Path.GetFileName(Resource);

		public override bool ResourceIsFile => true;

		public override string ResourceForDisplayShort => Path.GetFileName(Resource);
  			
  		/// <summary>
  		/// The first access runs the probe, and later accesses return the cached result.
  		/// </summary>
  		public static bool XlsxInterfaceAvailable
  		{
  			get
  			{
  				TestInterface();
  				return interfaceAvailable;
  			}
  		}
  		
  		private static bool testedInterface = false;
  		/// <summary>
  		/// Stays true until a probe fails.
  		/// </summary>
  		private static bool interfaceAvailable = true;
  		
  		private static void TestInterfaceInternal()
  		{
  			if (!testedInterface)
  			{
  				// The flag is set before the attempt, so a failed probe is not retried.
  				testedInterface = true;
  				Application excelApp = null;
  				try
  				{
  					excelApp = new ApplicationClass();
  					releaseObject(excelApp);
  					excelApp = null;
  					interfaceAvailable = true;
  				}
  				catch
  				{
  					interfaceAvailable = false;
  				}
  			}
  		}
  		
  		/// <summary>
  		/// The outer catch covers anything the probe lets escape and records Excel as unavailable.
  		/// </summary>
  		public static void TestInterface()
  		{
  			if (!testedInterface)
  			{
  				try
  				{
  					TestInterfaceInternal();
  				}
  				catch
  				{
  					interfaceAvailable = false;
  				}
  			}
  		}
		
		/// <summary>
		/// Only checks that the file exists; Excel availability is checked by import itself.
		/// </summary>
		public override bool CanImport
		{
			get
			{
				return File.Exists(filename);
			}
		}

		/// <summary>
		/// Imports XLSX - Data.
		/// </summary>
		public override void import()
		{
			Translator tr = Config.Instance.Translator;
			
			if (!XlsxInterfaceAvailable)
			{
				logImport(tr.translate("ReadError", "Fehler beim Lesen von") + " " + Resource);
				return;
			}
			
			try
			{
				Application excelApp = null;
				Workbook excelWorkbook = null;
				Worksheet excelWorksheet = null;
				Range excelRange = null;
			    try
			    {
					int row = 0;
					
					// Saved before Excel starts so that the inner finally can restore it.
					string oldLanguage = Config.Instance.Language;
				    excelApp = new ApplicationClass();
					excelApp.Visible = false;
				    try
				    {
		            	// The third argument opens the workbook read-only, so the source file is
		            	// not changed.
		            	excelWorkbook = excelApp.Workbooks.Open(filename, 0, true, 5, "", "", true,
                                        Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);
                  		excelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)excelWorkbook.Worksheets.get_Item(1);
             	  		// Cells indexes are 1-based and relative to the used range's top-left
             	  		// corner.
             	  		excelRange = excelWorksheet.UsedRange;
               
                  		Information.Content = getCellValueString(excelRange.Cells[3, 2], null);
						Information.Publisher = getCellValueString(excelRange.Cells[4, 2], null);
						Information.YearCreation = getCellValueString(excelRange.Cells[5, 2], null);
						Information.YearReturn = getCellValueString(excelRange.Cells[6, 2], null);
						Information.License = getCellValueString(excelRange.Cells[7, 2], null);
						// A malformed version text throws here, and the outer catch logs a read
						// error without reading any rows.
						Information.Version = new Version(getCellValueString(excelRange.Cells[8, 2], "0.0"));
						Information.DownloadBase = getCellValueString(excelRange.Cells[9, 2], null);
						Information.Language = getCellValueString(excelRange.Cells[10, 2], "de");
						fileFormatVersion = new Version(getCellValueString(excelRange.Cells[11, 2], "1.0"));
						// The file's language stays in effect while the items are read; the
						// finally block below restores the previous language.
						Config.Instance.Language = Information.Language;
						Information.Resource = Resource;
						checkCalenderDates();
						
						excelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)excelWorkbook.Worksheets.get_Item(2);
               			excelRange = excelWorksheet.UsedRange;        
               			for (row = 2; row <= excelRange.Rows.Count; row++)
               			{
               				Item i = null;
               				try
               				{
               					i = new Item(Information);
								i.Name = getCellValueString(excelRange.Cells[row, 1], null);
								i.Namespace = new Namespace(getCellValueString(excelRange.Cells[row, 2], null));
								int columnShift = 0;
								Version version = new Version(2, 0);
								// From format 2.0 on, columns 3 to 6 are start, chart start,
								// calendar and reliability, and columns 7 to 10 are the same for
								// the end. The chart dates share the calendar and reliability
								// cells of their start or end. The shift of 2 moves every later
								// column, so Description sits in column 11 instead of 9.
								if (fileFormatVersion >= version)
								{
									i.Start = getCellValueBigDateTime(excelRange.Cells[row, 3], excelRange.Cells[row, 5], excelRange.Cells[row, 6], null);
									i.End = getCellValueBigDateTime(excelRange.Cells[row, 7], excelRange.Cells[row, 9], excelRange.Cells[row, 10], null);
									i.DetailedChartStart = getCellValueBigDateTime(excelRange.Cells[row, 4], excelRange.Cells[row, 5], excelRange.Cells[row, 6], null);
									i.DetailedChartEnd = getCellValueBigDateTime(excelRange.Cells[row, 8], excelRange.Cells[row, 9], excelRange.Cells[row, 10], null);
									columnShift = 2;
								}
								else
								{
									i.Start = getCellValueBigDateTime(excelRange.Cells[row, 3], excelRange.Cells[row, 4], excelRange.Cells[row, 5], null);
									i.End = getCellValueBigDateTime(excelRange.Cells[row, 6], excelRange.Cells[row, 7], excelRange.Cells[row, 8], null);
									i.DetailedChartStart = null;
									i.DetailedChartEnd = null;
								}
								i.Description = getCellValueString(excelRange.Cells[row, 9 + columnShift], null);
								i.Links = getCellValueString(excelRange.Cells[row, 10 + columnShift], null);
								i.Bibliography = getCellValueString(excelRange.Cells[row, 11 + columnShift], null);
								i.Bibletexts = getCellValueString(excelRange.Cells[row, 12 + columnShift], null);
								i.Author = getCellValueString(excelRange.Cells[row, 13 + columnShift], null);
								i.Group = getCellValueString(excelRange.Cells[row, 14 + columnShift], null);
								// An empty Level cell becomes 0.
								i.Level = getCellValueInt(excelRange.Cells[row, 15 + columnShift], 0);
								i.Image = getCellValueString(excelRange.Cells[row, 16 + columnShift], null);
								addItem(i);
							}
							catch
							{
								// A failing row is logged and the loop continues with the next
								// row.
								logImport(tr.translate("LineSkipped", "Zeile verworfen") + ": " + tr.translate("Name") + ": " + i.Name + ", " + tr.translate("Start") + ": " + i.Start + ", " + tr.translate("End", "Ende") + ": " + i.End);
							}
						}
						logImport(tr.translate("ReadSuccess", "erfolgreich gelesen") + " " + AllItems.Count);
					}
					finally
					{
						// The workbook, if it opened, is closed unsaved and Excel quit before the COM
						// references are released. The previous language is restored here even when
						// reading failed.
						excelWorkbook?.Close(false, null, null);
						excelApp.Quit();
						Config.Instance.Language = oldLanguage;
						releaseObject(excelWorksheet);
						excelWorksheet = null;
						releaseObject(excelWorkbook);
						excelWorkbook = null;
						releaseObject(excelApp);
						excelApp = null;
					}
				}
				catch
				{
					logImport(tr.translate("ReadError", "Fehler beim Lesen von") + " " + Resource);
					releaseObject(excelWorksheet);
					releaseObject(excelWorkbook);
					releaseObject(excelApp);
				}
				finally
				{
					// Forces a garbage collection on every path, after success or failure.
					GC.Collect();
				}
			}
			catch
			{
				logImport(tr.translate("ReadError", "Fehler beim Lesen von") + " " + Resource);
			}
		}
		
		public override void reload()
		{
			// The lists are reset before the file is read again.
			resetLists(true);
			import();
		}
		
		/// <summary>
		/// An empty value cell returns defaultValue. Otherwise the calendar and reliability texts
		/// are converted and the value is parsed by BigDateTime. A parse error propagates to the
		/// row's catch, which skips the row.
		/// </summary>
		private BigDateTime getCellValueBigDateTime(object r1, object r2, object r3, BigDateTime defaultValue)
		{
			string val = getCellValueString(r1, "");
			string cal = getCellValueString(r2, "");
			string rel = getCellValueString(r3, "");
			if (val == "")
			{
				return defaultValue;
			}
			BigDateTime.CalenderType calender = BigDateTime.ConvertShortStringToCalenderType(cal);
			BigDateTime.ReliabilityCategory reliability = HEConvert.ConvertToReliability(rel);

			return new BigDateTime(val, calender, reliability);
		}
		
		
		/// <summary>
		/// Value2 is converted to text. An empty or null result becomes defVal, and a null defVal
		/// becomes an empty string. The result is trimmed, so "  x " gives "x".
		/// </summary>
		private string getCellValueString(object r, string defVal)
		{
			Range range = (Range) r;
			string ret = Convert.ToString(range.Value2);
			if (ret == "" || ret == null)
			{
				ret = defVal;
			}
			if (ret == null)
			{
				return "";
			}
			return ret.Trim();
		}
		
		/// <summary>
		/// An empty or whitespace-only cell gives defVal. A numeric cell's double is rounded by
		/// Convert.ToInt32, so 2.7 gives 3. Text that is not a number throws, which skips the row.
		/// </summary>
		private int getCellValueInt(object r, int defVal)
		{
			Range range = (Range) r;
			object o = range.Value2;
			if (o == null || o.ToString().Trim().Equals(""))
			{
				o = defVal;
			}
			int ret = Convert.ToInt32(o);
			return ret;
		}
		
		/// <summary>
		/// Any exception from Marshal.ReleaseComObject is swallowed.
		/// </summary>
		private static void releaseObject(object obj)
		{
			if (obj != null)
			{
				try
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
					obj = null;
				}
				catch
				{
					obj = null;
				}
			}
		}

		/// <summary>
		/// Builds a new list holding only this importer on each access.
		/// </summary>
		public override IList<Importer> FileImporters
		{ 
			get
			{
				IList<Importer> importers = new List<Importer>();
				importers.Add(this);
				return importers;
			}
		}
	}
}
