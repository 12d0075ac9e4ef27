// Plain stand-in for Tulpep.ActiveDirectoryObjectPicker, the wrapper of the Windows directory-service object picker
// (a Windows directory dialog, not rebuilt). This dialog only lets the user type account names (several separated by
// ';' when MultiSelect is on) and returns each as a directory object of the local computer's workgroup,
// WinNT://WORKGROUP/<computer>/<name>. The object-type and location settings are kept but do not filter anything.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Tulpep.ActiveDirectoryObjectPicker
{
    [Flags]
    public enum ObjectTypes
    {
        None = 0,
        Users = 0x1,
        Groups = 0x2,
        Computers = 0x4,
        Contacts = 0x8,
        BuiltInGroups = 0x10,
        WellKnownPrincipals = 0x20,
        ServiceAccounts = 0x40,
        All = 0x7F
    }

    [Flags]
    public enum Locations
    {
        None = 0,
        LocalComputer = 0x1,
        JoinedDomain = 0x2,
        EnterpriseDomain = 0x4,
        GlobalCatalog = 0x8,
        ExternalDomain = 0x10,
        Workgroup = 0x20,
        UserEntered = 0x40,
        All = 0x7F
    }

    public class DirectoryObject
    {
        public DirectoryObject(string name, string path, string schemaClassName)
        {
            Name = name;
            Path = path;
            SchemaClassName = schemaClassName;
        }

        public string Name { get; }
        public string Path { get; }
        public string SchemaClassName { get; }
    }

    public class DirectoryObjectPickerDialog : CommonDialog
    {
        public ObjectTypes AllowedObjectTypes { get; set; } = ObjectTypes.All;
        public ObjectTypes DefaultObjectTypes { get; set; } = ObjectTypes.All;
        public Locations AllowedLocations { get; set; } = Locations.All;
        public Locations DefaultLocations { get; set; } = Locations.None;
        public bool MultiSelect { get; set; }
        public bool ShowAdvancedView { get; set; }

        public DirectoryObject[] SelectedObjects { get; private set; } = new DirectoryObject[0];
        public DirectoryObject SelectedObject => SelectedObjects.FirstOrDefault();

        public override void Reset()
        {
            SelectedObjects = new DirectoryObject[0];
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            using (Form form = new Form())
            using (Label label = new Label())
            using (TextBox names = new TextBox())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                form.Text = MultiSelect ? "Select Users or Groups" : "Select User or Group";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ClientSize = new Size(420, 110);
                label.Text = MultiSelect ? "Enter the object names to select (separate them with ';'):" : "Enter the object name to select:";
                label.SetBounds(12, 12, 396, 20);
                names.SetBounds(12, 36, 396, 22);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(252, 72, 75, 26);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(333, 72, 75, 26);
                form.Controls.AddRange(new Control[] { label, names, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                IWin32Window owner = hwndOwner == IntPtr.Zero ? null : NativeWindow.FromHandle(hwndOwner);
                if (form.ShowDialog(owner) != DialogResult.OK)
                    return false;

                List<string> entered = names.Text.Split(';').Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
                if (!MultiSelect)
                    entered = entered.Take(1).ToList();
                SelectedObjects = entered.Select(n => new DirectoryObject(n, "WinNT://WORKGROUP/" + Environment.MachineName + "/" + n, "User")).ToArray();
                return SelectedObjects.Length > 0;
            }
        }
    }
}
