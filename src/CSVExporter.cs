/*
 * Writes rows to a new or overwritten text file, one line per row, with a comma after every cell,
 * so ["a","b"] becomes "a,b,". Cells are not quoted or escaped.
 */
using System.Collections.Generic;
using System.IO;

public class CSVExporter
{
    static string separator = ",";

    public static void Export(string filename, List<List<string>> data)
    {
        var f = File.CreateText(filename);
        for (var i = 0; i < data.Count; i++)
        {
            string line = string.Empty;
            for (var j = 0; j < data[i].Count; j++)
            {
                line = line + data[i][j] + separator;
            }
            f.WriteLine(line);
        }
        f.Close();
    }
}
