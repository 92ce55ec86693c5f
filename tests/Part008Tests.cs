/*
 * Checks the CSV and XML helpers against files in a temp folder that the constructor creates and
 * Dispose deletes. The CSV tests write files and read them back through import methods that return
 * a bool and give an error text as an out parameter. The XML tests first merge a schema with the
 * schema it includes, then validate, deserialize and write Part008Device documents against the
 * merged text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Agilent.JALTERIX.Utilities.Csv;
using Agilent.JALTERIX.Utilities.Xml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The public fields have the same names as the elements that Schema declares and the test XML
    /// uses.
    /// </summary>
    public class Part008Device
    {
        public string Name;
        public double Pressure;
    }

    public class Part008Tests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "part008-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The include names t.xsd, which is never written to disk. AddIncludeSchema is handed
        /// Included in its place, and the merged text must contain no "include".
        /// </summary>
        private const string Schema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:include schemaLocation='t.xsd'/>" +
            "<xs:element name='Part008Device'><xs:complexType><xs:sequence>" +
            "<xs:element name='Name' type='xs:string'/><xs:element name='Pressure' type='PressureType'/>" +
            "</xs:sequence></xs:complexType></xs:element></xs:schema>";
        /// <summary>
        /// PressureType caps pressure at 600 inclusive, so 400.5 validates and 900 does not.
        /// </summary>
        private const string Included =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:simpleType name='PressureType'>" +
            "<xs:restriction base='xs:double'><xs:maxInclusive value='600'/></xs:restriction></xs:simpleType></xs:schema>";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID folder.
        /// </summary>
        public Part008Tests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private static MemoryStream Stream(string text) { return new MemoryStream(Encoding.UTF8.GetBytes(text)); }

        [Fact]
        public void CsvReadingGivesLinesLineNColumnsAndCount()
        {
            // Three lines: one header line and two data lines.
            string csv = Write("in.csv", "t,p", "0,1.5", "1,2.5");
            // The header is line index 0, so lines[1] is the first data line.
            Assert.True(CSVHandling.ImportValuesFromCSVLines(csv, out List<string[]> lines, out string error), error);
            Assert.Equal(new[] { "0", "1.5" }, lines[1]);
            Assert.True(CSVHandling.ImportValuesFromCSVLines(csv, 3, out string line, out error));
            Assert.Equal("1,2.5", line);
            Assert.True(CSVHandling.ImportValuesFromCSVLines(csv, 2, out double[] numbers, out error));
            Assert.Equal(new[] { 0, 1.5 }, numbers);
            // Columns keep their header cell, so column 1 reads "p", "1.5", "2.5".
            Assert.True(CSVHandling.ImportValuesFromCSVColumns(csv, out List<List<string>> columns, out error));
            Assert.Equal(new[] { "p", "1.5", "2.5" }, columns[1]);
            // The count includes the header line.
            Assert.True(CSVHandling.GetNumberOfLinesInCVSFile(csv, out int count, out error));
            Assert.Equal(3, count);
        }

        [Fact]
        public void CsvWritingColumnsAppendedColumnsLinesAndList()
        {
            string columns = Path.Combine(dir, "columns.csv");
            Assert.True(CSVHandling.ExportValuesToCSVColumns(columns, new[] { "x" }, new[] { 1.0, 2.0 }, false, out string error), error);
            // Appending adds y as a new column next to x. The shorter column leaves an empty cell,
            // which gives "2,".
            Assert.True(CSVHandling.ExportValuesToCSVColumns(columns, new[] { "y" }, new[] { 0.5 }, true, out error), error);
            Assert.Equal(new[] { "x,y", "1,0.5", "2," }, File.ReadAllLines(columns));
            // A successful append leaves no _Back backup file behind.
            Assert.False(File.Exists(Path.Combine(dir, "columns_Back.csv")));

            string lines = Path.Combine(dir, "lines");
            // The name has no extension, so ".csv" is added; the header "a,b" is written as it
            // stands.
            Assert.True(CSVHandling.ExportValuesToCSVLines(lines, new[] { "a,b" }, new List<int[]> { new[] { 1, 2 } }, false, out error), error);
            Assert.Equal(new[] { "a,b", "1,2" }, File.ReadAllLines(lines + ".csv"));

            string list = Path.Combine(dir, "list.csv");
            CSVHandling.WriteListToCSVFile(new List<string> { "one", "two" }, list, false);
            CSVHandling.WriteListToCSVFile(new List<string> { "three" }, list, true);
            Assert.Equal(new[] { "one", "two", "three" }, File.ReadAllLines(list));
        }

        [Fact]
        public void NumbersWrittenInExponentFormReadBack()
        {
            string path = Path.Combine(dir, "small.csv");
            CSVHandling.ExportValuesToCSVLines(path, null, new List<double[]> { new[] { 0.00001, 2.5 } }, false, out string error);
            Assert.True(CSVHandling.ImportValuesFromCSVLines(path, 1, out double[] numbers, out error), error);
            Assert.Equal(new[] { 0.00001, 2.5 }, numbers);
        }

        [Fact]
        public void CsvErrorsMissingFileAndBadNumber()
        {
            string missing = Path.Combine(dir, "missing.csv");
            Assert.False(CSVHandling.ImportValuesFromCSVLines(missing, out List<string[]> lines, out string error));
            Assert.NotEmpty(error);
            Assert.False(CSVHandling.ImportValuesFromCSVColumns(missing, out List<List<string>> columns, out error));
            Assert.False(CSVHandling.GetNumberOfLinesInCVSFile(missing, out int count, out error));

            string bad = Write("bad.csv", "1,x,3");
            // The error names the second value, "2.Value", as the one that does not parse.
            Assert.False(CSVHandling.ImportValuesFromCSVLines(bad, 1, out double[] numbers, out error));
            Assert.Contains("2.Value", error);
            Assert.False(CSVHandling.ImportValuesFromCSVLines(bad, 2, out string line, out error));

            // a failed append leaves the file as it was, and no backup
            string kept = Write("kept.csv", "x", "1");
            Assert.False(CSVHandling.ExportValuesToCSVColumns(kept, new string[0], true, out error));
            Assert.Equal(new[] { "x", "1" }, File.ReadAllLines(kept));
            Assert.False(File.Exists(Path.Combine(dir, "kept_Back.csv")));
        }

        [Fact]
        public void XmlValidatedReadAndWrittenWithMergedSchema()
        {
            MemoryStream merged = XMLReadWriteAndValidation.AddIncludeSchema(Stream(Schema), Stream(Included));
            // Reading the merged text from the start relies on AddIncludeSchema returning its
            // stream positioned at 0.
            string mergedText = new StreamReader(merged).ReadToEnd();
            Assert.Contains("PressureType", mergedText);
            Assert.DoesNotContain("include", mergedText);

            XMLReadWriteAndValidation xml = new XMLReadWriteAndValidation();
            string good = "<Part008Device><Name>Pump</Name><Pressure>400.5</Pressure></Part008Device>";
            Assert.True(xml.ValidateXML(Stream(good), Stream(mergedText), false));
            Part008Device device = (Part008Device)xml.ReadAndValidateXML(Stream(good), Stream(mergedText), typeof(Part008Device), false);
            Assert.Equal(400.5, device.Pressure);

            string file = Path.Combine(dir, "out.xml");
            // The last argument becomes the noNamespaceSchemaLocation that the next line checks
            // for.
            xml.WriteXML(file, typeof(Part008Device), device, "device.xsd");
            Assert.Contains("noNamespaceSchemaLocation=\"device.xsd\"", File.ReadAllText(file));
            Assert.Equal("Pump", ((Part008Device)xml.ReadXML(File.OpenRead(file), typeof(Part008Device), false)).Name);
        }

        [Fact]
        public void InvalidXmlIsRefusedWithoutMessage()
        {
            string merged = new StreamReader(XMLReadWriteAndValidation.AddIncludeSchema(Stream(Schema), Stream(Included))).ReadToEnd();
            XMLReadWriteAndValidation xml = new XMLReadWriteAndValidation();
            string tooHigh = "<Part008Device><Name>Pump</Name><Pressure>900</Pressure></Part008Device>";
            Assert.False(xml.ValidateXML(Stream(tooHigh), Stream(merged), false));
            // Invalid input gives false or null instead of an exception or a message.
            Assert.Null(xml.ReadAndValidateXML(Stream(tooHigh), Stream(merged), typeof(Part008Device), false));
            // The root element does not match Part008Device, so ReadXML gives null even without a
            // schema.
            Assert.Null(xml.ReadXML(Stream("<Other/>"), typeof(Part008Device), false));
        }
    }
}
