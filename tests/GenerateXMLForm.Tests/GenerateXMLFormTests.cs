using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using GenerateXMLForm;
using Xunit;

public class GenerateXMLFormTests
{
    static object Functions(string method, params object[] args)
    {
        return typeof(ErrorBox).Assembly.GetType("GenerateXMLForm.Functions")
            .GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(null, args);
    }

    // The error box answers with the button pressed among those its ErrorBoxResults offers.
    [Fact]
    public void ErrorBoxReturnsThePressedButton()
    {
        using (var parent = new Form())
        {
            parent.Show();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.OfType<CustomErrorBox>().FirstOrDefault();
                if (box == null) return;
                timer.Stop();
                Assert.Equal("Item ID already exists", box.Message);
                box.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.DialogResult == DialogResult.No).PerformClick();
            };
            timer.Start();

            DialogResult result = ErrorBox.Show(parent, "Paste", "Item ID already exists", null, ErrorBoxResults.YesNo);

            Assert.Equal(DialogResult.No, result);
        }
    }

    // A new item gets the default attributes, and a pasted name that clashes with a sibling gets
    // the next free "-N" suffix.
    [Fact]
    public void DefaultItemAndUniqueSuffix()
    {
        var item = (XElement)Functions("CreateDeafultElement", "Area.Tag1", "Tag1", "Item");
        Assert.Equal("Area.Tag1", (string)item.Attribute("ItemID"));
        Assert.Equal("System.String", (string)item.Attribute("DataType"));
        Assert.Equal("Tag1 is type System.String", (string)item.Attribute("Description"));
        Assert.Equal(2, (int)Functions("FetchImageIndex", new XElement("Item", new XAttribute("Writeable", "False"))));

        var tree = new TreeView();
        tree.Nodes.Add("Tag1", "Tag1");
        tree.Nodes.Add("Tag1-2", "Tag1-2");
        Assert.Equal("Tag1-3", (string)Functions("FixSuffix", "Tag1", tree.Nodes));
    }
}
