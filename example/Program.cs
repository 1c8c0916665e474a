using System;
using System.Data;

namespace FastqParser.Example
{
    public static class Program
    {
        // Prints the header and sequence of each record of the FASTQ file given as the argument.
        public static void Main(string[] args) {
            DataTable dt = DataUtility.ParseFastQToDataTable(args[0]);
            foreach (DataRow dr in dt.Rows) {
                Console.WriteLine(dr["header"] + "\t" + dr["seq"]);
            }
        }
    }
}
