/*
 * Dialog that lets the user choose which Column values an export includes, by moving them between
 * an available list and a chosen list. SetDefault and the All radio button rebuild both lists from
 * every Column value, then drop the columns that don't apply in the current mode; PushChoice moves
 * a column to the chosen side and DeleteChoice removes it from both sides. The bBridging flag
 * picks between the bridging and regular column sets, and the regular-items checkbox flips it and
 * drives the source and destination flags. On Save the chosen list is copied to ChosenFields,
 * which stays public for the caller along with bBridging, bSource and bDestsination.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources;
using static Resources.InterProcess.Excelxml.ExcelColumns;

namespace OPCExpert
{
	public class ExportForm : Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button btn_Right;
		/// <summary>
		/// The designer sets this list to Sorted, so a column moved back here appears in text order
		/// rather than at the end.
		/// </summary>
		private System.Windows.Forms.ListBox lb_ItemAttributes;
		private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label10;
		/// <summary>
		/// This list is not sorted, so its order is the order columns were added, and that order is
		/// what ends up in ChosenFields.
		/// </summary>
		private System.Windows.Forms.ListBox lb_ChosenAttributes;
		private System.Windows.Forms.Button btn_Left;
		private System.Windows.Forms.RadioButton r_btnDefault;
		private System.Windows.Forms.RadioButton r_btnAll;
		private System.Windows.Forms.RadioButton r_btnCustom;

        /// <summary>
        /// Read only by SetDefault, which adds SourceDataType when MQTT items (bridging) or MQTT or
        /// REST API items (regular) are present; when null, that step is skipped.
        /// </summary>
        public List<EItem> InputResources { get; set; }
        /// <summary>
        /// Stays empty until Save, which replaces the list rather than appending to it.
        /// </summary>
        public List<Column> ChosenFields = new List<Column>();
		/// <summary>
		/// True selects the bridging column set; the regular-items checkbox sets it to false.
		/// </summary>
		public bool bBridging = false;
		private CheckBox cb_ExportasRegularItems;
		private CheckBox cb_Source;
		private CheckBox cb_Destination;
		private GroupBox groupBox1;
        private GroupBox groupBox2;
        /// <summary>
        /// Mirrors cb_Source through its CheckedChanged handler, just as bDestsination mirrors
        /// cb_Destination.
        /// </summary>
        public bool bSource = false;
		public bool bDestsination = false;

        private System.ComponentModel.IContainer components = null;

        public ExportForm(bool Bridging)
        {
            this.InitializeComponent();
            this.bBridging = Bridging;
            if (this.bBridging)
            {
                this.cb_ExportasRegularItems.Visible = true;
                // Checking and then unchecking fires the CheckedChanged handler twice. The first
                // pass checks Source and Destination, which makes bSource and bDestsination true.
                // The second sets bBridging back to true, fills the lists with the bridging
                // defaults and disables both checkboxes while leaving them checked.
                this.cb_ExportasRegularItems.Checked = true;
                this.cb_ExportasRegularItems.Checked = false;
                this.groupBox1.Visible = true;
            }
            else
            {
                // In this case the constructor does not fill the lists; they stay empty until
                // SetDefault or a radio button handler runs.
                this.cb_ExportasRegularItems.Visible = false;
                this.groupBox1.Visible = false;
            }
        }

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Cast keeps the chosen list's displayed order, so the export columns follow the order
			// in which they were chosen.
			this.ChosenFields = this.lb_ChosenAttributes.Items.Cast<Column>().ToList();
            // Setting DialogResult closes a modally shown form and returns OK to ShowDialog.
            this.DialogResult = DialogResult.OK;		
		}

		public void SetDefault()
		{
            // BeginUpdate suppresses repainting during the many adds and removes; each call is
            // paired with an EndUpdate at the end of the method.
            this.lb_ChosenAttributes.BeginUpdate();
            this.lb_ItemAttributes.BeginUpdate();
            this.lb_ItemAttributes.Items.Clear();
            this.lb_ChosenAttributes.Items.Clear();

            // Every column starts on the available side so that the PushChoice calls below have
            // something to move.
            foreach (var c in this.GetDataSourceTypes())
            {
                this.lb_ItemAttributes.Items.Add(c);
            }
            if (this.bBridging)
            {
                this.PushChoice(Column.SourceComputer);
                this.PushChoice(Column.SourceProgID);
                this.PushChoice(Column.SourceAppID);
                this.PushChoice(Column.SourceItemID);
                this.PushChoice(Column.SourceItemName);
                this.PushChoice(Column.SourceServerType);
                if (this.InputResources != null && this.InputResources.Where(i => i is MqttItem).Any())
                {
                    this.PushChoice(Column.SourceDataType);
                }
                this.PushChoice(Column.DestinationComputer);
                this.PushChoice(Column.DestinationProgID);
                this.PushChoice(Column.DestinationAppID);
                this.PushChoice(Column.DestinationItemID);
                this.PushChoice(Column.DestinationItemName);
                this.PushChoice(Column.DestinationServerType);
                // DeleteChoice removes these from both lists, so they can be neither chosen nor
                // offered in bridging mode.
                this.DeleteChoice(Column.ModbusAddress);
                this.DeleteChoice(Column.ModbusBackendInterfacee);
                this.DeleteChoice(Column.Port);
                this.DeleteChoice(Column.SourceMaxAge);
                this.DeleteChoice(Column.SourceServerIdentifier);
                this.DeleteChoice(Column.DestinationServerIdentifier);
            }
            else
            {
                this.PushChoice(Column.SourceComputer);
                this.PushChoice(Column.SourceServerIdentifier);
                this.PushChoice(Column.SourceServerAlias);
                this.PushChoice(Column.SourceItemID);
                this.PushChoice(Column.SourceAppID);
                this.PushChoice(Column.SourceServerType);
                this.PushChoice(Column.SourceItemName);
                this.PushChoice(Column.SourceItemLocation);
                this.PushChoice(Column.SourceDataType);
                this.PushChoice(Column.UpdateRate);
                if (this.InputResources != null && this.InputResources.Any(i => i is MqttItem || i is RestApiItem))
                {
                    this.PushChoice(Column.SourceDataType);
                }

                this.DeleteChoice(Column.DestinationAppID);
                this.DeleteChoice(Column.DestinationComputer);
                this.DeleteChoice(Column.DestinationServerType);
                this.DeleteChoice(Column.DestinationItemName);
                this.DeleteChoice(Column.DestinationItemAlias);
                this.DeleteChoice(Column.DestinationItemID);
                this.DeleteChoice(Column.DestinationItemLocation);
                this.DeleteChoice(Column.DestinationDataType);
                this.DeleteChoice(Column.DestinationProgID);
                this.DeleteChoice(Column.DestinationServerAlias);
                this.DeleteChoice(Column.DestinationServerIdentifier);
                this.DeleteChoice(Column.CalculationName);
                this.DeleteChoice(Column.Expression);
                this.DeleteChoice(Column.InputItem);
            }

            // These columns are removed in both modes.
            this.DeleteChoice(Column.Query);
            this.DeleteChoice(Column.TableName);
            this.DeleteChoice(Column.Unknown);
            this.DeleteChoice(Column.Empty);
            this.DeleteChoice(Column.SubscriptionState);
            this.DeleteChoice(Column.ServerState);
            this.DeleteChoice(Column.DestinationMaxAge);
            // Setting index 0 needs each list to hold at least one item; on an empty list it
            // throws ArgumentOutOfRangeException.
            this.lb_ItemAttributes.SelectedIndex = 0;
            this.lb_ChosenAttributes.SelectedIndex = 0;
            this.lb_ChosenAttributes.EndUpdate();
            this.lb_ItemAttributes.EndUpdate();
		}

        /// <summary>
        /// Removes the column from whichever list holds it, so it disappears from the dialog
        /// entirely.
        /// </summary>
        private void DeleteChoice(Column c)
        {
            if (this.lb_ItemAttributes.Items.Contains(c))
                this.lb_ItemAttributes.Items.Remove(c);
            if (this.lb_ChosenAttributes.Items.Contains(c))
                this.lb_ChosenAttributes.Items.Remove(c);
        }

        private void PushChoice(Column c)
        {
            // The enum's numeric value is used as the selection index in the sorted available list
            // and is clamped by SetItemAttributesIndex; for example, value 30 in a list of 25
            // items selects index 24.
            var pos = (int)c;
            // A column that is already chosen is not added a second time, but the selection is
            // still reset.
            if (!this.lb_ChosenAttributes.Items.Contains(c))
            {
                this.lb_ChosenAttributes.Items.Add(c);
                this.lb_ItemAttributes.Items.Remove(c);
            }
            this.SetItemAttributesIndex(pos);
            
        }

		private void ExportForm_Load(object sender, EventArgs e)
		{
			this.CenterToParent();
		}

		public List<Column> GetDataSourceTypes()
		{
            // Enum.GetValues returns the values ordered by their underlying numbers.
            return Enum.GetValues(typeof(Column)).Cast<Column>().ToList();
		}

		private void btn_Right_Click(object sender, EventArgs e)
		{
			if(lb_ItemAttributes.SelectedItem != null)
			{
                // Checking Custom unchecks the other radio buttons in groupBox2. Their handlers
                // act only when they become checked, so this does not rebuild the lists.
                r_btnCustom.Checked = true;
                // The index is taken before removal so that the item that slides into the same
                // slot gets selected. Removing index 3 of 10 selects the former index 4; removing
                // index 9 of 10 clamps to 8.
                var basePos = this.lb_ItemAttributes.SelectedIndex;
				if(!lb_ChosenAttributes.Items.Contains(lb_ItemAttributes.SelectedItem))
				{
					lb_ChosenAttributes.Items.Add(lb_ItemAttributes.SelectedItem);
					lb_ItemAttributes.Items.Remove(lb_ItemAttributes.SelectedItem);
				}
                this.SetItemAttributesIndex(basePos); 
			}
		}

		private void btn_Left_Click(object sender, EventArgs e)
		{
			if(lb_ChosenAttributes.SelectedItem != null)
			{
				var basePos = this.lb_ChosenAttributes.SelectedIndex;
                // Because the available list is sorted, the returned column lands in its
                // text-order position.
                lb_ItemAttributes.Items.Add(this.lb_ChosenAttributes.SelectedItem);
					lb_ChosenAttributes.Items.Remove(lb_ChosenAttributes.SelectedItem);
                    r_btnCustom.Checked = true;
					this.SetChosenAttributesIndex(basePos);
			}
		}

        /// <summary>
        /// Clamps the index to the last item; when the list is empty, the selection is left alone.
        /// </summary>
        private void SetItemAttributesIndex(int iIndex)
        {
            if (this.lb_ItemAttributes.Items.Count > 0)
            {
                if (this.lb_ItemAttributes.Items.Count <= iIndex)
                    iIndex = this.lb_ItemAttributes.Items.Count - 1;
                this.lb_ItemAttributes.SelectedIndex = iIndex;
            }
        }

        private void SetChosenAttributesIndex(int iIndex)
        {
            if (this.lb_ChosenAttributes.Items.Count > 0)
            {
                if (this.lb_ChosenAttributes.Items.Count <= iIndex)
                    iIndex = this.lb_ChosenAttributes.Items.Count - 1;
                this.lb_ChosenAttributes.SelectedIndex = iIndex;
            }
        }

		private void button2_Click(object sender, System.EventArgs e)
		{
			// Cancelling leaves ChosenFields as it was.
			this.DialogResult = DialogResult.Cancel;
		}

		private void cb_ExportasRegularItems_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.cb_ExportasRegularItems.Checked)
			{
				this.cb_Source.Enabled = true;
				this.cb_Destination.Enabled = true;
				this.cb_Source.Checked = true;
				this.cb_Destination.Checked = true;
				// bBridging must be updated before SetDefault, because SetDefault reads it to pick
				// the column set.
				this.bBridging = false;
                // The lists are reset to the defaults even when All or Custom is selected; the
                // radio buttons are not changed.
                this.SetDefault();
            }
			else
			{
                this.bBridging = true;
                this.SetDefault();
                 // The disabled checkboxes keep their checked state, so bSource and bDestsination
                 // keep their last values.
                 this.cb_Source.Enabled = false;
                 this.cb_Destination.Enabled = false;
             }
		}

        private void r_btnDefault_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking also raises this event, so the lists are rebuilt only when Default
            // becomes the checked button.
            if (this.r_btnDefault.Checked)
                this.SetDefault();
        }

        /// <summary>
        /// Custom mode leaves the lists exactly as the user arranged them.
        /// </summary>
        private void r_btnCustom_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void r_btnAll_CheckedChanged(object sender, EventArgs e)
        {
            // Here every column goes straight to the chosen side, so the available list ends up
            // empty.
            if (this.r_btnAll.Checked)
            {
                this.lb_ChosenAttributes.BeginUpdate();
                this.lb_ItemAttributes.BeginUpdate();
                this.lb_ItemAttributes.Items.Clear();
                this.lb_ChosenAttributes.Items.Clear();

                foreach (var c  in this.GetDataSourceTypes())
                {
                    this.lb_ChosenAttributes.Items.Add(c);
                }
                // Regular mode drops the destination and calculation columns; bridging mode drops
                // the Modbus, port, max-age and identifier columns.
                if (!this.bBridging)
                {
                    this.DeleteChoice(Column.DestinationAppID);
                    this.DeleteChoice(Column.DestinationComputer);
                    this.DeleteChoice(Column.DestinationServerType);
                    this.DeleteChoice(Column.DestinationItemName);
                    this.DeleteChoice(Column.DestinationItemAlias);
                    this.DeleteChoice(Column.DestinationItemID);
                    this.DeleteChoice(Column.DestinationItemLocation);
                    this.DeleteChoice(Column.DestinationDataType);
                    this.DeleteChoice(Column.DestinationProgID);
                    this.DeleteChoice(Column.DestinationServerAlias);
                    this.DeleteChoice(Column.CalculationName);
                    this.DeleteChoice(Column.Expression);
                    this.DeleteChoice(Column.InputItem);
                }
                else
                {
                    this.DeleteChoice(Column.ModbusAddress);
                    this.DeleteChoice(Column.ModbusBackendInterfacee);
                    this.DeleteChoice(Column.Port);
                    this.DeleteChoice(Column.SourceMaxAge);
                    this.DeleteChoice(Column.SourceServerIdentifier);
                    this.DeleteChoice(Column.DestinationServerIdentifier);
                }
                this.DeleteChoice(Column.Query);
                this.DeleteChoice(Column.TableName);
                this.DeleteChoice(Column.Unknown);
                this.DeleteChoice(Column.Empty);
                this.DeleteChoice(Column.SubscriptionState);
                this.DeleteChoice(Column.ServerState);
                this.DeleteChoice(Column.DestinationMaxAge);
                // Unlike SetDefault, no selection is set here, which avoids indexing into the
                // empty available list.
                this.lb_ChosenAttributes.EndUpdate();
                this.lb_ItemAttributes.EndUpdate();                

            }
        }
		private void cb_Source_CheckedChanged(object sender, System.EventArgs e)
		{
			this.bSource = this.cb_Source.Checked;
		}

        private void cb_Destination_CheckedChanged(object sender, EventArgs e)
        {
            this.bDestsination = this.cb_Destination.Checked;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on explicit disposal, not when called from a finalizer.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportForm));
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.btn_Right = new System.Windows.Forms.Button();
            this.lb_ItemAttributes = new System.Windows.Forms.ListBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.lb_ChosenAttributes = new System.Windows.Forms.ListBox();
            this.btn_Left = new System.Windows.Forms.Button();
            this.r_btnDefault = new System.Windows.Forms.RadioButton();
            this.r_btnAll = new System.Windows.Forms.RadioButton();
            this.r_btnCustom = new System.Windows.Forms.RadioButton();
            this.cb_ExportasRegularItems = new System.Windows.Forms.CheckBox();
            this.cb_Source = new System.Windows.Forms.CheckBox();
            this.cb_Destination = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(266, 309);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 12;
            this.button1.Text = "&Save";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(347, 309);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 13;
            this.button2.Text = "&Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // btn_Right
            // 
            this.btn_Right.BackgroundImage = global::OPCExpert.Properties.Resources.right;
            this.btn_Right.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Right.Font = new System.Drawing.Font("Wingdings 3", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.btn_Right.Location = new System.Drawing.Point(202, 139);
            this.btn_Right.Name = "btn_Right";
            this.btn_Right.Size = new System.Drawing.Size(32, 31);
            this.btn_Right.TabIndex = 5;
            this.btn_Right.UseVisualStyleBackColor = true;
            this.btn_Right.Click += new System.EventHandler(this.btn_Right_Click);
            // 
            // lb_ItemAttributes
            // 
            this.lb_ItemAttributes.FormattingEnabled = true;
            this.lb_ItemAttributes.Location = new System.Drawing.Point(14, 68);
            this.lb_ItemAttributes.Name = "lb_ItemAttributes";
            this.lb_ItemAttributes.Size = new System.Drawing.Size(180, 212);
            this.lb_ItemAttributes.Sorted = true;
            this.lb_ItemAttributes.TabIndex = 4;


            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(239, 52);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(90, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "Chosen Attributes";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(11, 51);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(120, 13);
            this.label10.TabIndex = 3;
            this.label10.Text = "Available Item Attributes";
            // 
            // lb_ChosenAttributes
            // 
            this.lb_ChosenAttributes.FormattingEnabled = true;
            this.lb_ChosenAttributes.Location = new System.Drawing.Point(242, 68);
            this.lb_ChosenAttributes.Name = "lb_ChosenAttributes";
            this.lb_ChosenAttributes.Size = new System.Drawing.Size(180, 212);
            this.lb_ChosenAttributes.TabIndex = 7;
            // 
            // btn_Left
            // 
            this.btn_Left.BackgroundImage = global::OPCExpert.Properties.Resources.left;
            this.btn_Left.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Left.Font = new System.Drawing.Font("Wingdings 3", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.btn_Left.Location = new System.Drawing.Point(202, 176);
            this.btn_Left.Name = "btn_Left";
            this.btn_Left.Size = new System.Drawing.Size(32, 32);
            this.btn_Left.TabIndex = 6;
            this.btn_Left.UseVisualStyleBackColor = true;
            this.btn_Left.Click += new System.EventHandler(this.btn_Left_Click);
            // 
            // r_btnDefault
            // 
            this.r_btnDefault.AutoSize = true;
            this.r_btnDefault.Checked = true;
            this.r_btnDefault.Location = new System.Drawing.Point(8, 17);
            this.r_btnDefault.Name = "r_btnDefault";
            this.r_btnDefault.Size = new System.Drawing.Size(59, 17);
            this.r_btnDefault.TabIndex = 1;
            this.r_btnDefault.TabStop = true;
            this.r_btnDefault.Text = "&Default";
            this.r_btnDefault.UseVisualStyleBackColor = true;
            this.r_btnDefault.CheckedChanged += new System.EventHandler(this.r_btnDefault_CheckedChanged);
            // 
            // r_btnAll
            // 
            this.r_btnAll.AutoSize = true;
            this.r_btnAll.Location = new System.Drawing.Point(139, 17);
            this.r_btnAll.Name = "r_btnAll";
            this.r_btnAll.Size = new System.Drawing.Size(36, 17);
            this.r_btnAll.TabIndex = 3;
            this.r_btnAll.TabStop = true;
            this.r_btnAll.Text = "&All";
            this.r_btnAll.UseVisualStyleBackColor = true;
            this.r_btnAll.CheckedChanged += new System.EventHandler(this.r_btnAll_CheckedChanged);
            // 
            // r_btnCustom
            // 
            this.r_btnCustom.AutoSize = true;
            this.r_btnCustom.Location = new System.Drawing.Point(73, 17);
            this.r_btnCustom.Name = "r_btnCustom";
            this.r_btnCustom.Size = new System.Drawing.Size(60, 17);
            this.r_btnCustom.TabIndex = 2;
            this.r_btnCustom.TabStop = true;
            this.r_btnCustom.Text = "C&ustom";
            this.r_btnCustom.UseVisualStyleBackColor = true;
            this.r_btnCustom.CheckedChanged += new System.EventHandler(this.r_btnCustom_CheckedChanged);
            // 
            // cb_ExportasRegularItems
            // 
            this.cb_ExportasRegularItems.AutoSize = true;
            this.cb_ExportasRegularItems.Location = new System.Drawing.Point(20, 285);
            this.cb_ExportasRegularItems.Name = "cb_ExportasRegularItems";
            this.cb_ExportasRegularItems.Size = new System.Drawing.Size(169, 17);
            this.cb_ExportasRegularItems.TabIndex = 8;
            this.cb_ExportasRegularItems.Text = "Export bridges as regular items";
            this.cb_ExportasRegularItems.UseVisualStyleBackColor = true;
            this.cb_ExportasRegularItems.CheckedChanged += new System.EventHandler(this.cb_ExportasRegularItems_CheckedChanged);
            // 
            // cb_Source
            // 
            this.cb_Source.AutoSize = true;
            this.cb_Source.Location = new System.Drawing.Point(28, 21);
            this.cb_Source.Name = "cb_Source";
            this.cb_Source.Size = new System.Drawing.Size(60, 17);
            this.cb_Source.TabIndex = 10;
            this.cb_Source.Text = "&Source";
            this.cb_Source.UseVisualStyleBackColor = true;
            this.cb_Source.CheckedChanged += new System.EventHandler(this.cb_Source_CheckedChanged);
            // 
            // cb_Destination
            // 
            this.cb_Destination.AutoSize = true;
            this.cb_Destination.Location = new System.Drawing.Point(94, 21);
            this.cb_Destination.Name = "cb_Destination";
            this.cb_Destination.Size = new System.Drawing.Size(79, 17);
            this.cb_Destination.TabIndex = 11;
            this.cb_Destination.Text = "&Destination";
            this.cb_Destination.UseVisualStyleBackColor = true;
            this.cb_Destination.CheckedChanged += new System.EventHandler(this.cb_Destination_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cb_Destination);
            this.groupBox1.Controls.Add(this.cb_Source);
            this.groupBox1.Location = new System.Drawing.Point(14, 286);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(180, 46);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.r_btnDefault);
            this.groupBox2.Controls.Add(this.r_btnCustom);
            this.groupBox2.Controls.Add(this.r_btnAll);
            this.groupBox2.Location = new System.Drawing.Point(12, 2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(182, 46);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Shown Item Attributes";
            // 
            // ExportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 344);
            this.Controls.Add(this.cb_ExportasRegularItems);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btn_Left);
            this.Controls.Add(this.btn_Right);
            this.Controls.Add(this.lb_ItemAttributes);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.lb_ChosenAttributes);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportForm";
            this.Text = "Export Items";
            this.Load += new System.EventHandler(this.ExportForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion
    }
}
