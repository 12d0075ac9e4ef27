using System;
using System.IO;
using Resources.InterProcess;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// The calculations file as the host's Edit and Remove Calculation methods (013) change it.
    /// </summary>
    public class CalculationFileTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "calculations-" + Guid.NewGuid().ToString("N") + ".csv");

        public void Dispose()
        {
            File.Delete(m_file);
        }

        [Fact]
        public void Edit_ChangesTheCalculationOfThatName()
        {
            CsvCalculationFile.WriteToCSV(m_file, "Tank1", "Item(\"Plant.Level\")", typeof(double), 1000);

            Assert.True(CsvCalculationFile.UpdateInCSV(m_file, "Tank1", "Tank1", "Item(\"Plant.Level\")*2", "Double", 500));

            Assert.Contains("Item(\"\"Plant.Level\"\")*2", File.ReadAllText(m_file));
        }

        [Fact]
        public void Remove_LeavesAFileItCannotReadAsItIs()
        {
            string text = "Name,DataType,Path,Formula,Update Rate\nTank1,Double,,Item(\"\"Plant.Level\"\"),1000\nTank2,Double,,Item(\"\"Plant.Flow\"\"),\n";
            File.WriteAllText(m_file, text);

            Assert.False(CsvCalculationFile.DeleteFromCSV(m_file, "Tank1"));

            Assert.Equal(text, File.ReadAllText(m_file));
        }
    }
}
