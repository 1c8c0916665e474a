/*
 * Loads tab-separated text, FASTA-style and FASTQ sequence files and Excel sheets into DataTables
 * or DataSets, then counts, sums, transposes, filters and trims those tables. SetHasBarcode
 * expects the seven columns that ParsePacBioFastQToDataTable creates, and sets hasBarcode and
 * barcode by joining on header. The three Remove methods then cut leading characters from seq and
 * qual of rows flagged as barcoded. Excel input goes through ProcessExcelMetadata, which opens a
 * workbook and passes one sheet's used range to ExcelRangeToDataTable. The class has no fields, so
 * calls share no state beyond the tables and DataSets passed in.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using DataTable = System.Data.DataTable;

namespace FastqParser
{
    public static class DataUtility
    {
        /// <summary>
        /// Counts the distinct values of groupField among the rows that match the DataTable.Select
        /// filter in criteria; for matching rows whose groupField values are A, A and B the result
        /// is 2.
        /// </summary>
        public static int GetDataTableCount(DataTable dt, string groupField, string criteria){
            int count = (from x in dt.Select(criteria)
                         group x by x[groupField]
                             into g
                             select g).Count();
            return count;
        }

        /// <summary>
        /// Returns how many rows match the Select filter expression in criteria.
        /// </summary>
        public static int GetDataTableCount(DataTable dt, string criteria){
            int count = (from x in dt.Select(criteria)
                         select x).Count();
            return count;
        }

        /// <summary>
        /// Adds up every cell from column index 7 to the last column, in every row, that parses as
        /// an int. Cells holding text, blanks or decimals are skipped silently, so "3", "x", "4.5"
        /// and "2" give 5.
        /// </summary>
        public static int GetDataTableSum(DataTable dt, string field){
            int resultSum = 0;
            int parsedInt;
            string val = "";
            foreach (DataRow dr in dt.Rows){
                for (int j = 7; j < dr.ItemArray.Length; j++){
                    val = dr.ItemArray[j].ToString();
                    if (int.TryParse(val, out parsedInt)){
                        resultSum += parsedInt;
                    }
                }
            }
            return resultSum;
        }

        /// <summary>
        /// Same sum as the overload above: every int-parsable cell from column index 7 onward, over
        /// all rows.
        /// </summary>
        public static int GetDataTableSum(DataTable dt){
            int resultSum = 0;
            int parsedInt;
            string val = "";
            foreach (DataRow dr in dt.Rows) {
                for (int j = 7; j < dr.ItemArray.Length; j++) {
                    val = dr.ItemArray[j].ToString();
                    if (int.TryParse(val, out parsedInt)) {
                        resultSum += parsedInt;
                    }
                }
            }
            return resultSum;
        }

        /// <summary>
        /// Sums one column by position, again skipping values that do not parse as int; colIndex
        /// must be a valid column index or ItemArray indexing throws.
        /// </summary>
        public static int GetDataTableSum(DataTable dt, int colIndex) {
            int resultSum = 0;
            int parsedInt;
            string val = "";
            foreach (DataRow dr in dt.Rows) { 
                    val = dr.ItemArray[colIndex].ToString();
                    if (int.TryParse(val, out parsedInt)) {
                        resultSum += parsedInt;
                    }
            }
            return resultSum;
        }
        /// <summary>
        /// Like the column-7-onward sum, but only for rows whose string column field equals value
        /// exactly (case-sensitive).
        /// </summary>
        public static int GetDataTableSum(DataTable dt, string field, string value) {
            int resultSum = 0;
            int parsedInt;
            string val = "";
            foreach (DataRow dr in dt.Rows) {
                if(dr.Field<string>(field) == value){ 
                    for (int j = 7; j < dr.ItemArray.Length; j++) {
                        val = dr.ItemArray[j].ToString();
                        if (int.TryParse(val, out parsedInt)) {
                            resultSum += parsedInt;
                        }
                    }
                }
            }
            return resultSum;
        }

        /// <summary>
        /// Takes the first row matching criteria and adds its values from column index 8 onward;
        /// Field&lt;int&gt; needs those columns to hold ints, or the cast throws.
        /// </summary>
        public static int GetColumnSums(DataTable dt, string criteria) {
            int res = 0;
            for(int i = 8; i < dt.Columns.Count; i++){
                 res += dt.Select(criteria).FirstOrDefault().Field<int>(i);
            }
            return res;

        }

        /// <summary>
        /// Swaps rows and columns: the result has one column per source row plus a key column, and
        /// one row per source column after the first. For a source with columns (id, a, b) and rows
        /// r1, r2 the result has columns (newKey, r1, r2) and rows a and b.
        /// </summary>
        public static DataTable TransposeDataTable(DataTable dt, string newKey) {
            DataTable dt2 = new DataTable();
            // Creates Rows.Count + 1 placeholder columns named "0", "1", …, which are renamed
            // below.
            for (int x = 0; x <= dt.Rows.Count; x++) {
                dt2.Columns.Add(x.ToString());
            }

            dt2.Columns[0].ColumnName = newKey;

            // Each source row's first-column value becomes a column name, so those values must be
            // distinct and must not clash with a placeholder name still in use, or the rename
            // throws.
            for (int x = 0; x < dt.Rows.Count; x++) {
                dt2.Columns[x + 1].ColumnName = dt.Rows[x].ItemArray[0].ToString();
            }

            // Column 0 of the source is skipped because its values became the new column names;
            // each remaining column becomes one row led by its name.
            for (int colIndex = 1; colIndex < dt.Columns.Count; colIndex++) {
                DataRow dr = dt2.NewRow();
                dr[0] = dt.Columns[colIndex].ToString();
                for (int j = 1; j <= dt.Rows.Count; j++) {
                    dr[j] = dt.Rows[j - 1][colIndex];
                }
                dt2.Rows.Add(dr);
            }
            return dt2;
        }

        /// <summary>
        /// Reads a tab-separated file into a new table named tablename and adds it to DS. Column
        /// names come from the file's first line when useHeader is true, otherwise from fields.
        /// </summary>
        public static DataSet ParseTabFileToDataSet(DataSet DS, string TabFile, string tablename, List<string> fields, bool useHeader) {
            System.Data.DataTable dt = new System.Data.DataTable(tablename);
            bool isHeaderSet = false;
            string line = "";

            using var rdr = new StreamReader(TabFile);
            while (!rdr.EndOfStream) {
                // In the fields branch no line is read, so the file's first line is then parsed as
                // data on the next pass.
                if (!isHeaderSet) {
                    if (useHeader) {
                        // The first line gives the column names after XML entity unescaping;
                        // "&amp;" is replaced last so a "&amp;lt;" in the text yields "&lt;" and
                        // is not turned into "<".
                        line = rdr.ReadLine().Replace("&lt;", "<").Replace("&gt;", ">").Replace("&apos;", "'").Replace("&amp;", "&");
                        foreach (var colname in line.TrimEnd('\t').Split('\t')) {
                            dt.Columns.Add(colname);
                        }
                    }
                    else {
                        foreach (var colname in fields) {
                            dt.Columns.Add(colname);
                        }
                    }
                    isHeaderSet = true;
                }
                else { 
                    // Data lines get the same entity unescaping as the header. Trailing tabs are
                    // removed first, so trailing empty fields add no values and their columns stay
                    // DBNull.
                    line = rdr.ReadLine().Replace("&lt;", "<").Replace("&gt;", ">").Replace("&apos;", "'").Replace("&amp;", "&").TrimEnd('\t');
                    if (!string.IsNullOrEmpty(line)) {
                        // Lines containing "no hits found" in any letter case are dropped.
                        if (!line.ToLower().Contains("no hits found")) {
                            List<string> items = line.Split(new char[] { '\t' }).ToList();

                            //copy values into the new row
                            int j = 0;
                            DataRow row = dt.NewRow();
                            foreach (var item in items) {
                                // A line with more fields than the table has columns makes this
                                // index go out of range and throws; shorter lines leave later
                                // columns DBNull.
                                row[j] = item;
                                j++;
                            }
                            dt.Rows.Add(row);
                        }
                    }
                }
            }
            rdr.Close();
            rdr.Dispose();

            DS.Tables.Add(dt);
            return DS;
        }
    
        /// <summary>
        /// Reads every non-empty line of the file as data, without a header line and without the
        /// "no hits found" filter, into columns named by fields.
        /// </summary>
        public static DataSet ParseTabFileToDataSet(DataSet DS, string TabFile, string tablename, List<string> fields) {

            System.Data.DataTable dt = new System.Data.DataTable(tablename);

            foreach (var colname in fields) {
                dt.Columns.Add(colname);
            }

            using var rdr = new StreamReader(TabFile);
            string line;
            while (!rdr.EndOfStream) {
                line = rdr.ReadLine().Replace("&lt;", "<").Replace("&gt;", ">").Replace("&apos;", "'").Replace("&amp;", "&").TrimEnd('\t');
                if (!string.IsNullOrEmpty(line)) {
                    List<string> items = line.Split(new char[] { '\t' }).ToList();
                    //copy values into the new row
                    int i = 0;
                    DataRow row = dt.NewRow();
                    foreach (var item in items) {
                        row[i] = item;
                        i++;
                    }
                    dt.Rows.Add(row);
                }
            }
            rdr.Close();
            rdr.Dispose();

            DS.Tables.Add(dt);
            return DS;
        }

        /// <summary>
        /// Builds a table from in-memory lists instead of a file: each values[i] becomes one row,
        /// with items placed by position under the fields columns.
        /// </summary>
        public static DataSet ParseTabFileToDataSet(DataSet DS, string tablename, List<string> fields, List<string>[] values) {

            System.Data.DataTable dt = new System.Data.DataTable(tablename);
            int i2;
            foreach (var colname in fields) {
                dt.Columns.Add(colname);
            }
            for (int i1 = 0; i1 < values.Length; i1++) {
                i2 = 0;
                System.Data.DataRow row = dt.NewRow();
                List<string> items = values[i1];
                foreach (var item in items) {
                    // Null or empty items leave the cell DBNull, but the position still advances
                    // so later items stay in their columns.
                    if (!string.IsNullOrEmpty(item)) { 
                        row[i2] = item;
                    }
                    i2++;
                }
                dt.Rows.Add(row);
            }
            // When DS already has a table with this name, the new table is not added and DS is
            // returned unchanged.
            if (!DS.Tables.Contains(dt.TableName)) { 
                DS.Tables.Add(dt);
                
            }
            return DS;
        }

        /// <summary>
        /// Reads a FASTA-style file in which a line starting with "&gt;" names a record and the
        /// lines after it hold its sequence. Each record becomes a row whose first two columns hold
        /// the header line (with its "&gt;") and the sequence lines joined without separators. For
        /// "&gt;r1", "AC", "GT", "&gt;r2", "TT" the rows are ("&gt;r1", "ACGT") and ("&gt;r2",
        /// "TT").
        /// </summary>
        public static DataSet ParseTabFileToDataSet(DataSet DS, string TabFile, string tablename, List<string> fields, bool SplitHeader, bool MultilineField) {
            System.Data.DataTable dt = new System.Data.DataTable(tablename);

            foreach (var colname in fields) {
                dt.Columns.Add(colname);
            }

            using var rdr = new StreamReader(TabFile);
            string val;
            string key = null;
            // Stays true until the first sequence line, so ">" lines before any sequence only
            // replace key; of ">a", ">b", "ACG" at the start, just ">b" is kept.
            bool isFirstLine = true;
            var sb = new StringBuilder();
            
            while (!rdr.EndOfStream) {
                if ((val = rdr.ReadLine()) != null) {
                    val = val.TrimEnd('\t', '\r', '\n');
                    if (val.StartsWith(">")) {
                        if (isFirstLine) {
                            key = val;
                        } else {
                            // Emits the previous record before starting the next one; a header
                            // followed directly by another header gives a row with an empty
                            // sequence.
                            DataRow row = dt.NewRow();
                            row.ItemArray = new object[] { key, sb.ToString() };
                            dt.Rows.Add(row);
                            sb.Clear();
                            key = val;
                        }
                    } else {
                        sb.Append(val);
                        isFirstLine = false;
                    }
                }
            }

            // Flushes the last record; an empty file adds none.
            if (key != null || sb.Length > 0) {
                DataRow rowlast = dt.NewRow();
                rowlast.ItemArray = new object[] { key, sb.ToString() };
                dt.Rows.Add(rowlast);
            }
            sb.Clear();

            rdr.Close();
            DS.Tables.Add(dt);
            return DS;
        }

       
        /// <summary>
        /// Same header/fields logic as the DataSet version, returning the table itself. The header
        /// is unescaped, and the substrings "16rRNA" and "classs" anywhere in it become "Taxonomy"
        /// and "class".
        /// </summary>
        public static DataTable ParseTabFileToDataTable(string TabFile, string tablename, List<string> fields, bool useHeader) {
            System.Data.DataTable dt = new System.Data.DataTable(tablename);
            bool isHeaderSet = false;
            string line = "";

            using var rdr = new StreamReader(TabFile);
            while (!rdr.EndOfStream) {
                if (!isHeaderSet) {
                    if (useHeader) {
                        line = rdr.ReadLine().Replace("&lt;", "<").Replace("&gt;", ">").Replace("&apos;", "'").Replace("&amp;", "&").Replace("16rRNA", "Taxonomy").Replace("classs", "class");
                        foreach (var colname in line.TrimEnd('\t').Split('\t')) {
                            dt.Columns.Add(colname);
                        }
                    }
                    else {
                        foreach (var colname in fields) {
                            dt.Columns.Add(colname);
                        }
                    }
                    isHeaderSet = true;
                }
                else {
                    // Data lines here are only trimmed of trailing tabs, with no entity
                    // unescaping.
                    line = rdr.ReadLine().TrimEnd('\t');
                    
                    if (!string.IsNullOrEmpty(line)) {
                        if (!line.ToLower().Contains("no hits found")) {
                            List<string> items = line.Split(new char[] { '\t' }).ToList();

                            //copy values into the new row
                            int j = 0;
                            DataRow row = dt.NewRow();
                            foreach (var item in items) {
                                row[j] = item;
                                j++;
                            }
                            dt.Rows.Add(row);
                        }
                    }
                }
            }
            rdr.Close();
            rdr.Dispose();
            return dt;
        }

        /// <summary>
        /// Reads FASTQ records of four lines each: a line starting with "@" starts a record and the
        /// next three lines are taken as sequence, separator comment and quality.
        /// </summary>
        public static DataTable ParseFastQToDataTable(string fastqFile) {
            var rdr = new StreamReader(fastqFile);
            DataTable dt = new DataTable("fastq");
            dt.Columns.Add("header", typeof(string));
            dt.Columns.Add("seq", typeof(string));
            dt.Columns.Add("comment", typeof(string));
            dt.Columns.Add("qual", typeof(string));

            // Lines that do not start with "@" outside a record are skipped. Because the three
            // following lines are read inside the record, a quality line that starts with "@" is
            // not taken as a new header.
            while (!rdr.EndOfStream) {
                var line = rdr.ReadLine();
                if (line.StartsWith("@")) {
                    DataRow dr = dt.NewRow();

                    //first line
                    var header = line.Replace("@", "");
                    //second line
                    var seq = rdr.ReadLine();
                    //third line
                    var comm = rdr.ReadLine();
                    //fourth line
                    var qual = rdr.ReadLine();

                    dr.ItemArray = new object[] { header, seq, comm, qual };
                    dt.Rows.Add(dr);
                }
            }

            rdr.Close();

            return dt;
        }

        /// <summary>
        /// Reads four-line FASTQ records as above and adds seqdef, the first three "/"-separated
        /// parts of the header, plus empty hasBarcode and barcode columns.
        /// </summary>
        public static DataTable ParsePacBioFastQToDataTable(string fastqFile) {

            using FileStream fsIn = new FileStream(fastqFile, FileMode.Open, FileAccess.Read);
            using BufferedStream bstmIn = new BufferedStream(fsIn);
            using var rdr = new StreamReader(bstmIn);

            DataTable dt = new DataTable("fastq");
            dt.Columns.Add("header", typeof(string));
            dt.Columns.Add("seq", typeof(string));
            dt.Columns.Add("comment", typeof(string));
            dt.Columns.Add("qual", typeof(string));
            dt.Columns.Add("seqdef", typeof(string));
            dt.Columns.Add("hasBarcode", typeof(bool));
            dt.Columns.Add("barcode", typeof(string));

            while (!rdr.EndOfStream) {
                var line = rdr.ReadLine();
                if (line.StartsWith("@")) {
                    DataRow dr = dt.NewRow();

                    //first line
                    var header = line.Replace("@", "");
                    //second line
                    var seq = rdr.ReadLine();
                    //third line
                    var comm = rdr.ReadLine();
                    //fourth line
                    var qual = rdr.ReadLine();

                    //create seqdef
                    string[] vals = header.Split('/');
                    // For "movie/4391/0_1200/x" this gives "movie/4391/0_1200"; a header with
                    // fewer than three parts throws IndexOutOfRangeException.
                    var seqDef = string.Format("{0}/{1}/{2}", vals[0], vals[1], vals[2]);
                    // hasBarcode and barcode start as null here and are given values by the join
                    // in SetHasBarcode.
                    dr.ItemArray = new object[] { header, seq, comm, qual, seqDef, null, null };
                    dt.Rows.Add(dr);
                }
            }
            rdr.Close();
            bstmIn.Close();
            fsIn.Close();
            return dt;
        }

        /// <summary>
        /// For every row whose hasBarcode is true, removes the first bclen + lplen characters from
        /// seq and qual alike, so both stay the same length. Rows are changed in place and the same
        /// table is returned.
        /// </summary>
        public static DataTable RemoveBarcodeAndLinkerPrimer(DataTable dt, int bclen, int lplen){
            // The string 'True' is converted to the bool column type by the filter expression;
            // rows whose hasBarcode is DBNull do not match.
            DataRow[] dr = dt.Select("hasBarcode = 'True'");
            foreach (var d in dr) { 
                // Substring throws if a sequence is shorter than the number of characters being
                // cut.
                d["seq"] = d.Field<string>("seq").Substring(bclen + lplen);
                d["qual"] = d.Field<string>("qual").Substring(bclen + lplen);
            }
            return dt;
        }
        /// <summary>
        /// Cuts only the first bclen characters of seq and qual in barcoded rows.
        /// </summary>
        public static DataTable RemoveBarcodeOnly(DataTable dt, int bclen) {
            DataRow[] dr = dt.Select("hasBarcode = 'True'");
            foreach (var d in dr) {
                d["seq"] = d.Field<string>("seq").Substring(bclen);
                d["qual"] = d.Field<string>("qual").Substring(bclen);
            }
            return dt;
        }
        /// <summary>
        /// Cuts only the first lplen characters of seq and qual in barcoded rows.
        /// </summary>
        public static DataTable RemoveLinkerPrimerOnly(DataTable dt, int lplen) {
            DataRow[] dr = dt.Select("hasBarcode = 'True'");
            foreach (var d in dr) {
                d["seq"] = d.Field<string>("seq").Substring(lplen);
                d["qual"] = d.Field<string>("qual").Substring(lplen);
            }
            return dt;
        }

        /// <summary>
        /// Keeps only FASTQ rows whose header also appears in dtBc, sets hasBarcode to true and
        /// copies the barcode. Returns a new table sorted by seqdef. A header listed twice in dtBc
        /// with different barcodes yields two rows.
        /// </summary>
        public static DataTable SetHasBarcode(DataTable dtFastq, DataTable dtBc) {

            // Clone copies the schema only, so the joined rows have the seven FASTQ columns in the
            // same order as the array below.
            DataTable dtNewFastq = dtFastq.Clone();
            // The query is lazy: LoadDataRow runs only when data is enumerated on the next lines,
            // so the Clear runs first.
            var data = from fq in dtFastq.AsEnumerable()
                       join bc in dtBc.AsEnumerable()
                       on fq.Field<string>("header") equals bc.Field<string>("header")
                       select dtNewFastq.LoadDataRow(new object[] { fq.Field<string>("header"), fq.Field<string>("seq"),
                            fq.Field<string>("comment"), fq.Field<string>("qual"), fq.Field<string>("seqdef"),
                            true, bc.Field<string>("barcode")}, false);

            dtNewFastq.Clear();
            data.Distinct().CopyToDataTable<DataRow>(dtNewFastq, LoadOption.OverwriteChanges);

            //Distinct table
            var cols = new List<string>();
            foreach (DataColumn col in dtNewFastq.Columns) {
                cols.Add(col.ColumnName);
            }

            DataView view = new DataView(dtNewFastq);
            view.Sort = "seqdef ASC";
            // ToTable with true over all columns keeps one copy of rows that are equal in every
            // column.
            return view.ToTable(true, cols.ToArray());
        }


        /// <summary>
        /// Copies an Excel range into a table of strings using 1-based Cells indices, with a null
        /// Value2 treated as an empty cell.
        /// </summary>
        public static DataTable ExcelRangeToDataTable(Microsoft.Office.Interop.Excel.Range range, bool TopRowAsFields) {
            System.Data.DataTable dt = new System.Data.DataTable();
            int colIndex = 1;
            int rowIndex = 1;

            if (TopRowAsFields) {
                // Header names are read across row 1 until the first empty cell.
                while (range.Cells[rowIndex, colIndex].Value2 != null) {
                    dt.Columns.Add(range.Cells[rowIndex, colIndex].Value2);
                    colIndex++;
                }
                rowIndex = 2;
                colIndex = 1;
            }

            // Rows are read down from the data start until the first row whose column 1 is empty,
            // so a blank first cell ends the table even if rows below it hold data.
            while (range.Cells[rowIndex, 1].Value2 != null) {
                DataRow row = dt.NewRow();

                // Only as many cells per row are read as there are columns, and columns are
                // created only from the header row.
                for (colIndex = 1; colIndex <= dt.Columns.Count; colIndex++) {
                    row[colIndex - 1] = Convert.ToString(range.Cells[rowIndex, colIndex].Value2);
                }
                rowIndex++;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Deletes every sheet row whose first cell in the range is empty, then rewrites each
        /// remaining cell as a string with leading and trailing spaces removed and every "-" turned
        /// into "."; "  a-b " becomes "a.b".
        /// </summary>
        public static Microsoft.Office.Interop.Excel.Range CleanRange(Microsoft.Office.Interop.Excel.Range range) {
            int rows = range.Rows.Count;
            // The index is stepped back after a delete because the rows below shift up.
            for (int i = 1; i <= rows; i++) {
                Microsoft.Office.Interop.Excel.Range cell = range.Cells[i, 1];
                if (Convert.ToString(cell.Value2) == null) {
                    range[i, range.Columns.Count].EntireRow.Delete(null);
                    i--;
                    rows--;
                }
            }
            // Rows.Count is read again here so the loop covers the range as it is after the
            // deletions.
            for (int i = 1; i <= range.Rows.Count; i++) {
                for (int j = 1; j <= range.Columns.Count; j++) {
                    object cell = range.Cells[i, j].Value2;
                    range.Cells[i, j] = Convert.ToString(cell).TrimStart(' ').TrimEnd(' ').Replace('-', '.') ;

                }
            }
            return range;
        }

        /// <summary>
        /// Same conversion as ExcelRangeToDataTable, applied to the sheet's UsedRange and naming
        /// the table. Cells indices are relative to that range, so row 1 is its first row, which
        /// need not be the sheet's row 1.
        /// </summary>
        public static DataTable ExcelSheetToDataTable(Worksheet sheet, bool TopRowAsFields, string tablename) {
            System.Data.DataTable dt = new DataTable();
            Microsoft.Office.Interop.Excel.Range range = sheet.UsedRange;
            dt.TableName = tablename;
            int colIndex = 1;
            int rowIndex = 1;

            if (TopRowAsFields) {
                while (range.Cells[rowIndex, colIndex].Value2 != null){ 
                    dt.Columns.Add(range.Cells[rowIndex, colIndex].Value2);
                    colIndex++;
                }
                rowIndex = 2;
                colIndex = 1;
            }

            while (range.Cells[rowIndex, 1].Value2 != null){ 
                DataRow row = dt.NewRow();

                for (colIndex = 1; colIndex <= dt.Columns.Count; colIndex++) {
                    row[colIndex - 1] = Convert.ToString(range.Cells[rowIndex, colIndex].Value2);
                }
                rowIndex++;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Opens the workbook read-only in a new Excel instance and converts sheets whose name
        /// contains "reg" (case-sensitive), using their first row as column names.
        /// </summary>
        public static DataTable ProcessExcelMetadata(string excelfile) {
            System.Data.DataTable dt = null;

            Application excelapp = new Application();
            Workbook activeWorkbook = excelapp.Workbooks.Open(excelfile, 0, true, 5, "", "", true, XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);

            foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in activeWorkbook.Worksheets) {
                // Each matching sheet replaces dt, so the last matching sheet is returned, and
                // null is returned when none matches.
                if (sheet.Name.Contains("reg")){
                    Microsoft.Office.Interop.Excel.Range usedrange = sheet.UsedRange;
                    dt = ExcelRangeToDataTable(usedrange, true);
                }
            }
            return dt;

        }
    }
}
