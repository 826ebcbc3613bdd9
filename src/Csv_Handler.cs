/*
 * Reads a CSV file with CsvHelper under the invariant culture, either only its header row or every
 * data row as a dictionary keyed by column name. The row reader first calls the header reader,
 * which returns null for a missing or unreadable file, so a bad path yields an empty list rather
 * than an exception.
 */
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace FenneTro
{
    public class Csv_Handler
    {
        public static string[] get_headers(string path)
        {
            if (!File.Exists(path)) return null;

            try
            {
                using (var fr=new StreamReader(path))
                using (var csv = new CsvReader(fr, CultureInfo.InvariantCulture, false))
                {
                    // ReadHeader takes its fields from the row already read, so Read must come
                    // first to load the first row.
                    csv.Read();
                    csv.ReadHeader();
                    return csv.HeaderRecord;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static List<Dictionary<string,string>> build_dictionary_on_header(string path)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            string[] header_array = Csv_Handler.get_headers(path);
            // A missing file or unreadable header gives an empty list, never null.
            if (header_array == null) return result;
                using (var fr = new StreamReader(path))
                using (var csv = new CsvReader(fr, CultureInfo.InvariantCulture, false))
            {
                IEnumerable<dynamic> records = csv.GetRecords<dynamic>();
                foreach (dynamic item in records)
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    var kvp = item as IDictionary<string, object>;
                    foreach (var key in kvp.Keys)
                    {
                        // Both key and value are trimmed, so headers " Name" and "Name " become
                        // the same key and Add throws on the second.
                        dict.Add( key.Trim(), ((string)kvp[key]).Trim());
                    }
                    result.Add(dict);
                }
            }

            return result;
        }
        
    }
}
