using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BMTest.Tests
{
    public class BMTestFormTests
    {
        private static T Control<T>(Form1 form, string name) where T : class
        {
            return (T)typeof(Form1).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static Form1 ConnectedForm(string connector)
        {
            var form = new Form1();
            form.Show();
            Control<TextBox>(form, "ConnectorName").Text = connector;
            Control<Button>(form, "btnConnect").PerformClick();
            Assert.Equal("Connected to <" + connector + ">", Control<TextBox>(form, "Status").Text);
            return form;
        }

        [Fact]
        public void WritesALinkAndReadsItBackThroughTheService()
        {
            using (var form = ConnectedForm("Connector1"))
            {
                Control<TextBox>(form, "LinkName").Text = "  Tank1.Level ";
                Control<TextBox>(form, "txtValue").Text = "42.5";
                Control<TextBox>(form, "txtQuality").Text = "uncertain";
                Control<Button>(form, "btnWrite").PerformClick();
                Assert.Equal("Write was successful!", Control<TextBox>(form, "Status").Text);

                Control<TextBox>(form, "txtValue").Text = "";
                Control<TextBox>(form, "txtQuality").Text = "";
                Control<Button>(form, "btnRead").PerformClick();
                Assert.Equal("Function completely successfully", Control<TextBox>(form, "Status").Text);
                Assert.Equal(42.5f.ToString(), Control<TextBox>(form, "txtValue").Text);
                Assert.Equal("UNCERTAIN", Control<TextBox>(form, "txtQuality").Text);

                // The B side of the same link was never written.
                Control<CheckBox>(form, "CkBoxIsASide").Checked = false;
                Control<Button>(form, "btnRead").PerformClick();
                Assert.Equal("Link Not Found", Control<TextBox>(form, "Status").Text);

                Control<Button>(form, "btnDisconnect").PerformClick();
                Assert.Equal("Disconnected!", Control<TextBox>(form, "Status").Text);
                Assert.False(Control<Button>(form, "btnRead").Enabled);
            }
        }
    }
}
