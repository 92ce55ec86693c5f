using System.IO;
using Agilent.JALTERIX.Utilities.Csv;
using Xunit;

namespace Tests
{
    public class Part008Tests
    {
        [Fact]
        public void CsvLineCountCountsEveryLine()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "a,b", "1,2", "3,4" });
            Assert.True(CSVHandling.GetNumberOfLinesInCVSFile(path, out int lines, out string error), error);
            Assert.Equal(3, lines);
            File.Delete(path);
        }
    }
}
