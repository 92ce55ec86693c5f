// Example of part 008: Examples.exe utilities <file.csv> <file.xml> <file.xsd>
// Runs the CSV and XML jobs on the user's files and prints what came back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Agilent.JALTERIX.Utilities.Csv;
using Agilent.JALTERIX.Utilities.Xml;

namespace Examples
{
    /// <summary>The class that the example reads an XML file into.</summary>
    public class Device
    {
        public string Name;
        public string Serial;
        public double Pressure;
    }

    static class Utilities
    {
        public static int Run(string[] args)
        {
            // Default files come from a data folder beside the executable; each argument replaces
            // one default by position.
            string dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            string csv = args.Length > 0 ? args[0] : Path.Combine(dataDir, "device.csv");
            string xml = args.Length > 1 ? args[1] : Path.Combine(dataDir, "device.xml");
            string xsd = args.Length > 2 ? args[2] : Path.Combine(dataDir, "device.xsd");
            string error;

            Console.WriteLine("== CSV reading: " + csv);
            List<string[]> lines;
            // A failure prints the error, and the run goes on to the listing below.
            if (!CSVHandling.ImportValuesFromCSVLines(csv, out lines, out error))
                Console.WriteLine("error: " + error);
            foreach (string[] line in lines)
                Console.WriteLine("  [" + string.Join("|", line) + "]");
            string text;
            // These overloads pick a single line by the number 2 and return it as text or as
            // numbers through an out parameter.
            Console.WriteLine("line 2: " + (CSVHandling.ImportValuesFromCSVLines(csv, 2, out text, out error) ? text : "error: " + error));
            double[] numbers;
            Console.WriteLine("line 2 as numbers: " + (CSVHandling.ImportValuesFromCSVLines(csv, 2, out numbers, out error) ? string.Join(" ", numbers) : "error: " + error));
            List<List<string>> columns;
            if (CSVHandling.ImportValuesFromCSVColumns(csv, out columns, out error))
                foreach (List<string> column in columns)
                    Console.WriteLine("  column: " + string.Join(" ", column));
            else
                Console.WriteLine("columns: error: " + error);
            int count;
            Console.WriteLine("line count: " + (CSVHandling.GetNumberOfLinesInCVSFile(csv, out count, out error) ? count.ToString() : "error: " + error));

            string outDir = Path.Combine(Path.GetTempPath(), "utilities-example");
            Directory.CreateDirectory(outDir);
            Console.WriteLine("== CSV writing into " + outDir);
            string columnsFile = Path.Combine(outDir, "columns.csv");
            // The second call passes true and a new y column; the file is printed only after both
            // calls, so the output shows what that flag does to the existing file.
            CSVHandling.ExportValuesToCSVColumns(columnsFile, new[] { "x" }, new[] { 1.0, 2.0, 3.0 }, false, out error);
            CSVHandling.ExportValuesToCSVColumns(columnsFile, new[] { "y" }, new[] { 0.5, 1E-05 }, true, out error);
            Console.WriteLine(File.ReadAllText(columnsFile));
            string linesFile = Path.Combine(outDir, "lines.csv");
            // "a,b" is passed as one header string, which already contains its own comma.
            CSVHandling.ExportValuesToCSVLines(linesFile, new[] { "a,b" }, new List<double[]> { new[] { 1.0, 2.0 }, new[] { 3.0, 4.0 } }, false, out error);
            Console.WriteLine(File.ReadAllText(linesFile));
            string listFile = Path.Combine(outDir, "list.csv");
            // Unlike the Export methods, this one takes the list before the path and reports no
            // error.
            CSVHandling.WriteListToCSVFile(new List<string> { "first", "second" }, listFile, false);
            Console.WriteLine(File.ReadAllText(listFile));

            Console.WriteLine("== XML: " + xml + " against " + xsd);
            XMLReadWriteAndValidation xmlHandler = new XMLReadWriteAndValidation();
            // Each call gets its own new stream of the XML and a freshly merged schema, so no call
            // receives a stream that an earlier read has left at its end.
            MemoryStream schema = MergedSchema(xsd);
            Console.WriteLine("valid: " + xmlHandler.ValidateXML(new MemoryStream(File.ReadAllBytes(xml)), schema, true));
            Device device = xmlHandler.ReadAndValidateXML(new MemoryStream(File.ReadAllBytes(xml)), MergedSchema(xsd), typeof(Device), true) as Device;
            Console.WriteLine(device == null ? "read: nothing" : "read: " + device.Name + ", " + device.Serial + ", " + device.Pressure);
            if (device != null)
            {
                string written = Path.Combine(outDir, "device.xml");
                // Only the schema's file name is passed, not its path.
                xmlHandler.WriteXML(written, typeof(Device), device, Path.GetFileName(xsd));
                Console.WriteLine(File.ReadAllText(written));
            }
            return 0;
        }

        /// <summary>The schema with the schema it includes (if any, beside it) merged into it.</summary>
        static MemoryStream MergedSchema(string xsd)
        {
            // The raw bytes are read before the parse; when there is no include, this stream is
            // returned unchanged.
            MemoryStream main = new MemoryStream(File.ReadAllBytes(xsd));
            XmlDocument doc = new XmlDocument();
            doc.Load(xsd);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            // Only the first xs:include directly under the root is found; the xs prefix is mapped
            // to the XML Schema namespace so the XPath query matches.
            XmlElement include = doc.SelectSingleNode("/xs:schema/xs:include", ns) as XmlElement;
            if (include == null)
                return main;
            // schemaLocation is resolved against the main schema's folder, not the working
            // directory: for data/device.xsd including "types.xsd", this reads data/types.xsd.
            string included = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(xsd)), include.GetAttribute("schemaLocation"));
            Console.WriteLine("merging included schema " + included);
            return XMLReadWriteAndValidation.AddIncludeSchema(main, new MemoryStream(File.ReadAllBytes(included)));
        }
    }
}
