using System;
using System.IO;
using Resources.InterProcess;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// The settings file: 023 loads it at start (LoadFromFile(path, false)) and writes it back with
    /// Save() when its options change.
    /// </summary>
    [Collection("ExpertConfiguration")]
    public class ExpertConfigurationTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "expertconfig-" + Guid.NewGuid().ToString("N"));

        public ExpertConfigurationTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        [Fact]
        public void SavedSettings_AreLoadedBack()
        {
            string path = Path.Combine(m_directory, "Expert Configuration.xml");
            ExpertConfiguration.ServerOptions.ReconnectSeconds = 42;
            ExpertConfiguration.ServerOptions.DataPoolCacheFileName = "Settings\\Other Cache.xml";
            ExpertConfiguration.Save(path);

            ExpertConfiguration.ServerOptions.ReconnectSeconds = 10;
            ExpertConfiguration.ServerOptions.DataPoolCacheFileName = "changed";
            ExpertConfiguration.LoadFromFile(path, false);

            Assert.Equal(42, ExpertConfiguration.ServerOptions.ReconnectSeconds);
            Assert.Equal("Settings\\Other Cache.xml", ExpertConfiguration.ServerOptions.DataPoolCacheFileName);

            // Save() writes back to the file that was loaded.
            ExpertConfiguration.ServerOptions.ReconnectSeconds = 7;
            Assert.Equal(path, ExpertConfiguration.Save());
            ExpertConfiguration.ServerOptions.ReconnectSeconds = 10;
            ExpertConfiguration.LoadFromFile(path, false);
            Assert.Equal(7, ExpertConfiguration.ServerOptions.ReconnectSeconds);
        }

        /// <summary>
        /// A file that does not load leaves the settings in use, and Save() still writes to the last
        /// file that loaded.
        /// </summary>
        [Fact]
        public void BrokenFile_KeepsTheSettingsAndTheSavePath()
        {
            string good = Path.Combine(m_directory, "good.xml");
            string broken = Path.Combine(m_directory, "broken.xml");
            ExpertConfiguration.ServerOptions.ReconnectSeconds = 33;
            ExpertConfiguration.Save(good);
            ExpertConfiguration.LoadFromFile(good, false);
            File.WriteAllText(broken, "<ExpertConfiguration><ServerOptions>");

            ExpertConfiguration.LoadFromFile(broken, false);

            Assert.Equal(33, ExpertConfiguration.ServerOptions.ReconnectSeconds);
            Assert.Equal(good, ExpertConfiguration.Save());
        }
    }
}
