/*
 * Reads and writes comma-separated text files by plain splitting on ',' with no quoting. The
 * import overloads funnel into a few StreamReader workers that return whole files as rows, a
 * single chosen line as text or doubles, or a column-by-column view. The export overloads first
 * turn int and double arrays into invariant-culture text. They then write the data either as rows,
 * with an optional header, or as columns, where each array becomes one column and appending adds
 * new columns to the right of an existing file. Most methods report failure through a false result
 * and an out message rather than an exception.
 */
using Agilent.JALTERIX.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Agilent.JALTERIX.Utilities.Csv
{
    public class CSVHandling
    {
        /// <summary>
        /// Returns false with a message naming the path when no file is there; a directory at that
        /// path also counts as missing, because File.Exists is false for directories.
        /// </summary>
        public static bool ExistDefinedFile(string path, out string errorMessage)
        {
            errorMessage = "";
            if (!File.Exists(path))
            {
                errorMessage = "File Handler: '" + path + "' does not exist.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the directory and any missing parents when it is absent; an existing directory
        /// returns true untouched. Any exception from creation is swallowed into the message, so
        /// its cause is not passed on.
        /// </summary>
        public static bool CreatePathIfNotExist(string path, out string errorMessage)
        {
            errorMessage = "";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    errorMessage = "File Handler: '" + path + "': creation failed";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps the array overload and copies each row into a List&lt;string&gt;. Rows read before
        /// a failure are still copied, so data may be partial when false is returned.
        /// </summary>
        public static bool ImportValuesFromCSVLines(string path, out List<List<string>> data, out string errorMessage)
        {
            List<string[]> csvList;
            data = new List<List<string>>();
            bool retVal = ImportValuesFromCSVLines(path, out csvList, out errorMessage);
            foreach (string[] line in csvList)
            {
                data.Add(new List<string>(line));
            }
            return retVal;
        }

        /// <summary>
        /// Reads every line to the end of the file and splits it on ',' only. Quoted fields that
        /// contain commas are cut apart, and an empty line becomes a one-element array holding an
        /// empty string.
        /// </summary>
        public static bool ImportValuesFromCSVLines(string path, out List<string[]> valueLines, out string errorMessage)
        {
            bool successful = true;
            errorMessage = "";
            valueLines = new List<string[]>();
            if (!ExistDefinedFile(path, out errorMessage))
                return false;
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(path);
                bool finish = false;

                while (!finish)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                        finish = true;
                    else
                        valueLines.Add(line.Split(','));
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, becomes the message; valueLines
                // keeps the lines read before the failure.
                errorMessage = ex.ToString();
                return false;
            }
            sr.Close();
            sr.Dispose();
            sr = null;
            return successful;
        }

        /// <summary>
        /// Uses UTF-8; lineNumber is 1-based.
        /// </summary>
        public static bool ImportValuesFromCSVLines(string path, int lineNumber, out string line, out string errorMessage)
        {
            return CSVHandling.ImportValuesFromCSVLines(path, lineNumber, Encoding.UTF8, out line, out errorMessage);
        }

        /// <summary>
        /// Reads lines one to lineNumber and keeps the last one read in line. An empty or missing
        /// line on the way sets the result to false with its 1-based position in the message, but
        /// reading goes on. Example: for file 'a', '', 'c' and lineNumber 3, line ends as 'c' while
        /// the result is false with line=2 reported. Past the end of the file, line becomes null.
        /// For lineNumber 0 or less nothing is read, line stays empty and the result is true.
        /// </summary>
        public static bool ImportValuesFromCSVLines(string path, int lineNumber, Encoding encoding, out string line, out string errorMessage)
        {
            bool retVal = true;
            errorMessage = "";
            line = "";
            if (!ExistDefinedFile(path, out errorMessage))
                return false;
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(path, encoding);
                for (int i = 0; i < lineNumber; i++)
                {
                    line = sr.ReadLine();
                    if (string.IsNullOrEmpty(line))
                    {
                        errorMessage = "File Handler: '" + path + "' line=" + (i + 1) + " does not exist.";
                        retVal = false;
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
            sr.Close();
            sr.Dispose();
            sr = null;
            return retVal;
        }


        /// <summary>
        /// Reads just the first line by passing lineNumber 1.
        /// </summary>
        public static bool ImportValuesFromCSVLines(string path, out string line, out string errorMessage)
        {
            return CSVHandling.ImportValuesFromCSVLines(path, Encoding.UTF8, out line, out errorMessage);
        }

        public static bool ImportValuesFromCSVLines(string path, Encoding encoding, out string line, out string errorMessage)
        {
            return ImportValuesFromCSVLines(path, 1, encoding, out line, out errorMessage);
        }

        /// <summary>
        /// Reads the 1-based line lineNumber and parses each comma field as a double with the
        /// invariant culture, so '.' is the decimal point and exponents are accepted: '1.5,2e3'
        /// gives {1.5, 2000}. Parsing stops at the first field that fails, and the message gives
        /// that field's 1-based position. data then holds the values parsed so far and zeros after
        /// them.
        /// </summary>
        public static bool ImportValuesFromCSVLines(string path, int lineNumber, out double[] data, out string errorMessage)
        {
            data = null;
            string line;
            if (!ImportValuesFromCSVLines(path, lineNumber, out line, out errorMessage))
                return false;
            string[] values = line.Split(',');
            data = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                if (!double.TryParse(values[i], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out data[i]))
                {
                    errorMessage = "File Handler: '" + path + "': " + (i + 1) + ".Value in line=" + lineNumber.ToString() + " is no double.";
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Parses the first line; the null assignment is replaced by the call's out parameter.
        /// </summary>
        public static bool ImportValuesFromCSVLines(string path, out double[] data, out string errorMessage)
        {
            data = null;
            return ImportValuesFromCSVLines(path, 1, out data, out errorMessage);
        }


        /// <summary>
        /// Returns a column-major view in which each inner list is one column read from top to
        /// bottom. A missing file returns false with an empty errorString. Reading stops at the
        /// first empty line, so rows after a blank line are ignored. Exceptions from opening or
        /// reading the file propagate to the caller.
        /// </summary>
        public static bool ImportValuesFromCSVColumns(string filename, out List<List<string>> csvColumns, out string errorString)
        {

            csvColumns = new List<List<string>>();
            errorString = string.Empty;
            if (!File.Exists(filename))
                return false;

            List<List<string>> csvLines = new List<List<string>>();
            int maxColumnCount = 0;

            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                StreamReader sr = new StreamReader(fs);
                string line = sr.ReadLine();
                while (!string.IsNullOrEmpty(line))
                {
                    List<string> l = new List<string>(line.Split(new char[] { ',' }));
                    csvLines.Add(l);
                    if (l.Count > maxColumnCount)
                        maxColumnCount = l.Count;
                    line = sr.ReadLine();
                }
            }
            // Pads short rows with empty strings so every row has maxColumnCount entries and the
            // transposition below can index each one. Rows 'a,b' and 'c' give a maximum of 2, 'c'
            // becomes {c, ''}, and the columns are {a, c} and {b, ''}.
            foreach (List<string> line in csvLines)
                if (line.Count < maxColumnCount)
                {
                    for (int i = line.Count; i < maxColumnCount; i++)
                        line.Add(string.Empty);
                }

            for (int i = 0; i < maxColumnCount; i++)
            {
                csvColumns.Add(new List<string>());

                for (int j = 0; j < csvLines.Count; j++)
                    csvColumns[i].Add(csvLines[j][i]);
            }
            return true;
        }

        /// <summary>
        /// Counts lines from the start until the end of the file or the first empty line, whichever
        /// comes first, so 'a', '', 'b' gives 1.
        /// </summary>
        public static bool GetNumberOfLinesInCVSFile(string path, out int lineNum, out string errorMessage)
        {
            bool successful = true;
            errorMessage = "";
            lineNum = 0;
            if (!ExistDefinedFile(path, out errorMessage))
                return false;
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(path);
                bool finish = false;

                while (!finish)
                {
                    string line = sr.ReadLine();
                    if (string.IsNullOrEmpty(line))
                        finish = true;
                    else
                        lineNum++;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
            sr.Close();
            sr.Dispose();
            sr = null;
            return successful;
        }

        #region Export

        /// <summary>
        /// Behaves like CreatePathIfNotExist and differs only in the message text; errorMessage is
        /// set on both the success path and the failure path.
        /// </summary>
        public static bool CreateDirectory(string path, out string errorMessage)
        {
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    errorMessage = "File Handler: '" + path + "': create directory failed";
                    return false;
                }
            }
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Each int array becomes one column after ConvertList formats its values as
        /// invariant-culture text.
        /// </summary>
        public static bool ExportValuesToCSVColumns(string fileName, List<string[]> headerList, List<int[]> dataList, bool append, out string errorMessage)
        {
            return CSVHandling.ExportValuesToCSVColumns(fileName, headerList, ConvertList(dataList), append, out errorMessage);
        }

        /// <summary>
        /// Wraps a single header and data pair as the only column.
        /// </summary>
        public static bool ExportValuesToCSVColumns(string fileName, string[] header, int[] data, bool append, out string errorMessage)
        {
            return CSVHandling.ExportValuesToCSVColumns(fileName, new List<string[]>() { header }, new List<int[]>() { data }, append, out errorMessage);
        }

        public static bool ExportValuesToCSVColumns(string fileName, List<string[]> headerList, List<double[]> dataList, bool append, out string errorMessage)
        {
            return CSVHandling.ExportValuesToCSVColumns(fileName, headerList, ConvertList(dataList), append, out errorMessage);
        }

        public static bool ExportValuesToCSVColumns(string fileName, string[] header, double[] data, bool append, out string errorMessage)
        {
            return CSVHandling.ExportValuesToCSVColumns(fileName, new List<string[]>() { header }, new List<double[]>() { data }, append, out errorMessage);
        }

        /// <summary>
        /// Pairs headerList[i] with dataList[i] into one column, header entries first and then the
        /// data: header {X} with data {1, 2} yields the column {X, 1, 2}. If the two lists differ
        /// in length, nothing is written.
        /// </summary>
        public static bool ExportValuesToCSVColumns(string fileName, List<string[]> headerList, List<string[]> dataList, bool append, out string errorMessage)
        {
            if (headerList.Count != dataList.Count)
            {
                errorMessage = "Different length of header and data list";
                return false;
            }
            List<string[]> resultList = new List<string[]>();
            for (int i = 0; i < headerList.Count; i++)
            {
                List<string> temp = new List<string>();
                foreach (string s in headerList[i])
                {
                    temp.Add(s);
                }
                foreach (string s in dataList[i])
                {
                    temp.Add(s);
                }
                resultList.Add(temp.ToArray());
            }
            return ExportValuesToCSVColumns(fileName, resultList, append, out errorMessage);
        }

        public static bool ExportValuesToCSVColumns(string fileName, string[] header, string[] data, bool append, out string errorMessage)
        {
            return CSVHandling.ExportValuesToCSVColumns(fileName, new List<string[]>() { header }, new List<string[]>() { data }, append, out errorMessage);
        }

        /// <summary>
        /// Treats each array as a column and turns the columns into text lines. Line k joins the
        /// k-th entry of every column with commas, and a shorter column leaves its field empty.
        /// columnCount ends as the length of the longest column, which is the number of lines
        /// written. Columns {X, 1, 2} and {Y, 3} give 'X,Y', '1,3' and '2,'; an empty dataList
        /// produces no lines.
        /// </summary>
        public static bool ExportValuesToCSVColumns(string fileName, List<string[]> dataList, bool append, out string errorMessage)
        {
            int columnCount = 0;
            List<string> itemList = new List<string>();
            // Searching maximum count of columns over all lines
            foreach (string[] columns in dataList)
                if (columns.Length > columnCount)
                    columnCount = columns.Length;
            // Creates one string line from all values in different column lists
            for (int lineIndex = 0; lineIndex < columnCount; lineIndex++)
            {
                string valueLine = string.Empty;
                foreach (string[] columns in dataList)
                {
                    if (columns.Length <= lineIndex)
                        valueLine += ",";
                    else
                        valueLine += columns[lineIndex] + ",";
                }
                valueLine = valueLine.Remove(valueLine.Length - 1); // Removing last "," at the end of the string
                itemList.Add(valueLine);
            }
            return ExportValuesToCSVColumns(fileName, itemList.ToArray(), append, out errorMessage);
        }

        /// <summary>
        /// Writes one CSV line per entry of data. With append false, or when no file existed, the
        /// file is simply overwritten. With append true, the old content is copied to
        /// "&lt;name&gt;_Back&lt;ext&gt;" next to the target, and the target is rebuilt from that
        /// copy with the new values added as extra columns on the right. The backup is deleted at
        /// the end; when the rewrite fails, the target first gets its old content back from it.
        /// </summary>
        public static bool ExportValuesToCSVColumns(string fileName, string[] data, bool append, out string errorMessage)
        {
            // The backup name is built from the completed name, so it also carries '.csv'.
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                fileName = fileName + ".csv";
            string backupFileName = string.Empty;
            try
            {
                // For a bare name, GetDirectoryName yields an empty string and Path.Combine
                // returns the backup name alone, so the backup sits in the same directory as the
                // target.
                backupFileName = Path.GetFileNameWithoutExtension(fileName) + "_Back" + Path.GetExtension(fileName);
                backupFileName = Path.Combine(Path.GetDirectoryName(fileName), backupFileName);
                if (File.Exists(fileName))
                {
                    // Overwrites a backup left by an earlier run; when the target does not exist,
                    // no copy is made.
                    File.Copy(fileName, backupFileName, true);
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }

            StreamReader sr = null;
            StreamWriter sw = null;
            try
            {
                // Opening the writer truncates the target at once, which is why the old content is
                // read back from the backup rather than from the target.
                sw = new StreamWriter(fileName, false);
                // An existing backup marks that a previous file existed; without one, or when not
                // appending, data is written line by line as given.
                if (!File.Exists(backupFileName) || !append)
                {
                    foreach (string s in data)
                    {
                        sw.WriteLine(s.ToString());
                    }
                    sw.Close();
                }
                else
                {
                    sr = new StreamReader(backupFileName);
                    // The first old line fixes columnCount, the number of commas used to shift new
                    // values once the old content runs out.
                    string readLine = sr.ReadLine();
                    int columnCount = 0;
                    if (!string.IsNullOrEmpty(readLine))
                    {
                        string[] columns = readLine.Split(new char[] { ',' });
                        columnCount = columns.Length;
                    }
                    // Appends the new values as additional columns to the existing lines
                    for (int i = 0; i < data.Length; i++)
                    {
                        // After the old content is used up (end of file or an empty line), new
                        // values are prefixed with columnCount commas so they stay in their own
                        // column. An old file of one line 'a,b' with data {x, v} writes 'a,b,x'
                        // and then ',,v'.
                        if (string.IsNullOrEmpty(readLine))
                        {
                            string separator = string.Empty;
                            for (int j = 0; j < columnCount; j++)
                                separator += ",";
                            sw.WriteLine(separator + data[i].ToString());
                        }
                        else
                        {
                            sw.WriteLine(readLine + "," + data[i].ToString());
                        }
                        readLine = sr.ReadLine();
                    }
                    // Old lines beyond the new data get one trailing comma per field in data[0],
                    // which leaves the new columns empty on those rows: with data[0] '1,2', an old
                    // line 'a' becomes 'a,,'.
                    while (!string.IsNullOrEmpty(readLine))
                    {
                        string separator = string.Empty;
                        string[] columns = data[0].Split(new char[] { ',' });
                        for (int j = 0; j < columns.Length; j++)
                            separator += ",";
                        readLine += separator;
                        sw.WriteLine(readLine);
                        readLine = sr.ReadLine();
                    }
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                // Nothing stays open, and a target that was rewritten gets its old content back
                // from the backup.
                if (null != sr)
                    sr.Close();
                if (null != sw)
                {
                    sw.Close();
                    if (File.Exists(backupFileName))
                        File.Copy(backupFileName, fileName, true);
                }
                if (File.Exists(backupFileName))
                    File.Delete(backupFileName);
                errorMessage = ex.ToString();
                return false;
            }
            // Both branches have already closed the writer, and closing again has no effect; the
            // backup is deleted only after the rewrite succeeded.
            sw.Close();
            if (null != sr)
            {
                sr.Close();
                sr.Dispose();
            }
            if (File.Exists(backupFileName))
                File.Delete(backupFileName);
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Formats local time with fixed-width, year-first fields joined by hyphens. Stamps
        /// therefore sort as text in time order and contain no colons, so they can be used in file
        /// names.
        /// </summary>
        public static string GetTimeStamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
        }

        /// <summary>
        /// Formats each double with the invariant culture so the decimal separator is '.', which
        /// cannot clash with the ',' field separator under cultures that use a decimal comma.
        /// </summary>
        private static List<string[]> ConvertList(List<double[]> dataList)
        {
            List<string[]> itemList = new List<string[]>();
            foreach (double[] valueLines in dataList)
            {
                List<string> valueList = new List<string>();
                foreach (double value in valueLines)
                {
                    valueList.Add(value.ToString(CultureInfo.InvariantCulture));
                }
                itemList.Add(valueList.ToArray());
            }
            return itemList;
        }

        /// <summary>
        /// The int counterpart of the double conversion, keeping each array's shape one to one.
        /// </summary>
        private static List<string[]> ConvertList(List<int[]> dataList)
        {
            List<string[]> itemList = new List<string[]>();
            foreach (int[] valueLines in dataList)
            {
                List<string> valueList = new List<string>();
                foreach (int value in valueLines)
                    valueList.Add(value.ToString(CultureInfo.InvariantCulture));
                itemList.Add(valueList.ToArray());
            }
            return itemList;
        }

        /// <summary>
        /// Each int array becomes one row after invariant formatting.
        /// </summary>
        public static bool ExportValuesToCSVLines(string fileName, string[] header, List<int[]> dataList, bool append, out string errorMessage)
        {
            return ExportValuesToCSVLines(fileName, header, ConvertList(dataList), append, out errorMessage);
        }

        public static bool ExportValuesToCSVLines(string fileName, string[] header, List<double[]> dataList, bool append, out string errorMessage)
        {
            return ExportValuesToCSVLines(fileName, header, ConvertList(dataList), append, out errorMessage);
        }

        public static bool ExportValuesToCSVLines(string fileName, string[] header, List<string[]> valueLines, bool append, out string errorMessage)
        {
            return ExportValuesToCSVLines(fileName, header, valueLines, append, Encoding.UTF8, out errorMessage);
        }

        /// <summary>
        /// Builds a header line, only for a new file or when not appending, and one comma-joined
        /// line per array, then writes them all in one pass. The header and each inner array need
        /// at least one entry, because the trailing comma is removed with Remove(Length - 1), which
        /// throws for an empty string. Failures while writing are thrown rather than returned as
        /// false.
        /// </summary>
        public static bool ExportValuesToCSVLines(string fileName, string[] header, List<string[]> valueLines, bool append, Encoding encoding, out string errorMessage)
        {
            List<string> itemList = null;
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                fileName = fileName + ".csv";
            if (!CheckFilenameAndAddHeader(out itemList, fileName, header, append, out errorMessage))
                return false;
            foreach (string[] valuesInLine in valueLines)
            {
                string line = string.Empty;
                foreach (string value in valuesInLine)
                {
                    line = line + value + ",";
                }
                line = line.Remove(line.Length - 1);
                itemList.Add(line);
            }
            // The caller's append value is passed on; when the file was just created it is empty,
            // so appending and overwriting give the same result.
            WriteListToCSVFile(itemList, fileName, append, encoding);
            return true;
        }

        /// <summary>
        /// Makes sure the target exists and starts the line list with the header when one belongs
        /// at the top. Opening and closing a FileStream at once leaves an empty new file. The local
        /// append is then set to false so the header is written even if the caller asked to append.
        /// The extension step repeats the caller's so a bare name also works here.
        /// </summary>
        private static bool CheckFilenameAndAddHeader(out List<string> itemList, string fileName, string[] header, bool append, out string errorMessage)
        {
            errorMessage = string.Empty;
            itemList = new List<string>();
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                fileName = fileName + ".csv";
            if (!File.Exists(fileName))
            {
                try
                {
                    FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    fileStream.Close();
                }
                catch
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture, "Could not create file '{0}'", fileName);
                    return false;
                }
                append = false;
            }
            if (!append && header != null)
            {
                string headerLine = string.Empty;
                foreach (string headerItem in header)
                {
                    headerLine += headerItem + ",";
                }
                headerLine = headerLine.Remove(headerLine.Length - 1);
                itemList.Add(headerLine);
            }
            return true;
        }

        public static void WriteListToCSVFile(List<string> itemList, string fileName, bool append)
        {
            WriteListToCSVFile(itemList, fileName, append, Encoding.UTF8);
        }

        /// <summary>
        /// Writes each entry as one line; append true adds to the end of an existing file, false
        /// replaces it, and a missing file is created either way.
        /// </summary>
        public static void WriteListToCSVFile(List<string> itemList, string fileName, bool append, Encoding encoding)
        {
            StreamWriter streamWriter = new StreamWriter(fileName, append, encoding);
            foreach (string itemLine in itemList)
                streamWriter.WriteLine(itemLine);
            streamWriter.Close();
        }

        #endregion Export
    }
}
