// Replacement for the host library's utilities (AuroraDeviceCommon.Utils): hex and string helpers,
// and delimited text files read into and written from a DataTable.
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace AuroraDeviceCommon.Utils
{
    public static class Utils
    {
        public static short Hex2short(string hex) => unchecked((short)Convert.ToUInt16(hex.Trim(), 16));

        public static string StrLeft(string text, int length) => text.Length <= length ? text : text.Substring(0, length);
    }

    public static class ExcelManagementUnit
    {
        /// <summary>Reads each line into a row of string cells; with hasHeader the first line names the columns.</summary>
        public static DataTable ImportDataFromCsv(string path, bool hasHeader, char separator)
        {
            var table = new DataTable();
            var lines = File.ReadAllLines(path).Where(l => l.Length > 0).ToList();
            if (lines.Count == 0) return table;
            var first = lines[0].Split(separator);
            for (int i = 0; i < first.Length; i++)
                table.Columns.Add(hasHeader ? first[i] : "Column" + i, typeof(string));
            foreach (var line in lines.Skip(hasHeader ? 1 : 0))
                table.Rows.Add(line.Split(separator).Cast<object>().ToArray());
            return table;
        }

        public static bool ExportToCSV(string path, DataTable table, string separator, bool header)
        {
            using (var writer = new StreamWriter(path, false))
            {
                if (header)
                    writer.WriteLine(string.Join(separator, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                    writer.WriteLine(string.Join(separator, row.ItemArray.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
            }
            return true;
        }
    }
}
