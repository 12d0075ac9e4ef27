using System;
using System.Configuration;
using System.IO;
using ConfigurationClasses;
using Xunit;

namespace ConfigurationClasses.Tests
{
    public class SettingsTests
    {
        static Configuration Open(string file)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = file };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        [Fact]
        public void ServiceSectionIsWrittenToTheConfigFileAndReadBack()
        {
            // As the watchdog service does: add the section to its .config, save, and read it again.
            string file = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N") + ".config");
            var config = Open(file);
            var section = new ServiceConfiguration { ExpertPath = "/opt/expert/Expert.exe", SaveFile = "/data/plant.xml", RestartTime = 30 };
            config.Sections.Add("ServiceConfiguration", section);
            config.Save(ConfigurationSaveMode.Modified);

            var read = (ServiceConfiguration)Open(file).GetSection("ServiceConfiguration");
            Assert.Equal("/opt/expert/Expert.exe", read.ExpertPath);
            Assert.Equal("/data/plant.xml", read.SaveFile);
            Assert.Equal(30, read.RestartTime);
            Assert.True(read.RestartExpert);
            File.Delete(file);
        }

        [Fact]
        public void OptionsTravelAsRawXmlWithTheirReplacementRules()
        {
            var options = new OptionsConfiguration { LoggingChoice = "Verbose", CompareXML = true };
            options.TextReplacement.Add(new ReplaceText { Replace = "Channel1.", With = "C1." });
            string xml = options.GetRawXml();

            var copy = new OptionsConfiguration(xml);
            Assert.Equal("Verbose", copy.LoggingChoice);
            Assert.True(copy.CompareXML);
            Assert.True(copy.SaveToHTML);
            Assert.Equal(1, copy.TextReplacement.Count);
            Assert.Equal("Channel1.C1.", copy.TextReplacement[0].UniqueID);
        }
    }
}
