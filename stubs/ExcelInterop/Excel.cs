// Stand-in for the Excel host (Microsoft.Office.Interop.Excel), which these machines lack.
// It holds only the members that HistoryData.XlsxImporter calls and reads the real workbook
// (.xlsx, .xls, .xlsm) through ExcelDataReader. Cells count from 1, from A1.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform
    {
        xlMacintosh = 1,
        xlWindows = 2,
        xlMSDOS = 3
    }

    public class Application
    {
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public void Quit()
        {
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks
    {
        /// <summary>
        /// Reads every sheet of the file at once; the other arguments only matter to Excel.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
                             object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter,
                             object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            Workbook workbook = new Workbook();
            using (FileStream stream = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int column = 0; column < row.Length; column++)
                        {
                            row[column] = reader.GetValue(column);
                        }
                        rows.Add(row);
                    }
                    workbook.Worksheets.Add(new Worksheet(rows));
                } while (reader.NextResult());
            }
            return workbook;
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }

    public class Sheets : List<Worksheet>
    {
        /// <summary>
        /// Counts from 1, as Excel does.
        /// </summary>
        public object get_Item(object Index)
        {
            return this[Convert.ToInt32(Index) - 1];
        }
    }

    public class Worksheet
    {
        private readonly List<object[]> rows;
        internal Worksheet(List<object[]> rows)
        {
            this.rows = rows;
        }
        /// <summary>
        /// The range from A1 to the last row that was read.
        /// </summary>
        public Range UsedRange => new Range(rows, 0, 0, rows.Count);
    }

    public class Range
    {
        private readonly List<object[]> rows;
        private readonly int row;
        private readonly int column;
        private readonly int count;

        internal Range(List<object[]> rows, int row, int column, int count)
        {
            this.rows = rows;
            this.row = row;
            this.column = column;
            this.count = count;
        }

        public Range Cells => this;
        public Range Rows => this;
        public int Count => count;

        /// <summary>
        /// One cell, counted from 1 within this range.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex] =>
            new Range(rows, row + Convert.ToInt32(RowIndex) - 1, column + Convert.ToInt32(ColumnIndex) - 1, 1);

        /// <summary>
        /// The value of the range's first cell: null when empty, dates as OLE Automation numbers.
        /// </summary>
        public object Value2
        {
            get
            {
                if (row >= rows.Count || column >= rows[row].Length)
                {
                    return null;
                }
                object value = rows[row][column];
                if (value is DateTime)
                {
                    return ((DateTime)value).ToOADate();
                }
                return value;
            }
        }
    }
}
