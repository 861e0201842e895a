using BrivoRa;
using System;
using System.Collections.Generic;
using System.IO;

namespace Example
{
    /// <summary>
    /// Does the host's part: runs one import of the settings file given, in batches of the request
    /// size given, and prints the log, the fields and the rows.
    /// </summary>
    public class TProgram
    {
        public static void Main(string[] aArgs)
        {
            TDatasourceWorkbooks datasource = new TDatasourceWorkbooks();
            datasource.LogEvent += (aLevel, aMessage) => Console.WriteLine(aLevel + ": " + aMessage);
            List<string[]> rows = datasource.Import(File.ReadAllText(aArgs[0]), true, int.Parse(aArgs[1]));
            foreach (var field in datasource.Fields)
            {
                Console.WriteLine("Field: " + field.Identifier + " (" + field.FieldType + ")");
            }
            foreach (string[] row in rows)
            {
                Console.WriteLine(string.Join(";", row));
            }
            if (datasource.Failed)
            {
                Console.WriteLine("The import failed.");
            }
        }
    }
}
