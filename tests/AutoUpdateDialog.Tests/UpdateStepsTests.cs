using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Auto_Update_Dialog;
using Xunit;

namespace AutoUpdateDialog.Tests
{
    public class UpdateStepsTests : IDisposable
    {
        readonly string m_root = Path.Combine(Path.GetTempPath(), "setup-test-" + Guid.NewGuid().ToString("N"));
        string Install => Path.Combine(m_root, "install");

        static UpdateStepsTests()
        {
            // The program's default destination is %ProgramFiles%\OPC Expert; Windows sets the
            // variable, here it points at a temporary folder.
            if (Environment.GetEnvironmentVariable("ProgramFiles") == null)
                Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Path.GetTempPath(), "setup-test-programfiles"));
        }

        public UpdateStepsTests()
        {
            Directory.CreateDirectory(Path.Combine(Install, "Log Files"));
            Directory.CreateDirectory(Path.Combine(Install, "OPC Expert Archive Server"));
            Directory.CreateDirectory(Path.Combine(m_root, "new"));
        }

        public void Dispose()
        {
            try { Directory.Delete(m_root, true); } catch { }
        }

        static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
        }

        static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// The dialog as its Main opens it on a new OPC Expert.exe, pointed at the install folder,
        /// with the steps that write to the machine (admin flag, shortcuts, OPC Rescue) turned off.
        /// </summary>
        Auto_Update_Dialog.AutoUpdateDialog OpenDialog(string source)
        {
            var dialog = new Auto_Update_Dialog.AutoUpdateDialog(new[] { source });
            var handle = dialog.Handle;
            Field<TextBox>(dialog, "tb_destination").Text = Install;
            foreach (var name in new[] { "cb_set_as_admin", "cb_add_desktop_shortcut", "cb_rescue_move", "cb_rescue_shortcut" })
                Field<CheckBox>(dialog, name).Checked = false;
            return dialog;
        }

        [Fact]
        public void UpdateBacksUpTheInstallAndMovesTheNewProgramIn()
        {
            File.WriteAllText(Path.Combine(Install, "OPC Expert.exe"), "old");
            File.WriteAllText(Path.Combine(Install, "Server Cache.xml"), "<cache/>");
            File.WriteAllText(Path.Combine(Install, "Log Files", "old.log"), "log");
            File.WriteAllText(Path.Combine(Install, "OPC Expert Archive Server", "data.csv"), "1,2");
            string source = Path.Combine(m_root, "new", "OPC Expert.exe");
            File.WriteAllText(source, "new");

            using (var dialog = OpenDialog(source))
            {
                // The destination list offers the install's entries for backup; Log Files is never backed up.
                var files = (List<string>)Call(dialog, "GetCheckedFiles");
                Assert.Contains(Path.Combine(Install, "Server Cache.xml"), files);
                Assert.DoesNotContain(Path.Combine(Install, "Log Files"), files);

                Call(dialog, "RegularUpdateProcess", files);
                Application.DoEvents();
            }

            Assert.Equal("new", File.ReadAllText(Path.Combine(Install, "OPC Expert.exe")));
            Assert.False(File.Exists(source));
            string backup = Directory.GetDirectories(Install, "OPC Expert Backup *").Single();
            Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "OPC Expert.exe")));
            Assert.True(File.Exists(Path.Combine(backup, "Server Cache.xml")));
            Assert.False(File.Exists(Path.Combine(Install, "Server Cache.xml")));
            // Server folders are copied into the backup and stay in place.
            Assert.Equal("1,2", File.ReadAllText(Path.Combine(backup, "OPC Expert Archive Server", "data.csv")));
            Assert.True(File.Exists(Path.Combine(Install, "OPC Expert Archive Server", "data.csv")));
            Assert.False(Directory.Exists(Path.Combine(Install, "Log Files")));
        }
    }
}
