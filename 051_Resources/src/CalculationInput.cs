/*
 * Shows a modal dialog where the user sets how a historical item is calculated: an aggregate
 * offered by the item's HDA server, a timespan length, and how long ago that span ends. Whenever
 * any of these choices changes, a plain-English description of the query is rebuilt in a label.
 * Load picks default units before the form is shown. On OK, both durations are turned into
 * TimeSpan values counted back from the current time, and they are written with the chosen
 * aggregate onto the item; Cancel writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Opc.Hda;

namespace Resources
{
    public class CalculationInput : Form
    {
        /// <summary>The time units in the order of the two time-frame lists.</summary>
        private enum TimeFrameSetting { Seconds, Minutes, Hours, Days, Months, Years }

        /// <summary>
        /// Fills the aggregate list from the item's server and stores the item that OK will update;
        /// the time-unit lists are given defaults later, in Load.
        /// </summary>
        public CalculationInput(EItem Item)
        {
            InitializeComponent();

            // The item's server is expected to wrap an Opc.Hda.Server, whose Aggregates are the
            // calculations this server supports.
            var aggregates = (Item.Server.Pointer as Opc.Hda.Server).Aggregates;
            // Removes the placeholder strings the designer put in the list, so only Aggregate
            // objects can be selected and cast back on OK.
            cb_Calculations.Items.Clear();
            foreach (Aggregate a in aggregates)
            {
                cb_Calculations.Items.Add(a);
                if (a.ID == Opc.Hda.AggregateID.INTERPOLATIVE)
                {
                    // Interpolative is preferred. Selecting it raises SelectedIndexChanged, which
                    // runs SetText while the unit lists are still empty, so only the first part of
                    // the query text is written.
                    cb_Calculations.SelectedItem = a;
                }
            }

            // Falls back to the first aggregate when the server offers none with the interpolative
            // ID; an empty server list leaves nothing selected.
            if (cb_Calculations.Items.Count > 0)
            {
                if (cb_Calculations.SelectedItem == null)
                {
                    cb_Calculations.SelectedIndex = 0;
                }
            }
            m_Item = Item;
            this.Text = Item.BrowsePath;
        }
        /// <summary>
        /// The item whose calculated settings are written when OK is clicked; OK treats it as an
        /// HDAItem.
        /// </summary>
        EItem m_Item;
        private Button button2;
        private Button button1;
        private ComboBox cb_Calculations;
        private Label label7;
        private NumericUpDown nup_TimeSpanSetNumber;
        private ComboBox cb_TimeSpanFrameChoice;
        private Label label1;
        private NumericUpDown nup_EndingSetNumber;
        private ComboBox cb_EndingTimeFrameChoice;
        private Label label4;
        private Label label3;
        private Label label2;
        private Label lb_Query;
        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.cb_Calculations = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.nup_TimeSpanSetNumber = new System.Windows.Forms.NumericUpDown();
            this.cb_TimeSpanFrameChoice = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.nup_EndingSetNumber = new System.Windows.Forms.NumericUpDown();
            this.cb_EndingTimeFrameChoice = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lb_Query = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nup_TimeSpanSetNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nup_EndingSetNumber)).BeginInit();
            this.SuspendLayout();
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(95, 154);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 5;
            this.button2.Text = "&OK";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(176, 154);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "&Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // cb_Calculations
            // 
            this.cb_Calculations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Calculations.FormattingEnabled = true;
            this.cb_Calculations.Items.AddRange(new object[] {
            "Average",
            "Maximum",
            "Minimum",
            "None"});
            this.cb_Calculations.Location = new System.Drawing.Point(77, 6);
            this.cb_Calculations.Name = "cb_Calculations";
            this.cb_Calculations.Size = new System.Drawing.Size(173, 21);
            this.cb_Calculations.TabIndex = 0;
            this.cb_Calculations.SelectedIndexChanged += new System.EventHandler(this.cb_Calculations_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 9);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(67, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Calculations:";
            // 
            // nup_TimeSpanSetNumber
            // 
            this.nup_TimeSpanSetNumber.Location = new System.Drawing.Point(77, 40);
            this.nup_TimeSpanSetNumber.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nup_TimeSpanSetNumber.Name = "nup_TimeSpanSetNumber";
            this.nup_TimeSpanSetNumber.Size = new System.Drawing.Size(53, 20);
            this.nup_TimeSpanSetNumber.TabIndex = 1;
            this.nup_TimeSpanSetNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nup_TimeSpanSetNumber.ValueChanged += new System.EventHandler(this.nup_TimeSpanSetNumber_ValueChanged);
            // 
            // cb_TimeSpanFrameChoice
            // 
            this.cb_TimeSpanFrameChoice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_TimeSpanFrameChoice.FormattingEnabled = true;
            this.cb_TimeSpanFrameChoice.Items.AddRange(new object[] {
            "Seconds",
            "Minutes",
            "Hours",
            "Days",
            "Months",
            "Years"});
            this.cb_TimeSpanFrameChoice.Location = new System.Drawing.Point(140, 40);
            this.cb_TimeSpanFrameChoice.Name = "cb_TimeSpanFrameChoice";
            this.cb_TimeSpanFrameChoice.Size = new System.Drawing.Size(110, 21);
            this.cb_TimeSpanFrameChoice.TabIndex = 2;
            this.cb_TimeSpanFrameChoice.SelectedIndexChanged += new System.EventHandler(this.cb_TimeSpanFrameChoice_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 22;
            this.label1.Text = "Timespan:";
            // 
            // nup_EndingSetNumber
            // 
            this.nup_EndingSetNumber.Location = new System.Drawing.Point(77, 74);
            this.nup_EndingSetNumber.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nup_EndingSetNumber.Name = "nup_EndingSetNumber";
            this.nup_EndingSetNumber.Size = new System.Drawing.Size(53, 20);
            this.nup_EndingSetNumber.TabIndex = 3;
            this.nup_EndingSetNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nup_EndingSetNumber.ValueChanged += new System.EventHandler(this.nup_EndingSetNumber_ValueChanged);
            // 
            // cb_EndingTimeFrameChoice
            // 
            this.cb_EndingTimeFrameChoice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_EndingTimeFrameChoice.FormattingEnabled = true;
            this.cb_EndingTimeFrameChoice.Items.AddRange(new object[] {
            "Seconds",
            "Minutes",
            "Hours",
            "Days",
            "Months",
            "Years"});
            this.cb_EndingTimeFrameChoice.Location = new System.Drawing.Point(140, 74);
            this.cb_EndingTimeFrameChoice.Name = "cb_EndingTimeFrameChoice";
            this.cb_EndingTimeFrameChoice.Size = new System.Drawing.Size(110, 21);
            this.cb_EndingTimeFrameChoice.TabIndex = 4;
            this.cb_EndingTimeFrameChoice.SelectedIndexChanged += new System.EventHandler(this.cb_EndingTimeFrameChoice_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 76);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 27;
            this.label4.Text = "Ending:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(256, 76);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(25, 13);
            this.label3.TabIndex = 29;
            this.label3.Text = "ago";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 106);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 30;
            this.label2.Text = "Query:";
            // 
            // lb_Query
            // 
            this.lb_Query.Location = new System.Drawing.Point(77, 106);
            this.lb_Query.Name = "lb_Query";
            this.lb_Query.Size = new System.Drawing.Size(172, 45);
            this.lb_Query.TabIndex = 31;
            // 
            // CalculationInput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(287, 179);
            this.Controls.Add(this.lb_Query);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.nup_EndingSetNumber);
            this.Controls.Add(this.cb_EndingTimeFrameChoice);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cb_Calculations);
            this.Controls.Add(this.nup_TimeSpanSetNumber);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cb_TimeSpanFrameChoice);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CalculationInput";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "HDA Item Settings";
            this.Load += new System.EventHandler(this.CalculationInput_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nup_TimeSpanSetNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nup_EndingSetNumber)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Defaults both unit lists to Minutes only if nothing is selected yet. Each assignment
        /// raises SelectedIndexChanged, so SetText fills the query label before the form appears.
        /// </summary>
        private void CalculationInput_Load(object sender, EventArgs e)
        {
            if (cb_TimeSpanFrameChoice.SelectedIndex == -1) cb_TimeSpanFrameChoice.SelectedIndex = (int)TimeFrameSetting.Minutes;
            if (cb_EndingTimeFrameChoice.SelectedIndex == -1) cb_EndingTimeFrameChoice.SelectedIndex = (int)TimeFrameSetting.Minutes;
        }

        /// <summary>
        /// Steps back from a single captured "now" by each amount and unit. The difference from now
        /// gives a positive TimeSpan, so calendar units give their real length: 1 Month back from
        /// 31 March lands on 28 or 29 February.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // Both offsets use this one instant, so the two spans are measured from the same point
            // and clock movement during the handler cannot skew them.
            DateTime nowTime = DateTime.Now;
            DateTime TimeSpanTime = nowTime;
            DateTime EndingTimeTime = nowTime;
            // If the index matches no unit, TimeSpanTime stays at now and the timespan comes out
            // as zero.
            switch (cb_TimeSpanFrameChoice.SelectedIndex)
            {
                case (int)TimeFrameSetting.Seconds:
                    // The decimal control value is cast to int and negated to step backwards, e.g.
                    // 90 with Seconds gives now minus 90 s.
                    TimeSpanTime = TimeSpanTime.AddSeconds(-(int)nup_TimeSpanSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Minutes:
                    TimeSpanTime = TimeSpanTime.AddMinutes(-(int)nup_TimeSpanSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Hours:
                    TimeSpanTime = TimeSpanTime.AddHours(-(int)nup_TimeSpanSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Days:
                    TimeSpanTime = TimeSpanTime.AddDays(-(int)nup_TimeSpanSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Months:
                    TimeSpanTime = TimeSpanTime.AddMonths(-(int)nup_TimeSpanSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Years:
                    TimeSpanTime = TimeSpanTime.AddYears(-(int)nup_TimeSpanSetNumber.Value);
                    break;

            }
            switch (cb_EndingTimeFrameChoice.SelectedIndex)
            {
                case (int)TimeFrameSetting.Seconds:
                    EndingTimeTime = EndingTimeTime.AddSeconds(-(int)nup_EndingSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Minutes:
                    EndingTimeTime = EndingTimeTime.AddMinutes(-(int)nup_EndingSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Hours:
                    EndingTimeTime = EndingTimeTime.AddHours(-(int)nup_EndingSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Days:
                    EndingTimeTime = EndingTimeTime.AddDays(-(int)nup_EndingSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Months:
                    EndingTimeTime = EndingTimeTime.AddMonths(-(int)nup_EndingSetNumber.Value);
                    break;
                case (int)TimeFrameSetting.Years:
                    EndingTimeTime = EndingTimeTime.AddYears(-(int)nup_EndingSetNumber.Value);
                    break;
            }
            // Example: 2 Hours for the span and 30 Minutes for the end give ts = 02:00:00 and es =
            // 00:30:00.
            TimeSpan ts = nowTime - TimeSpanTime;
            TimeSpan es = nowTime - EndingTimeTime;
            (m_Item as HDAItem).CalculatedEndAt = es;
            (m_Item as HDAItem).CalculatedTimespan = ts;
            (m_Item as HDAItem).CalculatedAggregate = cb_Calculations.SelectedItem as Aggregate;
            // Setting DialogResult on a form shown with ShowDialog closes it, and the caller sees
            // OK.
            this.DialogResult = DialogResult.OK;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Closes a modal form as Cancel and leaves the item unchanged.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Rebuilds the query label from every control. Example: 5 Minutes ending 1 Hours gives
        /// "Give me the &lt;aggregate&gt; value for the 5-minute period ending 1 hour ago". A zero
        /// timespan gives "for the instant at …", and a zero ending gives "now".
        /// </summary>
        private void SetText()
        {
            this.lb_Query.Text = "Give me the " + this.cb_Calculations.SelectedItem.ToString() + " value ";
            // While either unit list has no selection, as happens during construction, only the
            // aggregate part of the sentence is shown.
            if (this.cb_TimeSpanFrameChoice.SelectedItem != null && this.cb_EndingTimeFrameChoice.SelectedItem != null)
            {
                string TimeSpanFrameText = this.cb_TimeSpanFrameChoice.SelectedItem.ToString().ToLower();
                string EndingFrameText = this.cb_EndingTimeFrameChoice.SelectedItem.ToString().ToLower();
                // The span unit always loses its trailing "s", because it is used as an adjective
                // in "5-minute".
                TimeSpanFrameText = TimeSpanFrameText.Remove(TimeSpanFrameText.Length - 1, 1);
                // The ending unit is made singular only for a count of exactly 1, so "1 hour ago"
                // but "2 hours ago".
                if (this.nup_EndingSetNumber.Value == 1)
                    EndingFrameText = EndingFrameText.Remove(EndingFrameText.Length - 1, 1);
                if (this.nup_TimeSpanSetNumber.Value > 0)
                {
                    this.lb_Query.Text += "for the " + this.nup_TimeSpanSetNumber.Value.ToString() + "-" + TimeSpanFrameText + " period ending ";
                    if (this.nup_EndingSetNumber.Value > 0)
                    {
                        this.lb_Query.Text += this.nup_EndingSetNumber.Value.ToString() + " " + EndingFrameText + " ago";
                    }
                    else
                        this.lb_Query.Text += "now";
                }
                else
                {
                    if (this.nup_EndingSetNumber.Value > 0)
                    {
                        this.lb_Query.Text += "for the instant at " + this.nup_EndingSetNumber.Value.ToString() + " " + EndingFrameText + " ago";
                    }
                    else
                        this.lb_Query.Text += "now";
                }
            }
        }

        /// <summary>
        /// Each of these handlers refreshes the query text, so the label follows every edit to any
        /// of the five inputs.
        /// </summary>
        private void cb_TimeSpanFrameChoice_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetText();
        }

        private void cb_EndingTimeFrameChoice_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetText();
        }

        private void nup_TimeSpanSetNumber_ValueChanged(object sender, EventArgs e)
        {
            SetText();
        }

        private void nup_EndingSetNumber_ValueChanged(object sender, EventArgs e)
        {
            SetText();
        }

        private void cb_Calculations_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetText();
        }
    }
}
