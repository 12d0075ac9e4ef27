/*
 * Builds the main window of the conversion tool: a form with a menu bar at the top, an
 * iFIXCSVControl filling the middle and a logo picture at the bottom right. The constructor sets
 * the release label and then calls InitializeComponent, which creates and lays out every control.
 * Assigning the menu items to their properties is also what hooks up the two handlers: Exit closes
 * the form, and About shows a message box containing the release label. Each control sits in a
 * private field behind an internal virtual property whose setter is synchronized on the form
 * instance.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace BMConversionTool
{

	/// <summary>
	/// The attribute marks the form as designer-maintained, so InitializeComponent is expected to
	/// keep the layout the forms designer writes and reads back.
	/// </summary>
	[DesignerGenerated()]
	public class BMConversionTool : Form
	{
        /// <summary>
        /// Public and writable, so code holding the form can replace the label after construction;
        /// the About handler reads it at click time and shows the current value.
        /// </summary>
        public string ProductReleaseNumber;
        /// <summary>
        /// Container for designer components that need disposal; Dispose releases it only when it
        /// is not null.
        /// </summary>
        private IContainer components;

        public BMConversionTool()
        {
            // Set before InitializeComponent runs, so the label already holds its value by the
            // time any menu handler can fire.
            this.ProductReleaseNumber = "v2.0";
            // Must stay in the constructor: the property setters it triggers are what attach the
            // Exit and About click handlers, and without this call those items, and every control,
            // would be null.
            InitializeComponent();
        }

        /// <summary>
        /// Attached to ExitToolStripMenuItem2 by that property's setter. Closing the main form
        /// normally ends the application's message loop.
        /// </summary>
        private void ExitToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Attached to AboutToolStripMenuItem by its setter; runs each time the user picks Help,
        /// About.
        /// </summary>
        private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string fileVer = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            // Shows a modal box with only an OK button, so the handler blocks until the user
            // dismisses it. The text is built from ProductReleaseNumber, so the constructor's
            // "v2.0" appears unless the field was changed.
            Interaction.MsgBox("CalreLor - BridgeMaster Conversion Tool, 2007-2022. Product Release: " + this.ProductReleaseNumber, MsgBoxStyle.OkOnly, "CalreLor BridgeMaster");
        }

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit Dispose (disposing true). During
            // finalization other managed objects may already be collected and must not be touched.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // Always called last so the base Form releases its window handle and child controls
            // whichever branch ran.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates all controls, then sets their properties between SuspendLayout and ResumeLayout
        /// so the form lays out once instead of once per change. Only FileToolStripMenuItem2 and
        /// HelpToolStripMenuItem are added to MenuStrip1, so the menu the user sees is File
        /// (Import, Export, Exit) and Help (About). The Checked flags only draw check marks, and
        /// the Enabled = false entries stay greyed out because nothing here changes them. The
        /// client area is 565 by 487. The control spans y 37 to 435 (37 + 398). The picture spans y
        /// 439 to 482 (439 + 43), which fits inside 487.
        /// </summary>
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(BMConversionTool));
            this.MenuStrip1 = new MenuStrip();
            this.FileToolStripMenuItem2 = new ToolStripMenuItem();
            this.ImportToolStripMenuItem2 = new ToolStripMenuItem();
            this.FromIFIXCSVToolStripMenuItem = new ToolStripMenuItem();
            this.WonderwareDatabaseToolStripMenuItem1 = new ToolStripMenuItem();
            this.SQLServerToolStripMenuItem1 = new ToolStripMenuItem();
            this.OracleToolStripMenuItem = new ToolStripMenuItem();
            this.ExportToolStripMenuItem1 = new ToolStripMenuItem();
            this.BridgeMasterCSVToolStripMenuItem2 = new ToolStripMenuItem();
            this.ExitToolStripMenuItem2 = new ToolStripMenuItem();
            this.HelpToolStripMenuItem = new ToolStripMenuItem();
            this.AboutToolStripMenuItem = new ToolStripMenuItem();
            this.FileToolStripMenuItem = new ToolStripMenuItem();
            this.ImportToolStripMenuItem = new ToolStripMenuItem();
            this.IFIXDatabaseCSVFileToolStripMenuItem = new ToolStripMenuItem();
            this.SQLDatabaseToolStripMenuItem = new ToolStripMenuItem();
            this.ExportToolStripMenuItem = new ToolStripMenuItem();
            this.BridgeMasterCSVToolStripMenuItem = new ToolStripMenuItem();
            this.ExitToolStripMenuItem = new ToolStripMenuItem();
            this.PictureBox1 = new PictureBox();
            this.FileToolStripMenuItem1 = new ToolStripMenuItem();
            this.ImportToolStripMenuItem1 = new ToolStripMenuItem();
            this.IFIXCSVDatabaseToolStripMenuItem = new ToolStripMenuItem();
            this.WonderwareDatabaseToolStripMenuItem = new ToolStripMenuItem();
            this.SQLServerToolStripMenuItem = new ToolStripMenuItem();
            this.ExportToToolStripMenuItem = new ToolStripMenuItem();
            this.BridgeMasterCSVToolStripMenuItem1 = new ToolStripMenuItem();
            this.ExitToolStripMenuItem1 = new ToolStripMenuItem();
            this.IFIXCSVControl1 = new iFIXCSVControl();
            this.MenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.PictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // MenuStrip1
            // 
            this.MenuStrip1.Items.AddRange(new ToolStripItem[] { this.FileToolStripMenuItem2, this.HelpToolStripMenuItem });
            this.MenuStrip1.Location = new Point(0, 0);
            this.MenuStrip1.Name = "MenuStrip1";
            this.MenuStrip1.Padding = new Padding(4, 2, 0, 2);
            this.MenuStrip1.Size = new Size(565, 24);
            this.MenuStrip1.TabIndex = 0;
            this.MenuStrip1.Text = "MenuStrip1";
            // 
            // FileToolStripMenuItem2
            // 
            this.FileToolStripMenuItem2.DropDownItems.AddRange(new ToolStripItem[] { this.ImportToolStripMenuItem2, this.ExportToolStripMenuItem1, this.ExitToolStripMenuItem2 });
            this.FileToolStripMenuItem2.Name = "FileToolStripMenuItem2";
            this.FileToolStripMenuItem2.Size = new Size(37, 20);
            this.FileToolStripMenuItem2.Text = "File";
            // 
            // ImportToolStripMenuItem2
            // 
            this.ImportToolStripMenuItem2.DropDownItems.AddRange(new ToolStripItem[] { this.FromIFIXCSVToolStripMenuItem, this.WonderwareDatabaseToolStripMenuItem1, this.SQLServerToolStripMenuItem1, this.OracleToolStripMenuItem });
            this.ImportToolStripMenuItem2.Name = "ImportToolStripMenuItem2";
            this.ImportToolStripMenuItem2.Size = new Size(110, 22);
            this.ImportToolStripMenuItem2.Text = "Import";
            // 
            // FromIFIXCSVToolStripMenuItem
            // 
            this.FromIFIXCSVToolStripMenuItem.Checked = true;
            this.FromIFIXCSVToolStripMenuItem.CheckState = CheckState.Checked;
            this.FromIFIXCSVToolStripMenuItem.Name = "FromIFIXCSVToolStripMenuItem";
            this.FromIFIXCSVToolStripMenuItem.Size = new Size(192, 22);
            this.FromIFIXCSVToolStripMenuItem.Text = "iFIX CSV Database";
            // 
            // WonderwareDatabaseToolStripMenuItem1
            // 
            this.WonderwareDatabaseToolStripMenuItem1.Enabled = false;
            this.WonderwareDatabaseToolStripMenuItem1.Name = "WonderwareDatabaseToolStripMenuItem1";
            this.WonderwareDatabaseToolStripMenuItem1.Size = new Size(192, 22);
            this.WonderwareDatabaseToolStripMenuItem1.Text = "Wonderware Database";
            // 
            // SQLServerToolStripMenuItem1
            // 
            this.SQLServerToolStripMenuItem1.Enabled = false;
            this.SQLServerToolStripMenuItem1.Name = "SQLServerToolStripMenuItem1";
            this.SQLServerToolStripMenuItem1.Size = new Size(192, 22);
            this.SQLServerToolStripMenuItem1.Text = "SQL Server";
            // 
            // OracleToolStripMenuItem
            // 
            this.OracleToolStripMenuItem.Enabled = false;
            this.OracleToolStripMenuItem.Name = "OracleToolStripMenuItem";
            this.OracleToolStripMenuItem.Size = new Size(192, 22);
            this.OracleToolStripMenuItem.Text = "Oracle";
            // 
            // ExportToolStripMenuItem1
            // 
            this.ExportToolStripMenuItem1.DropDownItems.AddRange(new ToolStripItem[] { this.BridgeMasterCSVToolStripMenuItem2 });
            this.ExportToolStripMenuItem1.Name = "ExportToolStripMenuItem1";
            this.ExportToolStripMenuItem1.Size = new Size(110, 22);
            this.ExportToolStripMenuItem1.Text = "Export";
            // 
            // BridgeMasterCSVToolStripMenuItem2
            // 
            this.BridgeMasterCSVToolStripMenuItem2.Checked = true;
            this.BridgeMasterCSVToolStripMenuItem2.CheckState = CheckState.Checked;
            this.BridgeMasterCSVToolStripMenuItem2.Name = "BridgeMasterCSVToolStripMenuItem2";
            this.BridgeMasterCSVToolStripMenuItem2.Size = new Size(168, 22);
            this.BridgeMasterCSVToolStripMenuItem2.Text = "BridgeMaster CSV";
            // 
            // ExitToolStripMenuItem2
            // 
            this.ExitToolStripMenuItem2.Name = "ExitToolStripMenuItem2";
            this.ExitToolStripMenuItem2.Size = new Size(110, 22);
            this.ExitToolStripMenuItem2.Text = "Exit";
            // 
            // HelpToolStripMenuItem
            // 
            this.HelpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.AboutToolStripMenuItem });
            this.HelpToolStripMenuItem.Name = "HelpToolStripMenuItem";
            this.HelpToolStripMenuItem.Size = new Size(44, 20);
            this.HelpToolStripMenuItem.Text = "Help";
            // 
            // AboutToolStripMenuItem
            // 
            this.AboutToolStripMenuItem.Name = "AboutToolStripMenuItem";
            this.AboutToolStripMenuItem.Size = new Size(116, 22);
            this.AboutToolStripMenuItem.Text = "About...";
            // 
            // FileToolStripMenuItem
            // 
            this.FileToolStripMenuItem.Name = "FileToolStripMenuItem";
            this.FileToolStripMenuItem.Size = new Size(40, 22);
            this.FileToolStripMenuItem.Text = "File";
            // 
            // ImportToolStripMenuItem
            // 
            this.ImportToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.IFIXDatabaseCSVFileToolStripMenuItem, this.SQLDatabaseToolStripMenuItem });
            this.ImportToolStripMenuItem.Name = "ImportToolStripMenuItem";
            this.ImportToolStripMenuItem.Size = new Size(152, 22);
            this.ImportToolStripMenuItem.Text = "Import";
            // 
            // IFIXDatabaseCSVFileToolStripMenuItem
            // 
            this.IFIXDatabaseCSVFileToolStripMenuItem.Checked = true;
            this.IFIXDatabaseCSVFileToolStripMenuItem.CheckState = CheckState.Checked;
            this.IFIXDatabaseCSVFileToolStripMenuItem.Name = "IFIXDatabaseCSVFileToolStripMenuItem";
            this.IFIXDatabaseCSVFileToolStripMenuItem.Size = new Size(189, 22);
            this.IFIXDatabaseCSVFileToolStripMenuItem.Text = "iFIX Database CSV File";
            // 
            // SQLDatabaseToolStripMenuItem
            // 
            this.SQLDatabaseToolStripMenuItem.Enabled = false;
            this.SQLDatabaseToolStripMenuItem.Name = "SQLDatabaseToolStripMenuItem";
            this.SQLDatabaseToolStripMenuItem.Size = new Size(189, 22);
            this.SQLDatabaseToolStripMenuItem.Text = "SQL Database";
            // 
            // ExportToolStripMenuItem
            // 
            this.ExportToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.BridgeMasterCSVToolStripMenuItem });
            this.ExportToolStripMenuItem.Name = "ExportToolStripMenuItem";
            this.ExportToolStripMenuItem.Size = new Size(152, 22);
            this.ExportToolStripMenuItem.Text = "Export";
            // 
            // BridgeMasterCSVToolStripMenuItem
            // 
            this.BridgeMasterCSVToolStripMenuItem.Checked = true;
            this.BridgeMasterCSVToolStripMenuItem.CheckState = CheckState.Checked;
            this.BridgeMasterCSVToolStripMenuItem.Name = "BridgeMasterCSVToolStripMenuItem";
            this.BridgeMasterCSVToolStripMenuItem.Size = new Size(168, 22);
            this.BridgeMasterCSVToolStripMenuItem.Text = "BridgeMaster CSV";
            // 
            // ExitToolStripMenuItem
            // 
            this.ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
            this.ExitToolStripMenuItem.Size = new Size(152, 22);
            this.ExitToolStripMenuItem.Text = "Exit";
            // 
            // PictureBox1
            // 
            this.PictureBox1.BorderStyle = BorderStyle.Fixed3D;
            this.PictureBox1.Image = global::BMConversionTool.My.Resources.Resources.calrelor1;
            this.PictureBox1.Location = new Point(395, 439);
            this.PictureBox1.Margin = new Padding(2);
            this.PictureBox1.Name = "PictureBox1";
            this.PictureBox1.Size = new Size(147, 43);
            this.PictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.PictureBox1.TabIndex = 13;
            this.PictureBox1.TabStop = false;
            // 
            // FileToolStripMenuItem1
            // 
            this.FileToolStripMenuItem1.Name = "FileToolStripMenuItem1";
            this.FileToolStripMenuItem1.Size = new Size(40, 22);
            this.FileToolStripMenuItem1.Text = "File";
            // 
            // ImportToolStripMenuItem1
            // 
            this.ImportToolStripMenuItem1.Name = "ImportToolStripMenuItem1";
            this.ImportToolStripMenuItem1.Size = new Size(157, 22);
            this.ImportToolStripMenuItem1.Text = "Import from";
            // 
            // IFIXCSVDatabaseToolStripMenuItem
            // 
            this.IFIXCSVDatabaseToolStripMenuItem.Checked = true;
            this.IFIXCSVDatabaseToolStripMenuItem.CheckState = CheckState.Checked;
            this.IFIXCSVDatabaseToolStripMenuItem.Name = "IFIXCSVDatabaseToolStripMenuItem";
            this.IFIXCSVDatabaseToolStripMenuItem.Size = new Size(225, 22);
            this.IFIXCSVDatabaseToolStripMenuItem.Text = "iFIX CSV Database ";
            // 
            // WonderwareDatabaseToolStripMenuItem
            // 
            this.WonderwareDatabaseToolStripMenuItem.Enabled = false;
            this.WonderwareDatabaseToolStripMenuItem.Name = "WonderwareDatabaseToolStripMenuItem";
            this.WonderwareDatabaseToolStripMenuItem.Size = new Size(225, 22);
            this.WonderwareDatabaseToolStripMenuItem.Text = "Wonderware Database";
            // 
            // SQLServerToolStripMenuItem
            // 
            this.SQLServerToolStripMenuItem.Enabled = false;
            this.SQLServerToolStripMenuItem.Name = "SQLServerToolStripMenuItem";
            this.SQLServerToolStripMenuItem.Size = new Size(225, 22);
            this.SQLServerToolStripMenuItem.Text = "SQL Server";
            // 
            // ExportToToolStripMenuItem
            // 
            this.ExportToToolStripMenuItem.Name = "ExportToToolStripMenuItem";
            this.ExportToToolStripMenuItem.Size = new Size(157, 22);
            this.ExportToToolStripMenuItem.Text = "Export to";
            // 
            // BridgeMasterCSVToolStripMenuItem1
            // 
            this.BridgeMasterCSVToolStripMenuItem1.Checked = true;
            this.BridgeMasterCSVToolStripMenuItem1.CheckState = CheckState.Checked;
            this.BridgeMasterCSVToolStripMenuItem1.Name = "BridgeMasterCSVToolStripMenuItem1";
            this.BridgeMasterCSVToolStripMenuItem1.Size = new Size(192, 22);
            this.BridgeMasterCSVToolStripMenuItem1.Text = "BridgeMaster CSV";
            // 
            // ExitToolStripMenuItem1
            // 
            this.ExitToolStripMenuItem1.Name = "ExitToolStripMenuItem1";
            this.ExitToolStripMenuItem1.Size = new Size(157, 22);
            this.ExitToolStripMenuItem1.Text = "Exit";
            // 
            // IFIXCSVControl1
            // 
            this.IFIXCSVControl1.Location = new Point(0, 37);
            this.IFIXCSVControl1.Margin = new Padding(2);
            this.IFIXCSVControl1.Name = "IFIXCSVControl1";
            this.IFIXCSVControl1.Size = new Size(564, 398);
            this.IFIXCSVControl1.TabIndex = 14;
            // 
            // BMConversionTool
            // 
            this.AutoScaleDimensions = new SizeF(6.0f, 13.0f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(565, 487);
            this.Controls.Add(this.IFIXCSVControl1);
            this.Controls.Add(this.PictureBox1);
            this.Controls.Add(this.MenuStrip1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MainMenuStrip = this.MenuStrip1;
            this.Margin = new Padding(2);
            this.Name = "BMConversionTool";
            this.Text = "BridgeMaster Conversion Tool";
            this.MenuStrip1.ResumeLayout(false);
            this.MenuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.PictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Every control follows the same pattern: a private field named after the property with a
        /// leading underscore, reached only through the property. The attribute links the field to
        /// that property.
        /// </summary>
        [AccessedThroughProperty("MenuStrip1")]
		private MenuStrip _MenuStrip1;

		internal virtual MenuStrip MenuStrip1
		{
			get
			{
				return _MenuStrip1;
			}

			// Synchronized makes the setter take a lock on the form instance, so two assignments
			// to any of these properties cannot run at the same time.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_MenuStrip1 = value;
			}
		}

        [AccessedThroughProperty("FileToolStripMenuItem")]
		private ToolStripMenuItem _FileToolStripMenuItem;

		internal virtual ToolStripMenuItem FileToolStripMenuItem
		{
			get
			{
				return _FileToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_FileToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("ImportToolStripMenuItem")]
		private ToolStripMenuItem _ImportToolStripMenuItem;

		internal virtual ToolStripMenuItem ImportToolStripMenuItem
		{
			get
			{
				return _ImportToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ImportToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("IFIXDatabaseCSVFileToolStripMenuItem")]
		private ToolStripMenuItem _IFIXDatabaseCSVFileToolStripMenuItem;

		internal virtual ToolStripMenuItem IFIXDatabaseCSVFileToolStripMenuItem
		{
			get
			{
				return _IFIXDatabaseCSVFileToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_IFIXDatabaseCSVFileToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("ExitToolStripMenuItem")]
		private ToolStripMenuItem _ExitToolStripMenuItem;

		internal virtual ToolStripMenuItem ExitToolStripMenuItem
		{
			get
			{
				return _ExitToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ExitToolStripMenuItem = value;
			}
		}

        /// <summary>
        /// Same field-and-property pattern as the menu items; the setter stores the label without
        /// attaching handlers.
        /// </summary>
        [AccessedThroughProperty("ToolStripStatusLabel1")]
        private ToolStripStatusLabel _ToolStripStatusLabel1;

        internal virtual ToolStripStatusLabel ToolStripStatusLabel1
        {
            get
            {
                return _ToolStripStatusLabel1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ToolStripStatusLabel1 = value;
            }
        }

        [AccessedThroughProperty("SQLDatabaseToolStripMenuItem")]
		private ToolStripMenuItem _SQLDatabaseToolStripMenuItem;

		internal virtual ToolStripMenuItem SQLDatabaseToolStripMenuItem
		{
			get
			{
				return _SQLDatabaseToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_SQLDatabaseToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("ExportToolStripMenuItem")]
		private ToolStripMenuItem _ExportToolStripMenuItem;

		internal virtual ToolStripMenuItem ExportToolStripMenuItem
		{
			get
			{
				return _ExportToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ExportToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("BridgeMasterCSVToolStripMenuItem")]
		private ToolStripMenuItem _BridgeMasterCSVToolStripMenuItem;

		internal virtual ToolStripMenuItem BridgeMasterCSVToolStripMenuItem
		{
			get
			{
				return _BridgeMasterCSVToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_BridgeMasterCSVToolStripMenuItem = value;
			}
		}

        /// <summary>
        /// Holds the logo image. InitializeComponent loads it from the project resources and
        /// stretches it to 147 by 43.
        /// </summary>
        [AccessedThroughProperty("PictureBox1")]
		private PictureBox _PictureBox1;

		internal virtual PictureBox PictureBox1
		{
			get
			{
				return _PictureBox1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_PictureBox1 = value;
			}
		}

        [AccessedThroughProperty("FileToolStripMenuItem1")]
		private ToolStripMenuItem _FileToolStripMenuItem1;

		internal virtual ToolStripMenuItem FileToolStripMenuItem1
		{
			get
			{
				return _FileToolStripMenuItem1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_FileToolStripMenuItem1 = value;
			}
		}

        [AccessedThroughProperty("ImportToolStripMenuItem1")]
		private ToolStripMenuItem _ImportToolStripMenuItem1;

		internal virtual ToolStripMenuItem ImportToolStripMenuItem1
		{
			get
			{
				return _ImportToolStripMenuItem1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ImportToolStripMenuItem1 = value;
			}
		}

        [AccessedThroughProperty("IFIXCSVDatabaseToolStripMenuItem")]
		private ToolStripMenuItem _IFIXCSVDatabaseToolStripMenuItem;

		internal virtual ToolStripMenuItem IFIXCSVDatabaseToolStripMenuItem
		{
			get
			{
				return _IFIXCSVDatabaseToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_IFIXCSVDatabaseToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("WonderwareDatabaseToolStripMenuItem")]
		private ToolStripMenuItem _WonderwareDatabaseToolStripMenuItem;

		internal virtual ToolStripMenuItem WonderwareDatabaseToolStripMenuItem
		{
			get
			{
				return _WonderwareDatabaseToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_WonderwareDatabaseToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("SQLServerToolStripMenuItem")]
		private ToolStripMenuItem _SQLServerToolStripMenuItem;

		internal virtual ToolStripMenuItem SQLServerToolStripMenuItem
		{
			get
			{
				return _SQLServerToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_SQLServerToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("ExportToToolStripMenuItem")]
		private ToolStripMenuItem _ExportToToolStripMenuItem;

		internal virtual ToolStripMenuItem ExportToToolStripMenuItem
		{
			get
			{
				return _ExportToToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ExportToToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("BridgeMasterCSVToolStripMenuItem1")]
		private ToolStripMenuItem _BridgeMasterCSVToolStripMenuItem1;

		internal virtual ToolStripMenuItem BridgeMasterCSVToolStripMenuItem1
		{
			get
			{
				return _BridgeMasterCSVToolStripMenuItem1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_BridgeMasterCSVToolStripMenuItem1 = value;
			}
		}

        [AccessedThroughProperty("ExitToolStripMenuItem1")]
		private ToolStripMenuItem _ExitToolStripMenuItem1;

		internal virtual ToolStripMenuItem ExitToolStripMenuItem1
		{
			get
			{
				return _ExitToolStripMenuItem1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ExitToolStripMenuItem1 = value;
			}
		}

        [AccessedThroughProperty("FileToolStripMenuItem2")]
		private ToolStripMenuItem _FileToolStripMenuItem2;

		internal virtual ToolStripMenuItem FileToolStripMenuItem2
		{
			get
			{
				return _FileToolStripMenuItem2;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_FileToolStripMenuItem2 = value;
			}
		}

        [AccessedThroughProperty("ImportToolStripMenuItem2")]
		private ToolStripMenuItem _ImportToolStripMenuItem2;

		internal virtual ToolStripMenuItem ImportToolStripMenuItem2
		{
			get
			{
				return _ImportToolStripMenuItem2;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ImportToolStripMenuItem2 = value;
			}
		}

        [AccessedThroughProperty("FromIFIXCSVToolStripMenuItem")]
		private ToolStripMenuItem _FromIFIXCSVToolStripMenuItem;

		internal virtual ToolStripMenuItem FromIFIXCSVToolStripMenuItem
		{
			get
			{
				return _FromIFIXCSVToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_FromIFIXCSVToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("WonderwareDatabaseToolStripMenuItem1")]
		private ToolStripMenuItem _WonderwareDatabaseToolStripMenuItem1;

		internal virtual ToolStripMenuItem WonderwareDatabaseToolStripMenuItem1
		{
			get
			{
				return _WonderwareDatabaseToolStripMenuItem1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_WonderwareDatabaseToolStripMenuItem1 = value;
			}
		}

        [AccessedThroughProperty("SQLServerToolStripMenuItem1")]
		private ToolStripMenuItem _SQLServerToolStripMenuItem1;

		internal virtual ToolStripMenuItem SQLServerToolStripMenuItem1
		{
			get
			{
				return _SQLServerToolStripMenuItem1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_SQLServerToolStripMenuItem1 = value;
			}
		}

        [AccessedThroughProperty("OracleToolStripMenuItem")]
		private ToolStripMenuItem _OracleToolStripMenuItem;

		internal virtual ToolStripMenuItem OracleToolStripMenuItem
		{
			get
			{
				return _OracleToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_OracleToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("ExportToolStripMenuItem1")]
		private ToolStripMenuItem _ExportToolStripMenuItem1;

		internal virtual ToolStripMenuItem ExportToolStripMenuItem1
		{
			get
			{
				return _ExportToolStripMenuItem1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ExportToolStripMenuItem1 = value;
			}
		}

        [AccessedThroughProperty("BridgeMasterCSVToolStripMenuItem2")]
		private ToolStripMenuItem _BridgeMasterCSVToolStripMenuItem2;

		internal virtual ToolStripMenuItem BridgeMasterCSVToolStripMenuItem2
		{
			get
			{
				return _BridgeMasterCSVToolStripMenuItem2;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_BridgeMasterCSVToolStripMenuItem2 = value;
			}
		}

        [AccessedThroughProperty("ExitToolStripMenuItem2")]
		private ToolStripMenuItem _ExitToolStripMenuItem2;

		internal virtual ToolStripMenuItem ExitToolStripMenuItem2
		{
			get
			{
				return _ExitToolStripMenuItem2;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Both the unsubscribe and the subscribe use a delegate for the same method on the
				// same form, so they compare equal and the old item loses exactly the handler it
				// was given.
				EventHandler handler = this.ExitToolStripMenuItem2_Click;
				// Unhooking the previous item first means reassigning the property never leaves
				// Exit wired to two items, or twice to one item. The first assignment from
				// InitializeComponent finds the field null and skips this step.
				if (_ExitToolStripMenuItem2 != null)
				{
					_ExitToolStripMenuItem2.Click -= handler;
				}

				_ExitToolStripMenuItem2 = value;
				// Assigning null leaves no item wired to the handler.
				if (_ExitToolStripMenuItem2 != null)
				{
					_ExitToolStripMenuItem2.Click += handler;
				}
			}
		}

        [AccessedThroughProperty("HelpToolStripMenuItem")]
		private ToolStripMenuItem _HelpToolStripMenuItem;

		internal virtual ToolStripMenuItem HelpToolStripMenuItem
		{
			get
			{
				return _HelpToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_HelpToolStripMenuItem = value;
			}
		}

        [AccessedThroughProperty("AboutToolStripMenuItem")]
		private ToolStripMenuItem _AboutToolStripMenuItem;

		internal virtual ToolStripMenuItem AboutToolStripMenuItem
		{
			get
			{
				return _AboutToolStripMenuItem;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Same wiring as the Exit item. Replacing this property moves the About handler to
				// the new item, and setting it to null detaches it entirely.
				EventHandler handler = this.AboutToolStripMenuItem_Click;
				if (_AboutToolStripMenuItem != null)
				{
					_AboutToolStripMenuItem.Click -= handler;
				}

				_AboutToolStripMenuItem = value;
				if (_AboutToolStripMenuItem != null)
				{
					_AboutToolStripMenuItem.Click += handler;
				}
			}
		}

        [AccessedThroughProperty("IFIXCSVControl1")]
		private iFIXCSVControl _IFIXCSVControl1;

		/// <summary>
		/// Plain setter with no event wiring. The form subscribes to nothing on this control, so
		/// any work it does is handled inside the control itself.
		/// </summary>
		internal virtual iFIXCSVControl IFIXCSVControl1
		{
			get
			{
				return _IFIXCSVControl1;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_IFIXCSVControl1 = value;
			}
		}
	}
}
