/*
 * Tests FastqParser.DataUtility by building small DataTables or temporary text files, calling one
 * utility method, and checking the rows, columns or totals that come back. The Excel tests open
 * workbook files from a data folder under the test output directory through the interop
 * Application and Workbooks.Open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Office.Interop.Excel;
using Xunit;
using DataTable = System.Data.DataTable;

namespace FastqParser.Tests
{
    public class DataUtilityTests
    {
        /// <summary>
        /// Writes each string as one line of a new temporary file and returns that file's path, so
        /// the parsers can read real files.
        /// </summary>
        static string WriteFile(params string[] lines) {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }

        // Seven descriptive columns d0 to d6, then the count columns n7 to n9.
        static DataTable CountTable(Type countType) {
            DataTable dt = new DataTable();
            for (int c = 0; c < 7; c++) {
                dt.Columns.Add("d" + c);
            }
            for (int c = 7; c < 10; c++) {
                dt.Columns.Add("n" + c, countType);
            }
            return dt;
        }

        static Workbook OpenWorkbook(string name) {
            // The arguments after the file name are Excel's open options. Among them, true opens
            // the file read-only and "\t" is the delimiter.
            string file = Path.Combine(AppContext.BaseDirectory, "data", name);
            return new Application().Workbooks.Open(file, 0, true, 5, "", "", true, XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);
        }

        [Fact]
        public void CountsMatchingRowsAndTheirGroups() {
            DataTable dt = new DataTable();
            dt.Columns.Add("sample");
            dt.Columns.Add("site");
            dt.Rows.Add("S1", "lake");
            dt.Rows.Add("S2", "lake");
            dt.Rows.Add("S3", "sea");
            dt.Rows.Add("S4", "pond");

            // Three rows have a site other than pond. Among those rows there are two distinct
            // sites, lake and sea, so the grouped count is 2.
            Assert.Equal(3, DataUtility.GetDataTableCount(dt, "site <> 'pond'"));
            Assert.Equal(2, DataUtility.GetDataTableCount(dt, "site", "site <> 'pond'"));
        }

        [Fact]
        public void SumsCountColumnsFromTheEighth() {
            DataTable dt = CountTable(typeof(string));
            // The "5" in d6 is excluded from every expected sum. Only n7 to n9 are added, giving
            // 1+2+3 plus 10+20+30, which is 66.
            dt.Rows.Add("S1", null, null, null, null, null, "5", "1", "2", "3");
            dt.Rows.Add("S2", null, null, null, null, null, "5", "10", "20", "30");

            Assert.Equal(66, DataUtility.GetDataTableSum(dt));
            Assert.Equal(66, DataUtility.GetDataTableSum(dt, "d0"));
            // Column index 8 holds 2 and 20, so its sum is 22. Filtering on d0 = S2 leaves only
            // 10+20+30, which is 60.
            Assert.Equal(22, DataUtility.GetDataTableSum(dt, 8));
            Assert.Equal(60, DataUtility.GetDataTableSum(dt, "d0", "S2"));
        }

        [Fact]
        public void SumsSkipCellsThatAreNotWholeNumbers() {
            DataTable dt = CountTable(typeof(string));
            // "2.5", "x", null and "" are all skipped. That leaves only the 4 and the 1, so the
            // total is 5, and column index 8 sums to 0.
            dt.Rows.Add("S1", null, null, null, null, null, null, "2.5", "x", "4");
            dt.Rows.Add("S2", null, null, null, null, null, null, "1", null, "");

            Assert.Equal(5, DataUtility.GetDataTableSum(dt));
            Assert.Equal(0, DataUtility.GetDataTableSum(dt, 8));
        }

        [Fact]
        public void ColumnSumsAddTheFirstMatchingRowAndThrowWhenNoneMatches() {
            DataTable dt = CountTable(typeof(int));
            dt.Rows.Add("S1", null, null, null, null, null, null, 1, 2, 3);
            dt.Rows.Add("S2", null, null, null, null, null, null, 10, 20, 30);

            // S2's row holds 10, 20 and 30, and the expected 50 is 20+30. So only the n8 and n9
            // cells make up this result. A filter that matches no row raises ArgumentNullException
            // instead of returning 0.
            Assert.Equal(50, DataUtility.GetColumnSums(dt, "d0 = 'S2'"));
            Assert.Throws<ArgumentNullException>(() => DataUtility.GetColumnSums(dt, "d0 = 'S9'"));
        }

        [Fact]
        public void TransposesFirstColumnIntoColumnNames() {
            DataTable dt = new DataTable();
            dt.Columns.Add("sample");
            dt.Columns.Add("reads");
            dt.Columns.Add("otus");
            dt.Rows.Add("S1", "10", "3");
            dt.Rows.Add("S2", "20", "4");

            // The new first column takes the given name "field". Each value from the old first
            // column becomes a column name. Each other old column becomes a row, led by its old
            // name.
            DataTable t = DataUtility.TransposeDataTable(dt, "field");

            Assert.Equal(new[] { "field", "S1", "S2" }, new[] { t.Columns[0].ColumnName, t.Columns[1].ColumnName, t.Columns[2].ColumnName });
            Assert.Equal(new object[] { "reads", "10", "20" }, t.Rows[0].ItemArray);
            Assert.Equal(new object[] { "otus", "3", "4" }, t.Rows[1].ItemArray);
        }

        [Fact]
        public void ReadsTabFilesIntoDataSetTables() {
            // The header line and the last line end in a tab, and a blank line sits between the
            // records.
            string file = WriteFile("sample\tcount\t", "S1\t5", "", "S2\t7\t");
            // With the header flag on, the first line names the columns and the trailing tab adds
            // no empty column. The blank line is dropped, leaving two rows.
            DataSet ds = DataUtility.ParseTabFileToDataSet(new DataSet(), file, "hits", null, true);
            // Here the supplied names are used and the flag is left at its default. The header
            // line is kept as data, so the table has three rows.
            DataUtility.ParseTabFileToDataSet(ds, file, "plain", new List<string> { "a", "b" });

            DataTable hits = ds.Tables["hits"];
            Assert.Equal("count", hits.Columns[1].ColumnName);
            Assert.Equal(2, hits.Rows.Count);
            Assert.Equal(new object[] { "S2", "7" }, hits.Rows[1].ItemArray);
            DataTable plain = ds.Tables["plain"];
            Assert.Equal(3, plain.Rows.Count);
            Assert.Equal(new object[] { "sample", "count" }, plain.Rows[0].ItemArray);
        }

        [Fact]
        public void TabResultsDropNoHitsLinesAndUnescapeEntitiesOnce() {
            // q1 has entities escaped twice, q2 is a no-hits line, and q3 has entities escaped
            // once.
            string file = WriteFile("q1\t&amp;lt;a&amp;gt; &apos;b&apos;", "q2\t***** No hits found *****", "q3\tx &lt; y &amp; z");
            DataSet ds = DataUtility.ParseTabFileToDataSet(new DataSet(), file, "hits", new List<string> { "query", "hit" }, false);

            DataTable dt = ds.Tables["hits"];
            Assert.Equal(2, dt.Rows.Count);
            // Unescaping happens a single time, so "&amp;lt;" ends as "&lt;", not "<".
            Assert.Equal(new object[] { "q1", "&lt;a&gt; 'b'" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "q3", "x < y & z" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void ReadsTaxonomyFileRenamingItsHeader() {
            string file = WriteFile("otu\t16rRNA\tclasss", "otu1\tBacteria;Firmicutes\tBacilli", "otu2\tno hits found\t", "otu3\tA &amp; B\tC");
            // In the "tax" form, the header cells 16rRNA and classs come back as Taxonomy and
            // class. The no-hits row is dropped, and "&amp;" stays as written.
            DataTable dt = DataUtility.ParseTabFileToDataTable(file, "tax", null, true);

            Assert.Equal(new[] { "otu", "Taxonomy", "class" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName, dt.Columns[2].ColumnName });
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "otu1", "Bacteria;Firmicutes", "Bacilli" }, dt.Rows[0].ItemArray);
            Assert.Equal("A &amp; B", dt.Rows[1]["Taxonomy"]);
        }

        [Fact]
        public void BuildsTableFromValueListsKeepingColumnsAfterAnEmptyValue() {
            List<string>[] values = { new List<string> { "1", "2" }, new List<string> { "", "3" } };
            // A value list supplies one row's values, in the order of the given column names.
            DataSet ds = DataUtility.ParseTabFileToDataSet(new DataSet(), "t", new List<string> { "a", "b" }, values);

            DataTable dt = ds.Tables["t"];
            Assert.Equal(new object[] { "1", "2" }, dt.Rows[0].ItemArray);
            // The empty string is stored as DBNull. The next column still receives its "3".
            Assert.Equal(new object[] { DBNull.Value, "3" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void ReadsFastaJoiningSequenceLines() {
            string file = WriteFile(">r1 sample=S1", "ACG", "TTA", ">r2", "GG", "CC");
            // The second true selects FASTA reading. A line starting with ">" opens a record and
            // keeps its ">". The following lines are joined into seq, so ACG and TTA give ACGTTA.
            DataSet ds = DataUtility.ParseTabFileToDataSet(new DataSet(), file, "fasta", new List<string> { "header", "seq" }, true, true);

            DataTable dt = ds.Tables["fasta"];
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { ">r1 sample=S1", "ACGTTA" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { ">r2", "GGCC" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void ReadsFastqRecords() {
            // The records are read four lines at a time. The "@" is removed from the header, but
            // the "+" line keeps its text. The quality line "@@II" is not taken as a header,
            // because it falls in the fourth position.
            string file = WriteFile("@r1 a", "ACGT", "+", "IIII", "@r2", "GGCC", "+r2", "@@II");
            DataTable dt = DataUtility.ParseFastQToDataTable(file);

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "r1 a", "ACGT", "+", "IIII" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "r2", "GGCC", "+r2", "@@II" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void ReadsPacBioFastqWithSeqdefFromFirstThreeHeaderParts() {
            string file = WriteFile("@m54/17/0_480", "ACGT", "+", "IIII", "@m54/18/ccs/fwd", "GGCC", "+", "IIII");
            DataTable dt = DataUtility.ParsePacBioFastQToDataTable(file);

            Assert.Equal(2, dt.Rows.Count);
            // PacBio rows have seven columns. seqdef is the header cut to its first three
            // slash-separated parts, so m54/18/ccs/fwd gives m54/18/ccs. hasBarcode and barcode
            // stay DBNull until they are set.
            Assert.Equal(new object[] { "m54/17/0_480", "ACGT", "+", "IIII", "m54/17/0_480", DBNull.Value, DBNull.Value }, dt.Rows[0].ItemArray);
            Assert.Equal("m54/18/ccs", dt.Rows[1]["seqdef"]);
        }

        [Fact]
        public void KeepsBarcodedReadsOnceOrderedBySeqdef() {
            string file = WriteFile("@m/3/a", "AAAA", "+", "IIII", "@m/1/b", "CCCC", "+", "IIII", "@m/2/c", "GGGG", "+", "IIII");
            DataTable dtBc = new DataTable();
            dtBc.Columns.Add("header");
            dtBc.Columns.Add("barcode");
            dtBc.Rows.Add("m/3/a", "AC");
            dtBc.Rows.Add("m/1/b", "GT");
            // m/3/a is listed twice and m/2/c not at all.
            dtBc.Rows.Add("m/3/a", "AC");

            DataTable dt = DataUtility.SetHasBarcode(DataUtility.ParsePacBioFastQToDataTable(file), dtBc);

            // m/2/c is dropped because it has no barcode, and the repeated m/3/a appears once. The
            // rows are sorted by seqdef, so m/1/b comes first.
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "m/1/b", "CCCC", "+", "IIII", "m/1/b", true, "GT" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "m/3/a", "AAAA", "+", "IIII", "m/3/a", true, "AC" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void TrimsOnlyBarcodedReads() {
            string file = WriteFile("@m/1/a", "AACCGGTTAC", "+", "ABCDEFGHIJ", "@m/2/b", "AACCGGTTAC", "+", "ABCDEFGHIJ");
            DataTable dt = DataUtility.ParsePacBioFastQToDataTable(file);
            // Only row 0 is marked as barcoded. Row 1 keeps DBNull and must come through
            // unchanged.
            dt.Rows[0]["hasBarcode"] = true;

            // Each call cuts the same number of leading characters from seq and qual. Here 2, then
            // 1, then 1+2 are cut, so AACCGGTTAC becomes CCGGTTAC, then CGGTTAC, then TTAC.
            DataUtility.RemoveBarcodeOnly(dt, 2);
            Assert.Equal(new object[] { "CCGGTTAC", "CDEFGHIJ" }, new[] { dt.Rows[0]["seq"], dt.Rows[0]["qual"] });
            DataUtility.RemoveLinkerPrimerOnly(dt, 1);
            Assert.Equal(new object[] { "CGGTTAC", "DEFGHIJ" }, new[] { dt.Rows[0]["seq"], dt.Rows[0]["qual"] });
            DataUtility.RemoveBarcodeAndLinkerPrimer(dt, 1, 2);
            Assert.Equal(new object[] { "TTAC", "GHIJ" }, new[] { dt.Rows[0]["seq"], dt.Rows[0]["qual"] });
            Assert.Equal(new object[] { "AACCGGTTAC", "ABCDEFGHIJ" }, new[] { dt.Rows[1]["seq"], dt.Rows[1]["qual"] });
        }

        [Fact]
        public void ReadsExcelSheetAndRangeUpToFirstEmptyRow() {
            // Worksheets is a zero-based list here, so index 1 is the workbook's second sheet.
            Worksheet sheet = OpenWorkbook("metadata.xlsx").Worksheets[1];

            DataTable fromSheet = DataUtility.ExcelSheetToDataTable(sheet, true, "reg");
            DataTable fromRange = DataUtility.ExcelRangeToDataTable(sheet.UsedRange, true);

            foreach (DataTable dt in new[] { fromSheet, fromRange }) {
                Assert.Equal(new[] { "sample", "barcode", "site" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName, dt.Columns[2].ColumnName });
                Assert.Equal(2, dt.Rows.Count);
                // The site cell comes back as the string "3".
                Assert.Equal(new object[] { "S2", "TTGA", "3" }, dt.Rows[1].ItemArray);
            }
            Assert.Equal("reg", fromSheet.TableName);
        }

        [Fact]
        public void CleansRangeToItsLastRowAndColumn() {
            Worksheet sheet = OpenWorkbook("clean.xlsx").Worksheets[0];

            // The type is named in full because Range alone would also match System.Range.
            Microsoft.Office.Interop.Excel.Range range = DataUtility.CleanRange(sheet.UsedRange);

            Assert.Equal(2, range.Rows.Count);
            var cells = new List<object>();
            for (int i = 1; i <= 2; i++) {
                for (int j = 1; j <= 3; j++) {
                    // Cells[i, j] counts from 1 at the range's top-left cell, and Value2 reads
                    // that one cell.
                    cells.Add(range.Cells[i, j].Value2);
                }
            }
            Assert.Equal(new object[] { "a.b", "1.2", "y.z", "c", "d", "e.f" }, cells);
        }

        [Fact]
        public void ProcessesTheRegistrationSheetOfAWorkbook() {
            DataTable dt = DataUtility.ProcessExcelMetadata(Path.Combine(AppContext.BaseDirectory, "data", "metadata.xlsx"));

            Assert.Equal("sample", dt.Columns[0].ColumnName);
            Assert.Equal(new object[] { "S1", "ACGT", "lake" }, dt.Rows[0].ItemArray);
            // A workbook without the expected registration sheet yields null rather than an empty
            // table.
            Assert.Null(DataUtility.ProcessExcelMetadata(Path.Combine(AppContext.BaseDirectory, "data", "clean.xlsx")));
        }
    }
}
