using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ExpertModals;
using Resources.InterProcess;
using Xunit;

namespace ExpertModals.Tests
{
    public class OptionsTests : IDisposable
    {
        readonly string m_path = Path.Combine(Path.GetTempPath(), "Expert Configuration " + Guid.NewGuid().ToString("N") + ".xml");

        public OptionsTests()
        {
            // The host loads its configuration file before it creates the Options dialog.
            ExpertConfiguration.Options = new OptionsConfiguration();
            ExpertConfiguration.ServerOptions = new ExpertServerOptionsConfiguration();
            ExpertConfiguration.EmailSettings = new EmailSettingsConfiguration();
            ExpertConfiguration.Save(m_path);
            ExpertConfiguration.LoadFromFile(m_path);
        }

        public void Dispose()
        {
            File.Delete(m_path);
        }

        static T Control<T>(Options options, string name)
        {
            return (T)typeof(Options).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
        }

        [Fact]
        public void ApplySavesChangedSettings()
        {
            using (var options = new Options())
            {
                options.Show();
                string changed = null;
                options.PropertyChanged += (s, e) => changed = e.PropertyName;
                Assert.False(Control<CheckBox>(options, "cb_WarnDataTypes").Checked);
                // Seconds on the page, milliseconds in the file.
                Assert.Equal(2, Control<NumericUpDown>(options, "nud_ServerRespondRate").Value);

                Control<CheckBox>(options, "cb_WarnDataTypes").Checked = true;
                Control<NumericUpDown>(options, "nud_ServerRespondRate").Value = 7;
                Control<CheckBox>(options, "cb_UseNewBridging").Checked = true;
                Control<TextBox>(options, "tb_To").Text = "ops@plant.example";
                Control<Button>(options, "btn_Apply").PerformClick();

                Assert.Equal("Options", changed);
            }

            var saved = ExpertConfiguration.LoadFromFile(m_path);
            Assert.True(saved.Options.WarnDataTypes);
            Assert.Equal(7000, saved.Options.ServerRespondRate);
            // "Use legacy bridging" checked turns the new bridging off.
            Assert.False(saved.Options.UseNewBridging);
            Assert.Equal("ops@plant.example", saved.EmailSettings.SendTo);
        }

        [Fact]
        public void CancelDropsTheEdits()
        {
            using (var options = new Options())
            {
                options.Show();
                Control<CheckBox>(options, "cb_WarnDataTypes").Checked = true;
                Control<Button>(options, "btn_Cancel").PerformClick();

                Assert.False(Control<CheckBox>(options, "cb_WarnDataTypes").Checked);
            }
            Assert.False(ExpertConfiguration.LoadFromFile(m_path).Options.WarnDataTypes);
        }

        [Fact]
        public void DependentControlsFollowTheirSwitch()
        {
            using (var options = new Options())
            {
                Control<CheckBox>(options, "cb_NoBadQuality").Checked = false;
                Assert.False(Control<CheckBox>(options, "cb_BadQualityReconnectTries").Enabled);
                Control<CheckBox>(options, "cb_NoBadQuality").Checked = true;
                Control<CheckBox>(options, "cb_BadQualityReconnectTries").Checked = true;
                Assert.True(Control<NumericUpDown>(options, "nud_BadQualityReconnectTries").Enabled);
            }
        }
    }
}
