// Stand-in for Excel's interop types (Microsoft.Office.Interop.Excel). Excel is a host program that
// cannot run here, so this holds only the members that FastqParser.DataUtility calls, working on the
// sheets of a real .xlsx or .xls file read through ExcelDataReader. Changes stay in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlWindows = 2 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks
    {
        // Reads every sheet of the file; the arguments after the file name are Excel's open options.
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
                object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter,
                object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad) {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Workbook workbook = new Workbook();
            using (FileStream fs = File.OpenRead(Filename))
            using (IExcelDataReader rdr = ExcelReaderFactory.CreateReader(fs)) {
                do {
                    Worksheet sheet = new Worksheet { Name = rdr.Name };
                    while (rdr.Read()) {
                        List<object> cells = new List<object>();
                        for (int c = 0; c < rdr.FieldCount; c++) {
                            object val = rdr.GetValue(c);
                            // Excel's Value2 gives a date as its serial number.
                            cells.Add(val is DateTime date ? date.ToOADate() : val);
                        }
                        sheet.rows.Add(cells);
                    }
                    workbook.Worksheets.Add(sheet);
                } while (rdr.NextResult());
            }
            return workbook;
        }
    }

    public class Workbook
    {
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();
    }

    public class Worksheet
    {
        // Cell values by row from A1; a missing cell is empty.
        internal readonly List<List<object>> rows = new List<List<object>>();
        // Ranges handed out by UsedRange, which move or shrink as rows are deleted, as in Excel.
        readonly List<Range> usedRanges = new List<Range>();

        public string Name { get; internal set; }

        // The smallest block that holds every non-empty cell; A1 alone on an empty sheet.
        public Range UsedRange {
            get {
                int top = 0, bottom = 0, left = 0, right = 0;
                for (int r = 1; r <= rows.Count; r++) {
                    for (int c = 1; c <= rows[r - 1].Count; c++) {
                        if (rows[r - 1][c - 1] != null) {
                            if (top == 0) {
                                top = r;
                            }
                            bottom = r;
                            if (left == 0 || c < left) {
                                left = c;
                            }
                            right = Math.Max(right, c);
                        }
                    }
                }
                Range range = top == 0 ? new Range(this, 1, 1, 1, 1) : new Range(this, top, left, bottom - top + 1, right - left + 1);
                usedRanges.Add(range);
                return range;
            }
        }

        internal object GetValue(int row, int column) {
            if (row <= rows.Count && column <= rows[row - 1].Count) {
                return rows[row - 1][column - 1];
            }
            return null;
        }

        internal void SetValue(int row, int column, object value) {
            while (rows.Count < row) {
                rows.Add(new List<object>());
            }
            List<object> cells = rows[row - 1];
            while (cells.Count < column) {
                cells.Add(null);
            }
            cells[column - 1] = value;
        }

        internal void DeleteRow(int row) {
            if (row <= rows.Count) {
                rows.RemoveAt(row - 1);
            }
            foreach (Range range in usedRanges) {
                range.RowDeleted(row);
            }
        }
    }

    public class Range
    {
        enum Counted { Cells, Rows, Columns }

        readonly Worksheet sheet;
        // The block of cells; the Rows and Columns of a range share it and differ only in what Count counts.
        readonly Range area;
        readonly Counted counted;
        int top, left, rowCount, columnCount;

        internal Range(Worksheet sheet, int top, int left, int rowCount, int columnCount) {
            this.sheet = sheet;
            area = this;
            counted = Counted.Cells;
            this.top = top;
            this.left = left;
            this.rowCount = rowCount;
            this.columnCount = columnCount;
        }

        Range(Range area, Counted counted) {
            sheet = area.sheet;
            this.area = area;
            this.counted = counted;
        }

        public Range Cells => area;

        public Range Rows => new Range(area, Counted.Rows);

        public Range Columns => new Range(area, Counted.Columns);

        public int Count {
            get {
                if (counted == Counted.Rows) {
                    return area.rowCount;
                }
                if (counted == Counted.Columns) {
                    return area.columnCount;
                }
                return area.rowCount * area.columnCount;
            }
        }

        // The whole sheet rows that the range spans (Excel has 16384 columns).
        public Range EntireRow => new Range(sheet, area.top, 1, area.rowCount, 16384);

        // Deletes the rows that the range spans; the rows below move up.
        public void Delete(object Shift) {
            int count = area.rowCount;
            for (int n = 0; n < count; n++) {
                sheet.DeleteRow(area.top);
            }
        }

        // The value of the range's top-left cell: null when empty, text as string, numbers as double.
        public dynamic Value2 => sheet.GetValue(area.top, area.left);

        // The cell at [row, column], counted from 1 at the range's top-left cell.
        public dynamic this[int row, int column] {
            get { return new Range(sheet, area.top + row - 1, area.left + column - 1, 1, 1); }
            set { sheet.SetValue(area.top + row - 1, area.left + column - 1, value); }
        }

        internal void RowDeleted(int row) {
            if (row < top) {
                top--;
            }
            else if (row < top + rowCount) {
                rowCount--;
            }
        }
    }
}
