/*
 * Lets the user build SQL read and write queries for an item by picking a table and its columns
 * from a database. One constructor takes a database and fills the table list from
 * INFORMATION_SCHEMA; the other takes an existing item and fills the column list from the item's
 * own columns. Choosing a table runs a second query to fill the column list. The arrow buttons
 * copy the selected column into the Value, Timestamp or Quality link boxes. Two further arrow
 * buttons compose read and write statements from those link boxes. OK checks that a name and at
 * least one query are present before closing with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Data.SqlClient;

using CommonInterfaces.Modals;
using Opc.Ua;
using Resources;

namespace OPCExpert
{
    public class SQLItemModal : System.Windows.Forms.Form
    {
        /// <summary>
        /// Name of the table last chosen in lb_Tables; used as the target table when composing
        /// write queries and database-mode read queries.
        /// </summary>
        string sSelectedTable;
        /// <summary>
        /// Item being edited; null when the form was opened with the database constructor.
        /// </summary>
        SQLItem Item;

        /// <summary>
        /// Database used to list tables and columns; stays null when the form was opened with the
        /// item constructor.
        /// </summary>
        SQLArchiveServer _DB;

        System.Windows.Forms.Button btn_OK;
        System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Label lb_Query;
        private System.Windows.Forms.TextBox tb_ReadQuery;
        private Label label1;
        private ListBox lb_Columns;
        private Button btn_PushReadQuery;
        private TextBox tb_Name;
        private Label label3;
        private ListBox lb_Tables;
        private Label label4;
        private TextBox tb_WriteQuery;
        private Label label5;
        private Button btn_PushWriteQuery;
        private CheckBox cb_Insert;
        private TextBox tb_Value;
        private GroupBox groupBox1;
        private Label label7;
        private TextBox tb_Quality;
        private Label label6;
        private TextBox tb_Timestamp;
        private Label label2;
        private Button btn_Value;
        private Button btn_Timestamp;
        private Button btn_Quality;

        /// <summary>
        /// Read, write and name values live only in their text boxes, so callers read them through
        /// these properties after the dialog closes.
        /// </summary>
        public string ReadQuery
        {
            get { return tb_ReadQuery.Text; }
            set { tb_ReadQuery.Text = value; }
        }

        public string WriteQuery
        {
            get { return tb_WriteQuery.Text; }
            set { tb_WriteQuery.Text = value; }
        }

        public string QueryName
        {
            get { return tb_Name.Text; }
            set { tb_Name.Text = value; }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SQLItemModal(SQLArchiveServer _DataBase)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Kept so lb_Tables_SelectedIndexChanged can query columns later; tables are only ever
            // listed here, so a table selection implies _DB was set.
            _DB = _DataBase;

            lb_Tables.Items.Clear();

            if (_DataBase != null)
            {
                string sTablesQuery = "SELECT TABLE_NAME \r\n" +
                                        "FROM INFORMATION_SCHEMA.TABLES\r\n" +
                                        "WHERE TABLE_TYPE = 'BASE TABLE' \r\n" +
                                        "ORDER BY TABLE_NAME";

                // Each returned row is a list of cell strings; only the first cell, TABLE_NAME, is
                // used.
                List<List<string>> returnTables = _DataBase.ExecuteReader(sTablesQuery, _DataBase._SQLConnection);

                foreach (List<string> RowItems in returnTables)
                {
                    lb_Tables.Items.Add(RowItems[0]); 
                }

            }
            else
            {
                // With no database, the table list stays empty and the name box is left editable
                // for a new query.
                this.Text = "Create new query";
                tb_Name.Text = "";
                tb_Name.Enabled = true;
            }
        }

        public SQLItemModal(SQLItem _Item)
        {
            // The form is opened on an existing item, so its name is shown read-only and its known
            // columns fill the list directly, without a database query.
            Item = _Item;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            lb_Columns.Items.Clear();


            if (Item != null)
            {
                this.Text = _Item.BrowsePath;

                tb_Name.Text = Item.UserFriendlyName;
                tb_Name.Enabled = false;

                foreach (string s in Item.Columns)
                {
                    lb_Columns.Items.Add(s);
                }
             
            }
            else
            {
                this.Text = "Create new query";
                tb_Name.Text = "";
                tb_Name.Enabled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.lb_Query = new System.Windows.Forms.Label();
            this.tb_ReadQuery = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lb_Columns = new System.Windows.Forms.ListBox();
            this.btn_PushReadQuery = new System.Windows.Forms.Button();
            this.tb_Name = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lb_Tables = new System.Windows.Forms.ListBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tb_WriteQuery = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btn_PushWriteQuery = new System.Windows.Forms.Button();
            this.cb_Insert = new System.Windows.Forms.CheckBox();
            this.tb_Value = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tb_Quality = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tb_Timestamp = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btn_Value = new System.Windows.Forms.Button();
            this.btn_Timestamp = new System.Windows.Forms.Button();
            this.btn_Quality = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(748, 220);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 13;
            this.btn_OK.Text = "&OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(829, 220);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 14;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // lb_Query
            // 
            this.lb_Query.AutoSize = true;
            this.lb_Query.Location = new System.Drawing.Point(527, 7);
            this.lb_Query.Name = "lb_Query";
            this.lb_Query.Size = new System.Drawing.Size(64, 13);
            this.lb_Query.TabIndex = 12;
            this.lb_Query.Text = "Read Query";
            // 
            // tb_ReadQuery
            // 
            this.tb_ReadQuery.Location = new System.Drawing.Point(530, 23);
            this.tb_ReadQuery.Multiline = true;
            this.tb_ReadQuery.Name = "tb_ReadQuery";
            this.tb_ReadQuery.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tb_ReadQuery.Size = new System.Drawing.Size(374, 85);
            this.tb_ReadQuery.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(139, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Columns";
            // 
            // lb_Columns
            // 
            this.lb_Columns.FormattingEnabled = true;
            this.lb_Columns.Location = new System.Drawing.Point(142, 25);
            this.lb_Columns.Name = "lb_Columns";
            this.lb_Columns.Size = new System.Drawing.Size(114, 186);
            this.lb_Columns.TabIndex = 9;
            this.lb_Columns.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lb_Columns_MouseDoubleClick);
            // 
            // btn_PushReadQuery
            // 
            this.btn_PushReadQuery.Location = new System.Drawing.Point(461, 56);
            this.btn_PushReadQuery.Name = "btn_PushReadQuery";
            this.btn_PushReadQuery.Size = new System.Drawing.Size(40, 23);
            this.btn_PushReadQuery.TabIndex = 17;
            this.btn_PushReadQuery.Text = ">>";
            this.btn_PushReadQuery.UseVisualStyleBackColor = true;
            this.btn_PushReadQuery.Click += new System.EventHandler(this.btn_PushReadQuery_Click);
            // 
            // tb_Name
            // 
            this.tb_Name.Location = new System.Drawing.Point(530, 222);
            this.tb_Name.Name = "tb_Name";
            this.tb_Name.Size = new System.Drawing.Size(175, 20);
            this.tb_Name.TabIndex = 21;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(458, 225);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 13);
            this.label3.TabIndex = 22;
            this.label3.Text = "Query Name";
            // 
            // lb_Tables
            // 
            this.lb_Tables.FormattingEnabled = true;
            this.lb_Tables.Location = new System.Drawing.Point(12, 25);
            this.lb_Tables.Name = "lb_Tables";
            this.lb_Tables.Size = new System.Drawing.Size(124, 186);
            this.lb_Tables.TabIndex = 23;
            this.lb_Tables.SelectedIndexChanged += new System.EventHandler(this.lb_Tables_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(39, 13);
            this.label4.TabIndex = 24;
            this.label4.Text = "Tables";
            // 
            // tb_WriteQuery
            // 
            this.tb_WriteQuery.Location = new System.Drawing.Point(530, 125);
            this.tb_WriteQuery.Multiline = true;
            this.tb_WriteQuery.Name = "tb_WriteQuery";
            this.tb_WriteQuery.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tb_WriteQuery.Size = new System.Drawing.Size(374, 84);
            this.tb_WriteQuery.TabIndex = 25;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(527, 111);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(63, 13);
            this.label5.TabIndex = 26;
            this.label5.Text = "Write Query";
            // 
            // btn_PushWriteQuery
            // 
            this.btn_PushWriteQuery.Location = new System.Drawing.Point(461, 143);
            this.btn_PushWriteQuery.Name = "btn_PushWriteQuery";
            this.btn_PushWriteQuery.Size = new System.Drawing.Size(40, 23);
            this.btn_PushWriteQuery.TabIndex = 27;
            this.btn_PushWriteQuery.Text = ">>";
            this.btn_PushWriteQuery.UseVisualStyleBackColor = true;
            this.btn_PushWriteQuery.Click += new System.EventHandler(this.btn_PushWriteQuery_Click);
            // 
            // cb_Insert
            // 
            this.cb_Insert.AutoSize = true;
            this.cb_Insert.Location = new System.Drawing.Point(458, 172);
            this.cb_Insert.Name = "cb_Insert";
            this.cb_Insert.Size = new System.Drawing.Size(52, 17);
            this.cb_Insert.TabIndex = 28;
            this.cb_Insert.Text = "Insert";
            this.cb_Insert.UseVisualStyleBackColor = true;
            // 
            // tb_Value
            // 
            this.tb_Value.Location = new System.Drawing.Point(6, 52);
            this.tb_Value.Name = "tb_Value";
            this.tb_Value.Size = new System.Drawing.Size(122, 20);
            this.tb_Value.TabIndex = 29;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.tb_Quality);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.tb_Timestamp);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.tb_Value);
            this.groupBox1.Location = new System.Drawing.Point(301, 25);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(134, 184);
            this.groupBox1.TabIndex = 30;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Data link";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 130);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(39, 13);
            this.label7.TabIndex = 34;
            this.label7.Text = "Quality";
            // 
            // tb_Quality
            // 
            this.tb_Quality.Enabled = false;
            this.tb_Quality.Location = new System.Drawing.Point(6, 149);
            this.tb_Quality.Name = "tb_Quality";
            this.tb_Quality.Size = new System.Drawing.Size(122, 20);
            this.tb_Quality.TabIndex = 33;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 81);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(58, 13);
            this.label6.TabIndex = 32;
            this.label6.Text = "Timestamp";
            // 
            // tb_Timestamp
            // 
            this.tb_Timestamp.Location = new System.Drawing.Point(6, 100);
            this.tb_Timestamp.Name = "tb_Timestamp";
            this.tb_Timestamp.Size = new System.Drawing.Size(122, 20);
            this.tb_Timestamp.TabIndex = 31;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(34, 13);
            this.label2.TabIndex = 30;
            this.label2.Text = "Value";
            // 
            // btn_Value
            // 
            this.btn_Value.Location = new System.Drawing.Point(263, 75);
            this.btn_Value.Name = "btn_Value";
            this.btn_Value.Size = new System.Drawing.Size(31, 23);
            this.btn_Value.TabIndex = 31;
            this.btn_Value.Text = ">>";
            this.btn_Value.UseVisualStyleBackColor = true;
            this.btn_Value.Click += new System.EventHandler(this.btn_Value_Click);
            // 
            // btn_Timestamp
            // 
            this.btn_Timestamp.Location = new System.Drawing.Point(263, 123);
            this.btn_Timestamp.Name = "btn_Timestamp";
            this.btn_Timestamp.Size = new System.Drawing.Size(31, 23);
            this.btn_Timestamp.TabIndex = 32;
            this.btn_Timestamp.Text = ">>";
            this.btn_Timestamp.UseVisualStyleBackColor = true;
            this.btn_Timestamp.Click += new System.EventHandler(this.btn_Timestamp_Click);
            // 
            // btn_Quality
            // 
            this.btn_Quality.Enabled = false;
            this.btn_Quality.Location = new System.Drawing.Point(263, 172);
            this.btn_Quality.Name = "btn_Quality";
            this.btn_Quality.Size = new System.Drawing.Size(31, 23);
            this.btn_Quality.TabIndex = 33;
            this.btn_Quality.Text = ">>";
            this.btn_Quality.UseVisualStyleBackColor = true;
            this.btn_Quality.Click += new System.EventHandler(this.btn_Quality_Click);
            // 
            // SQLItemModal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 255);
            this.Controls.Add(this.btn_Quality);
            this.Controls.Add(this.btn_Timestamp);
            this.Controls.Add(this.btn_Value);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cb_Insert);
            this.Controls.Add(this.btn_PushWriteQuery);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tb_WriteQuery);
            this.Controls.Add(this.lb_Tables);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tb_Name);
            this.Controls.Add(this.btn_PushReadQuery);
            this.Controls.Add(this.tb_ReadQuery);
            this.Controls.Add(this.lb_Columns);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.lb_Query);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SQLItemModal";
            this.ShowIcon = false;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void btn_OK_Click(object sender, System.EventArgs e)
        {
            // The dialog stays open, with focus on the box to fix, until a non-blank name and at
            // least one non-blank query are entered.
            if (tb_Name.Text.Trim() == "")
            {
                CustomMessageBox.CustomShowDialog("Please enter a name for the SQL Item.");
                tb_Name.Focus();
            }
            else if (tb_ReadQuery.Text.Trim() == "" && tb_WriteQuery.Text.Trim() == "")
            {
                CustomMessageBox.CustomShowDialog("Please enter a read or write query for the SQL Item.");
                tb_ReadQuery.Focus();
            }
            else
            {
                if(Item != null)
                {
                    // Only the read query text is copied into the item; the write query and name
                    // are left for the caller to read through the properties.
                    Item.Query = tb_ReadQuery.Text;
                }

                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        private void btn_Cancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void lb_Columns_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            
        }

        private void lb_Tables_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when the selection is cleared, so a null item is
            // ignored.
            if(lb_Tables.SelectedItem != null)
            {
                sSelectedTable = lb_Tables.SelectedItem.ToString();
                lb_Columns.Items.Clear();

                // Single quotes in the table name are doubled so it can sit inside the string
                // literal, e.g. O'Brien becomes 'O''Brien'.
                string sTablesQuery = "SELECT c.name \r\n" +
                                        "FROM sys.tables t \r\n" +
                                        "JOIN sys.columns c ON t.object_id = c.object_id\r\n" +
                                        "JOIN sys.types y ON y.user_type_id = c.user_type_id\r\n" +
                                        "WHERE t.name = '" + lb_Tables.SelectedItem.ToString().Replace("'", "''") + "'";

                List<List<string>> returnTables = _DB.ExecuteReader(sTablesQuery, _DB._SQLConnection);

                foreach (List<string> RowItems in returnTables)
                {
                    lb_Columns.Items.Add(RowItems[0]);
                }


            }


        }

        private void btn_PushWriteQuery_Click(object sender, EventArgs e)
        {
            // In update mode each filled link box becomes a column = "MARKER" pair; e.g. Value Val
            // and Timestamp Ts give: Val = "VALUE",Ts = "TIMESTAMP". The Quality box and its arrow
            // button start disabled, so that pair is added only if the box is filled some other
            // way.
            string sQuery = "";

            if(tb_Value.Text.Trim() != "")
            {
                String sRetVal = tb_Value.Text.Trim().ToString();
                sQuery = sRetVal + " = \"VALUE\"";
            }

            if (tb_Timestamp.Text.Trim() != "")
            {
                String sRetVal = tb_Timestamp.Text.Trim().ToString();

                sQuery = sQuery + "," + sRetVal + " = \"TIMESTAMP\"";
            }

            if (tb_Quality.Text.Trim() != "")
            {
                String sRetVal = tb_Quality.Text.Trim().ToString();

                sQuery = sQuery + "," + sRetVal + " = \"QUALITY\"";
            }

            if (sQuery != "")
            {
                // Insert mode lists every column in lb_Columns, not just the linked ones. Each
                // linked column gets its marker and every other column gets null. Columns Id, Val
                // and Ts with Value Val and Timestamp Ts give (Id,Val,Ts)
                // Values(null,"VALUE","TIMESTAMP").
                if(cb_Insert.Checked == true)
                {
                    string sParameters = " (";
                    string sValues = " Values(";

                    int nCount = 0;
                    foreach (object oItem in lb_Columns.Items)
                    {
                        nCount++;

                        if (oItem.ToString() == tb_Value.Text.Trim())
                            sValues = sValues + "\"VALUE\",";
                        else if (oItem.ToString() == tb_Timestamp.Text.Trim())
                            sValues = sValues + "\"TIMESTAMP\",";
                        else if (oItem.ToString() == tb_Quality.Text.Trim())
                            sValues = sValues + "\"QUALITY\",";
                        else
                            sValues = sValues + "null,";

                        sParameters = sParameters + oItem + ",";
                    }

                    // Drops the trailing comma left by the loop before each closing parenthesis is
                    // added.
                    sParameters = sParameters.Remove(sParameters.Length - 1);
                    sValues = sValues.Remove(sValues.Length - 1);


                    sParameters = sParameters + ")";
                    sValues = sValues + ")"; 

                    if (_DB != null)
                    {
                        // The table is qualified with the database's UserFriendlyName and the dbo
                        // schema.
                        tb_WriteQuery.Text = "Insert INTO " + _DB.UserFriendlyName + ".dbo." + sSelectedTable + sParameters + sValues;

                    }
                }
                else
                {
                    if (_DB != null)
                    {
                        tb_WriteQuery.Text = "Update " + _DB.UserFriendlyName + ".dbo." + sSelectedTable + " SET " + sQuery;

                    }
                }



            }
        }

        private void btn_PushReadQuery_Click(object sender, EventArgs e)
        {
            // Selects each filled link column through the alias O; e.g. Value Val and Timestamp Ts
            // on table T1 give: select O.Val,O.Ts from dbo.[T1] O.
            String sQuery = "";

            if (tb_Value.Text.Trim() != "")
            {
                string sRetVal = tb_Value.Text.Trim().ToString();

                sQuery = sQuery + "O." + sRetVal;
            }

            if(tb_Timestamp.Text.Trim() != "")
            {
                String sRetVal = tb_Timestamp.Text.Trim().ToString();

                sQuery = sQuery + ",O." + sRetVal;
            }

            if(tb_Quality.Text.Trim() != "")
            {
                String sRetVal = tb_Quality.Text.Trim().ToString();

                sQuery = sQuery + ",O." + sRetVal;
            }

            if (sQuery != "")
            {
                // An existing item takes precedence, and its UserFriendlyName is used as the
                // table; otherwise the chosen table is used, but only when a database is present.
                if(Item != null)
                    tb_ReadQuery.Text = "select " + sQuery + " from dbo.[" + Item.UserFriendlyName + "] O";
                else if (_DB != null)
                    tb_ReadQuery.Text = "select " + sQuery + " from dbo.[" + sSelectedTable + "] O";
            }


        }

        private void btn_Value_Click(object sender, EventArgs e)
        {
            // Each arrow button copies the highlighted column name into its link box and does
            // nothing when no column is selected.
            if (lb_Columns.SelectedItem != null)
            {
                tb_Value.Text = lb_Columns.SelectedItem.ToString();
            }
        }

        private void btn_Timestamp_Click(object sender, EventArgs e)
        {
            if (lb_Columns.SelectedItem != null)
            {
                tb_Timestamp.Text = lb_Columns.SelectedItem.ToString();
            }
        }

        private void btn_Quality_Click(object sender, EventArgs e)
        {
            if (lb_Columns.SelectedItem != null)
            {
                tb_Quality.Text = lb_Columns.SelectedItem.ToString();
            }
        }
    }
}
