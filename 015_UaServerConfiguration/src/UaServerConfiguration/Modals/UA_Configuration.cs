/*
 * Shows an OPC UA application configuration as editable setting/value rows in three grids, one tab
 * each for client, server and trace settings, and writes the edited values back when the dialog is
 * accepted. The constructor fills each grid once. Each row keeps its loaded value in the row Tag,
 * and its row index is recorded in a per-grid lookup dictionary under a string key. Two shared
 * grid handlers work while editing: one restores an emptied value-type cell from its Tag, and one
 * shows conversion errors as a tooltip. On closing with OK, the form-closing handler finds each
 * row again through the lookups, copies the cell values into the configuration object and saves it
 * to the file it was loaded from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Opc.Ua;
using UaServerConfiguration;
using Debugging;

namespace UaServerConfiguration.Modals
{
    /// <summary>
    /// Modal dialog that edits the configuration object passed to its constructor in place, rather
    /// than a copy.
    /// </summary>
    public class UA_Configuration : Form
    {
        /// <summary>
        /// The configuration being edited. The setup methods read it and the closing handler
        /// assigns to it, so the caller's object already holds the edits after OK, even when the
        /// save to file fails.
        /// </summary>
        private ApplicationConfiguration m_configuration;
        /// <summary>
        /// Maps a setting key to its row index in the client grid. The setup method writes these
        /// keys and the closing handler reads them, so the key strings in the two places must match
        /// exactly.
        /// </summary>
        private Dictionary<string, int> m_clientlookup = new Dictionary<string, int>();
        /// <summary>
        /// Server-grid key-to-row map. For the address list it holds only the first address row;
        /// the remaining address rows are found by counting up to the MinRequestThreadCount row.
        /// </summary>
        private Dictionary<string, int> m_serverlookup = new Dictionary<string, int>();
        /// <summary>
        /// Trace-grid key-to-row map, filled by the trace setup and read by the closing handler.
        /// </summary>
        private Dictionary<string, int> m_tracelookup = new Dictionary<string, int>();
        private DataGridView datagrid_Client;
        private Button btn_Cancel;
        private Button btn_OK;
        /// <summary>
        /// Shows the message of the latest cell conversion error over the grid that raised it.
        /// </summary>
        private ToolTip tt_tippy;
        private TabControl tb_Configuration;
        private TabPage tp_ClientConfiguration;
        private TabPage tp_ServerConfiguration;
        private TabPage tp_Trace;
        private DataGridView datagrid_Server;
        private DataGridView datagrid_Trace;
        /// <summary>
        /// Owns the tooltip, which is created with this container, and is disposed together with it
        /// in Dispose.
        /// </summary>
        private IContainer components = (IContainer)null;

        /// <summary>
        /// Order matters here: the grids only exist after InitializeComponent, and the setup
        /// methods read m_configuration, so it has to be assigned before they run.
        /// </summary>
        public UA_Configuration(ApplicationConfiguration configuration)
        {
            this.InitializeComponent();
            this.m_configuration = configuration;
            this.SetupClientGridView();
            this.SetupServerGridView();
            this.SetupTraceGridView();
        }

        /// <summary>
        /// Builds the client grid with two rows, DefaultSessionTimeout at row 0 and
        /// MinSubscriptionLifetime at row 1. The handlers and columns are set up before the null
        /// check, so a missing client section still gives a grid with headers and no rows.
        /// </summary>
        private void SetupClientGridView()
        {
            int index = 0;
            this.datagrid_Client.DataError += new DataGridViewDataErrorEventHandler(this.Datagrid_DataError);
            this.datagrid_Client.CellParsing += new DataGridViewCellParsingEventHandler(this.Datagrid_CellParsing);
            // Setting ColumnCount creates plain text columns. Naming them lets every later cell
            // access use Cells["Value"] instead of a column position.
            this.datagrid_Client.ColumnCount = 2;
            this.datagrid_Client.Columns[0].Name = "Setting";
            this.datagrid_Client.Columns[1].Name = "Value";
            // With no client section no rows are added and m_clientlookup stays empty; the closing
            // handler checks for null in the same way before it reads any client key.
            if (this.m_configuration.ClientConfiguration == null)
                return;
            object[] values = (object[])null;
            values = new object[2]
            {
        (object) "DefaultSessionTimeout",
        (object) this.m_configuration.ClientConfiguration?.DefaultSessionTimeout
            };
            this.datagrid_Client.Rows.Add(values);
            // The Tag keeps the loaded value so that Datagrid_CellParsing can put it back when the
            // cell is emptied. The ValueType taken from the boxed value's runtime type makes the
            // grid convert typed text to that type, and the closing handler's unboxing cast
            // depends on this.
            this.datagrid_Client.Rows[index].Tag = (object)this.m_configuration.ClientConfiguration.DefaultSessionTimeout;
            this.datagrid_Client.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ClientConfiguration.DefaultSessionTimeout).GetType();
            this.m_clientlookup.Add("DefaultSessionTimeout", index);
            ++index;
            values = new object[2]
            {
        (object) "MinSubscriptionLifetime",
        (object) this.m_configuration.ClientConfiguration.MinSubscriptionLifetime
            };
            this.datagrid_Client.Rows.Add(values);
            this.datagrid_Client.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ClientConfiguration.MinSubscriptionLifetime).GetType();
            this.datagrid_Client.Rows[index].Tag = (object)this.m_configuration.ClientConfiguration.MinSubscriptionLifetime;
            // This key carries a prefix that the displayed setting name lacks; the closing handler
            // reads the same prefixed string.
            this.m_clientlookup.Add("ClientConfiguration.MinSubscriptionLifetime", index);
        }

        /// <summary>
        /// Builds the server grid: one row per base address first, then a fixed run of 23
        /// single-value rows in the order below. For example, with two addresses, rows 0 and 1 are
        /// addresses, MinRequestThreadCount is row 2 and MaxEventQueueSize is row 24.
        /// </summary>
        private void SetupServerGridView()
        {
            int index = 0;
            this.datagrid_Server.DataError += new DataGridViewDataErrorEventHandler(this.Datagrid_DataError);
            this.datagrid_Server.CellParsing += new DataGridViewCellParsingEventHandler(this.Datagrid_CellParsing);
            this.datagrid_Server.ColumnCount = 2;
            this.datagrid_Server.Columns[0].Name = "Setting";
            this.datagrid_Server.Columns[1].Name = "Value";
            object[] values = (object[])null;
            // Each address becomes its own "BaseAddresses" row. With an empty list no address rows
            // exist, and MinRequestThreadCount lands on row 0.
            foreach (string baseAddress in this.m_configuration.ServerConfiguration.BaseAddresses)
            {
                values = new object[2]{ (object) "BaseAddresses", (object) baseAddress };
                this.datagrid_Server.Rows.Add(values);
                // The Tag here is the whole address list, not the single address. Because the cell
                // type is string, a non-value type, Datagrid_CellParsing never restores from this
                // Tag; an emptied address becomes an empty string.
                this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.BaseAddresses;
                this.datagrid_Server.Rows[index].Cells["Value"].ValueType = baseAddress.GetType();
                // Only the first address row is recorded. The closing handler treats every row
                // from it up to the MinRequestThreadCount row as an address.
                if (!this.m_serverlookup.ContainsKey("BaseAddresses"))
                    this.m_serverlookup.Add("BaseAddresses", index);
                ++index;
            }
            // MinRequestThreadCount has to be the first row after the addresses, because the
            // closing handler uses its index as the end of the address range.
            values = new object[2]
            {
        (object) "MinRequestThreadCount",
        (object) this.m_configuration.ServerConfiguration.MinRequestThreadCount
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MinRequestThreadCount;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MinRequestThreadCount).GetType();
            this.m_serverlookup.Add("MinRequestThreadCount", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxRequestThreadCount",
        (object) this.m_configuration.ServerConfiguration.MaxRequestThreadCount
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxRequestThreadCount;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxRequestThreadCount).GetType();
            this.m_serverlookup.Add("MaxRequestThreadCount", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxQueuedRequestCount",
        (object) this.m_configuration.ServerConfiguration.MaxQueuedRequestCount
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxQueuedRequestCount;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxQueuedRequestCount).GetType();
            this.m_serverlookup.Add("MaxQueuedRequestCount", index);
            ++index;
            values = new object[2]{ (object) "DiagnosticsEnabled", (object) this.m_configuration.ServerConfiguration.DiagnosticsEnabled };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.DiagnosticsEnabled;
            // Puts a checkbox cell in place of the text cell so the flag is toggled rather than
            // typed; its value is the loaded bool, which the closing handler reads back with a
            // bool cast.
            this.datagrid_Server.Rows[index].Cells["Value"] = (DataGridViewCell)new DataGridViewCheckBoxCell()
            {
                Value = (object)this.m_configuration.ServerConfiguration.DiagnosticsEnabled
            };
            this.m_serverlookup.Add("DiagnosticsEnabled", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxSessionCount",
        (object) this.m_configuration.ServerConfiguration.MaxSessionCount
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxSessionCount;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxSessionCount).GetType();
            this.m_serverlookup.Add("MaxSessionCount", index);
            ++index;
            values = new object[2]
            {
        (object) "MinSessionTimeout",
        (object) this.m_configuration.ServerConfiguration.MinSessionTimeout
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MinSessionTimeout;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MinSessionTimeout).GetType();
            this.m_serverlookup.Add("MinSessionTimeout", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxSessionTimeout",
        (object) this.m_configuration.ServerConfiguration.MaxSessionTimeout
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxSessionTimeout;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxSessionTimeout).GetType();
            this.m_serverlookup.Add("MaxSessionTimeout", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxBrowseContinuationPoints",
        (object) this.m_configuration.ServerConfiguration.MaxBrowseContinuationPoints
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxBrowseContinuationPoints;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxBrowseContinuationPoints).GetType();
            this.m_serverlookup.Add("MaxBrowseContinuationPoints", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxQueryContinuationPoints",
        (object) this.m_configuration.ServerConfiguration.MaxQueryContinuationPoints
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxQueryContinuationPoints;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxQueryContinuationPoints).GetType();
            this.m_serverlookup.Add("MaxQueryContinuationPoints", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxRequestAge",
        (object) this.m_configuration.ServerConfiguration.MaxRequestAge
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxRequestAge;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxRequestAge).GetType();
            this.m_serverlookup.Add("MaxRequestAge", index);
            ++index;
            values = new object[2]
            {
        (object) "MinPublishingInterval",
        (object) this.m_configuration.ServerConfiguration.MinPublishingInterval
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MinPublishingInterval;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MinPublishingInterval).GetType();
            this.m_serverlookup.Add("MinPublishingInterval", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxPublishingInterval",
        (object) this.m_configuration.ServerConfiguration.MaxPublishingInterval
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxPublishingInterval;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxPublishingInterval).GetType();
            this.m_serverlookup.Add("MaxPublishingInterval", index);
            ++index;
            values = new object[2]
            {
        (object) "PublishingResolution",
        (object) this.m_configuration.ServerConfiguration.PublishingResolution
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.PublishingResolution;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.PublishingResolution).GetType();
            this.m_serverlookup.Add("PublishingResolution", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxSubscriptionLifetime",
        (object) this.m_configuration.ServerConfiguration.MaxSubscriptionLifetime
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxSubscriptionLifetime;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxSubscriptionLifetime).GetType();
            this.m_serverlookup.Add("MaxSubscriptionLifetime", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxMessageQueueSize",
        (object) this.m_configuration.ServerConfiguration.MaxMessageQueueSize
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxMessageQueueSize;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxMessageQueueSize).GetType();
            this.m_serverlookup.Add("MaxMessageQueueSize", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxNotificationQueueSize",
        (object) this.m_configuration.ServerConfiguration.MaxNotificationQueueSize
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxNotificationQueueSize;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxNotificationQueueSize).GetType();
            this.m_serverlookup.Add("MaxNotificationQueueSize", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxNotificationsPerPublish",
        (object) this.m_configuration.ServerConfiguration.MaxNotificationsPerPublish
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxNotificationsPerPublish;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxNotificationsPerPublish).GetType();
            this.m_serverlookup.Add("MaxNotificationsPerPublish", index);
            ++index;
            values = new object[2]
            {
        (object) "MinMetadataSamplingInterval",
        (object) this.m_configuration.ServerConfiguration.MinMetadataSamplingInterval
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MinMetadataSamplingInterval;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MinMetadataSamplingInterval).GetType();
            this.m_serverlookup.Add("MinMetadataSamplingInterval", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxRegistrationInterval",
        (object) this.m_configuration.ServerConfiguration.MaxRegistrationInterval
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxRegistrationInterval;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxRegistrationInterval).GetType();
            this.m_serverlookup.Add("MaxRegistrationInterval", index);
            ++index;
            values = new object[2]
            {
        (object) "MinSubscriptionLifetime",
        (object) this.m_configuration.ServerConfiguration.MinSubscriptionLifetime
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MinSubscriptionLifetime;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MinSubscriptionLifetime).GetType();
            // Prefixed key, which separates it from the client entry of the same name; the closing
            // handler reads this exact string.
            this.m_serverlookup.Add("ServerConfiguration.MinSubscriptionLifetime", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxPublishRequestCount",
        (object) this.m_configuration.ServerConfiguration.MaxPublishRequestCount
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxPublishRequestCount;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxPublishRequestCount).GetType();
            this.m_serverlookup.Add("MaxPublishRequestCount", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxSubscriptionCount",
        (object) this.m_configuration.ServerConfiguration.MaxSubscriptionCount
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxSubscriptionCount;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxSubscriptionCount).GetType();
            this.m_serverlookup.Add("MaxSubscriptionCount", index);
            ++index;
            values = new object[2]
            {
        (object) "MaxEventQueueSize",
        (object) this.m_configuration.ServerConfiguration.MaxEventQueueSize
            };
            this.datagrid_Server.Rows.Add(values);
            this.datagrid_Server.Rows[index].Tag = (object)this.m_configuration.ServerConfiguration.MaxEventQueueSize;
            this.datagrid_Server.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.ServerConfiguration.MaxEventQueueSize).GetType();
            this.m_serverlookup.Add("MaxEventQueueSize", index);
        }

        /// <summary>
        /// Builds the trace grid with three rows: OutputFilePath at row 0, DeleteOnLoad at row 1
        /// and TraceMasks at row 2.
        /// </summary>
        private void SetupTraceGridView()
        {
            int index = 0;
            object[] values = (object[])null;
            this.datagrid_Trace.DataError += new DataGridViewDataErrorEventHandler(this.Datagrid_DataError);
            this.datagrid_Trace.CellParsing += new DataGridViewCellParsingEventHandler(this.Datagrid_CellParsing);
            this.datagrid_Trace.ColumnCount = 2;
            this.datagrid_Trace.Columns[0].Name = "Setting";
            this.datagrid_Trace.Columns[1].Name = "Value";
            values = new object[2]
            {
        (object) "OutputFilePath",
        (object) this.m_configuration.TraceConfiguration.OutputFilePath
            };
            this.datagrid_Trace.Rows.Add(values);
            this.datagrid_Trace.Rows[index].Tag = (object)this.m_configuration.TraceConfiguration.OutputFilePath;
            // The type is given with typeof instead of GetType on the value, so no method is
            // called on the path and a null path still gets a string cell type.
            this.datagrid_Trace.Rows[index].Cells["Value"].ValueType = typeof(string);
            this.m_tracelookup.Add("OutputFilePath", index);
            ++index;
            values = new object[2]
            {
        (object) "DeleteOnLoad",
        (object) this.m_configuration.TraceConfiguration.DeleteOnLoad
            };
            this.datagrid_Trace.Rows.Add(values);
            this.datagrid_Trace.Rows[index].Tag = (object)this.m_configuration.TraceConfiguration.DeleteOnLoad;
            this.datagrid_Trace.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.TraceConfiguration.DeleteOnLoad).GetType();
            // The checkbox cell replaces the cell whose ValueType was just set, and it starts with
            // the loaded bool.
            this.datagrid_Trace.Rows[index].Cells["Value"] = (DataGridViewCell)new DataGridViewCheckBoxCell()
            {
                Value = (object)this.m_configuration.TraceConfiguration.DeleteOnLoad
            };
            this.m_tracelookup.Add("DeleteOnLoad", index);
            ++index;
            values = new object[2]
            {
        (object) "TraceMasks",
        (object) this.m_configuration.TraceConfiguration.TraceMasks
            };
            this.datagrid_Trace.Rows.Add(values);
            this.datagrid_Trace.Rows[index].Tag = (object)this.m_configuration.TraceConfiguration.TraceMasks;
            // TraceMasks is read back with an int cast, so it relies on this runtime type being
            // Int32.
            this.datagrid_Trace.Rows[index].Cells["Value"].ValueType = ((object)this.m_configuration.TraceConfiguration.TraceMasks).GetType();
            this.m_tracelookup.Add("TraceMasks", index);
        }

        /// <summary>
        /// Handles conversion failures for all three grids. For example, typing "abc" into an Int32
        /// cell fails to convert, and the failure message is shown as the grid's tooltip, replacing
        /// any earlier message.
        /// </summary>
        private void Datagrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            this.tt_tippy.SetToolTip((Control)(sender as DataGridView), e.Exception.Message);
        }

        /// <summary>
        /// An emptied value-type cell keeps the value it was loaded with, held in the row Tag; an
        /// emptied text cell holds an empty string.
        /// </summary>
        private void Datagrid_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            // Applies only to an edit that leaves the cell text empty and has a known target type;
            // any other text goes through the grid's normal conversion.
            if (e.DesiredType != null && string.Empty.Equals(e.Value))
            {
                // For example, clearing a MaxSessionCount cell loaded with 100 puts the Tag value
                // 100 back. Clearing an address or the output path gives an empty string.
                e.Value = e.DesiredType.IsValueType ? ((DataGridView)sender).Rows[e.RowIndex].Tag : string.Empty;
                // Marks the value as already parsed, so the grid does not try to convert the empty
                // text itself.
                e.ParsingApplied = true;
            }
        }

        /// <summary>
        /// Runs on every close, but writes back only for OK. btn_OK sets that result and is also
        /// the AcceptButton for Enter; Cancel, Escape and the close box leave the configuration and
        /// the file unchanged.
        /// </summary>
        private void UA_Configuration_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                // Same guard as the client setup. Without it, a missing client section would leave
                // m_clientlookup empty and the key lookups would throw.
                if (this.m_configuration.ClientConfiguration != null)
                {
                    int key1 = this.m_clientlookup["DefaultSessionTimeout"];
                    // The unboxing cast needs a boxed int in the cell. This holds because the
                    // cell's ValueType makes the grid convert edits to Int32, and an emptied cell
                    // gets its Tag back.
                    this.m_configuration.ClientConfiguration.DefaultSessionTimeout = (int)this.datagrid_Client.Rows[key1].Cells["Value"].Value;
                    int key2 = this.m_clientlookup["ClientConfiguration.MinSubscriptionLifetime"];
                    this.m_configuration.ClientConfiguration.MinSubscriptionLifetime = (int)this.datagrid_Client.Rows[key2].Cells["Value"].Value;
                }
                // Every address row, from the first one up to MinRequestThreadCount, is read back
                // in grid order and replaces the list. With no address rows the list is left as
                // it is.
                int key3;
                if (this.m_serverlookup.TryGetValue("BaseAddresses", out key3))
                {
                    // Clears the existing list object in place, the same object the address rows
                    // hold as their Tag, and refills it from the grid.
                    this.m_configuration.ServerConfiguration.BaseAddresses.Clear();
                    // For example, with two addresses the MinRequestThreadCount row index is 2, so
                    // rows 0 and 1 are read back in order. An emptied address row is added as an
                    // empty string.
                    for (int row = key3; row < this.m_serverlookup["MinRequestThreadCount"]; ++row)
                        this.m_configuration.ServerConfiguration.BaseAddresses.Add((string)this.datagrid_Server.Rows[row].Cells["Value"].Value);
                }
                // Each remaining setting is found by its key, so the order of these assignments
                // does not matter. Each cast has to match the runtime type the setup method gave
                // that cell.
                int key4 = this.m_serverlookup["MinRequestThreadCount"];
                this.m_configuration.ServerConfiguration.MinRequestThreadCount = (int)this.datagrid_Server.Rows[key4].Cells["Value"].Value;
                int key5 = this.m_serverlookup["MaxRequestThreadCount"];
                this.m_configuration.ServerConfiguration.MaxRequestThreadCount = (int)this.datagrid_Server.Rows[key5].Cells["Value"].Value;
                int key6 = this.m_serverlookup["MaxQueuedRequestCount"];
                this.m_configuration.ServerConfiguration.MaxQueuedRequestCount = (int)this.datagrid_Server.Rows[key6].Cells["Value"].Value;
                int key7 = this.m_serverlookup["DiagnosticsEnabled"];
                // Read as bool from the checkbox cell put in by the setup method.
                this.m_configuration.ServerConfiguration.DiagnosticsEnabled = (bool)this.datagrid_Server.Rows[key7].Cells["Value"].Value;
                int key8 = this.m_serverlookup["MaxSessionCount"];
                this.m_configuration.ServerConfiguration.MaxSessionCount = (int)this.datagrid_Server.Rows[key8].Cells["Value"].Value;
                int key9 = this.m_serverlookup["MinSessionTimeout"];
                this.m_configuration.ServerConfiguration.MinSessionTimeout = (int)this.datagrid_Server.Rows[key9].Cells["Value"].Value;
                int key10 = this.m_serverlookup["MaxSessionTimeout"];
                this.m_configuration.ServerConfiguration.MaxSessionTimeout = (int)this.datagrid_Server.Rows[key10].Cells["Value"].Value;
                int key11 = this.m_serverlookup["MaxBrowseContinuationPoints"];
                this.m_configuration.ServerConfiguration.MaxBrowseContinuationPoints = (int)this.datagrid_Server.Rows[key11].Cells["Value"].Value;
                int key12 = this.m_serverlookup["MaxQueryContinuationPoints"];
                this.m_configuration.ServerConfiguration.MaxQueryContinuationPoints = (int)this.datagrid_Server.Rows[key12].Cells["Value"].Value;
                int key13 = this.m_serverlookup["MaxRequestAge"];
                this.m_configuration.ServerConfiguration.MaxRequestAge = (int)this.datagrid_Server.Rows[key13].Cells["Value"].Value;
                int key14 = this.m_serverlookup["MinPublishingInterval"];
                this.m_configuration.ServerConfiguration.MinPublishingInterval = (int)this.datagrid_Server.Rows[key14].Cells["Value"].Value;
                int key15 = this.m_serverlookup["MaxPublishingInterval"];
                this.m_configuration.ServerConfiguration.MaxPublishingInterval = (int)this.datagrid_Server.Rows[key15].Cells["Value"].Value;
                int key16 = this.m_serverlookup["PublishingResolution"];
                this.m_configuration.ServerConfiguration.PublishingResolution = (int)this.datagrid_Server.Rows[key16].Cells["Value"].Value;
                int key17 = this.m_serverlookup["MaxSubscriptionLifetime"];
                this.m_configuration.ServerConfiguration.MaxSubscriptionLifetime = (int)this.datagrid_Server.Rows[key17].Cells["Value"].Value;
                int key18 = this.m_serverlookup["MaxMessageQueueSize"];
                this.m_configuration.ServerConfiguration.MaxMessageQueueSize = (int)this.datagrid_Server.Rows[key18].Cells["Value"].Value;
                int key19 = this.m_serverlookup["MaxNotificationQueueSize"];
                this.m_configuration.ServerConfiguration.MaxNotificationQueueSize = (int)this.datagrid_Server.Rows[key19].Cells["Value"].Value;
                int key20 = this.m_serverlookup["MaxNotificationsPerPublish"];
                this.m_configuration.ServerConfiguration.MaxNotificationsPerPublish = (int)this.datagrid_Server.Rows[key20].Cells["Value"].Value;
                int key21 = this.m_serverlookup["MinMetadataSamplingInterval"];
                this.m_configuration.ServerConfiguration.MinMetadataSamplingInterval = (int)this.datagrid_Server.Rows[key21].Cells["Value"].Value;
                int key22 = this.m_serverlookup["MaxRegistrationInterval"];
                this.m_configuration.ServerConfiguration.MaxRegistrationInterval = (int)this.datagrid_Server.Rows[key22].Cells["Value"].Value;
                // Prefixed key, matching the one written for the server's MinSubscriptionLifetime
                // row.
                int key23 = this.m_serverlookup["ServerConfiguration.MinSubscriptionLifetime"];
                this.m_configuration.ServerConfiguration.MinSubscriptionLifetime = (int)this.datagrid_Server.Rows[key23].Cells["Value"].Value;
                int key24 = this.m_serverlookup["MaxPublishRequestCount"];
                this.m_configuration.ServerConfiguration.MaxPublishRequestCount = (int)this.datagrid_Server.Rows[key24].Cells["Value"].Value;
                int key25 = this.m_serverlookup["MaxSubscriptionCount"];
                this.m_configuration.ServerConfiguration.MaxSubscriptionCount = (int)this.datagrid_Server.Rows[key25].Cells["Value"].Value;
                int key26 = this.m_serverlookup["MaxEventQueueSize"];
                this.m_configuration.ServerConfiguration.MaxEventQueueSize = (int)this.datagrid_Server.Rows[key26].Cells["Value"].Value;
                // Trace values come from the trace grid through m_tracelookup. The string cast on
                // the next line passes a null cell value through as null.
                int key27 = this.m_tracelookup["OutputFilePath"];
                this.m_configuration.TraceConfiguration.OutputFilePath = (string)this.datagrid_Trace.Rows[key27].Cells["Value"].Value;
                int key28 = this.m_tracelookup["DeleteOnLoad"];
                // Read as bool from the trace checkbox cell.
                this.m_configuration.TraceConfiguration.DeleteOnLoad = (bool)this.datagrid_Trace.Rows[key28].Cells["Value"].Value;
                int key29 = this.m_tracelookup["TraceMasks"];
                this.m_configuration.TraceConfiguration.TraceMasks = (int)this.datagrid_Trace.Rows[key29].Cells["Value"].Value;
                // Saves the whole configuration, edited fields included, to the path it was loaded
                // from.
                try
                {
                    this.m_configuration.SaveToFile(this.m_configuration.SourceFilePath);
                }
                catch (Exception ex)
                {
                    // A failed save is only logged. The close is not cancelled, so the dialog
                    // still closes and the in-memory configuration keeps the edits.
                    LogTrace.WriteError("An error occurred attempting to save the UA Configuration file: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Disposes the component container, and with it the tooltip, only on an explicit dispose;
        /// the base class then releases the form and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the tab control, the three grids and the OK and Cancel buttons, and
        /// hooks up the closing handler. Users cannot add or delete rows in any grid, so the row
        /// indices stored in the lookup dictionaries stay valid until the form closes. Layout is
        /// suspended while the controls are built and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = (IContainer)new System.ComponentModel.Container();
            this.datagrid_Client = new System.Windows.Forms.DataGridView();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.tt_tippy = new System.Windows.Forms.ToolTip(this.components);
            this.tb_Configuration = new System.Windows.Forms.TabControl();
            this.tp_ClientConfiguration = new System.Windows.Forms.TabPage();
            this.tp_ServerConfiguration = new System.Windows.Forms.TabPage();
            this.datagrid_Server = new System.Windows.Forms.DataGridView();
            this.tp_Trace = new System.Windows.Forms.TabPage();
            this.datagrid_Trace = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)this.datagrid_Client).BeginInit();
            this.tb_Configuration.SuspendLayout();
            this.tp_ClientConfiguration.SuspendLayout();
            this.tp_ServerConfiguration.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.datagrid_Server).BeginInit();
            this.tp_Trace.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.datagrid_Trace).BeginInit();
            this.SuspendLayout();
            this.datagrid_Client.AllowUserToAddRows = false;
            this.datagrid_Client.AllowUserToDeleteRows = false;
            this.datagrid_Client.AllowUserToResizeColumns = false;
            this.datagrid_Client.AllowUserToResizeRows = false;
            this.datagrid_Client.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.datagrid_Client.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.datagrid_Client.Location = new System.Drawing.Point(0, 0);
            this.datagrid_Client.Name = "datagrid_Client";
            this.datagrid_Client.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.datagrid_Client.Size = new System.Drawing.Size(423, 228);
            this.datagrid_Client.TabIndex = 0;
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(283, 275);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 1;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_OK.Location = new System.Drawing.Point(367, 275);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 2;
            this.btn_OK.Text = "OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.tb_Configuration.Controls.Add((System.Windows.Forms.Control)this.tp_ClientConfiguration);
            this.tb_Configuration.Controls.Add((System.Windows.Forms.Control)this.tp_ServerConfiguration);
            this.tb_Configuration.Controls.Add((System.Windows.Forms.Control)this.tp_Trace);
            this.tb_Configuration.Location = new System.Drawing.Point(12, 12);
            this.tb_Configuration.Name = "tb_Configuration";
            this.tb_Configuration.SelectedIndex = 0;
            this.tb_Configuration.Size = new System.Drawing.Size(431, 257);
            this.tb_Configuration.TabIndex = 3;
            this.tp_ClientConfiguration.Controls.Add((System.Windows.Forms.Control)this.datagrid_Client);
            this.tp_ClientConfiguration.Location = new System.Drawing.Point(4, 22);
            this.tp_ClientConfiguration.Name = "tp_ClientConfiguration";
            this.tp_ClientConfiguration.Padding = new System.Windows.Forms.Padding(3);
            this.tp_ClientConfiguration.Size = new System.Drawing.Size(423, 231);
            this.tp_ClientConfiguration.TabIndex = 0;
            this.tp_ClientConfiguration.Text = "Client";
            this.tp_ClientConfiguration.UseVisualStyleBackColor = true;
            this.tp_ServerConfiguration.Controls.Add((System.Windows.Forms.Control)this.datagrid_Server);
            this.tp_ServerConfiguration.Location = new System.Drawing.Point(4, 22);
            this.tp_ServerConfiguration.Name = "tp_ServerConfiguration";
            this.tp_ServerConfiguration.Padding = new System.Windows.Forms.Padding(3);
            this.tp_ServerConfiguration.Size = new System.Drawing.Size(423, 231);
            this.tp_ServerConfiguration.TabIndex = 1;
            this.tp_ServerConfiguration.Text = "Server";
            this.tp_ServerConfiguration.UseVisualStyleBackColor = true;
            this.datagrid_Server.AllowUserToAddRows = false;
            this.datagrid_Server.AllowUserToDeleteRows = false;
            this.datagrid_Server.AllowUserToResizeColumns = false;
            this.datagrid_Server.AllowUserToResizeRows = false;
            this.datagrid_Server.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.datagrid_Server.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.datagrid_Server.Location = new System.Drawing.Point(0, 0);
            this.datagrid_Server.Name = "datagrid_Server";
            this.datagrid_Server.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.datagrid_Server.Size = new System.Drawing.Size(423, 231);
            this.datagrid_Server.TabIndex = 1;
            this.tp_Trace.Controls.Add((System.Windows.Forms.Control)this.datagrid_Trace);
            this.tp_Trace.Location = new System.Drawing.Point(4, 22);
            this.tp_Trace.Name = "tp_Trace";
            this.tp_Trace.Size = new System.Drawing.Size(423, 231);
            this.tp_Trace.TabIndex = 2;
            this.tp_Trace.Text = "Trace";
            this.tp_Trace.UseVisualStyleBackColor = true;
            this.datagrid_Trace.AllowUserToAddRows = false;
            this.datagrid_Trace.AllowUserToDeleteRows = false;
            this.datagrid_Trace.AllowUserToResizeColumns = false;
            this.datagrid_Trace.AllowUserToResizeRows = false;
            this.datagrid_Trace.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.datagrid_Trace.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.datagrid_Trace.Location = new System.Drawing.Point(0, 3);
            this.datagrid_Trace.Name = "datagrid_Trace";
            this.datagrid_Trace.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.datagrid_Trace.Size = new System.Drawing.Size(423, 228);
            this.datagrid_Trace.TabIndex = 2;
            this.AcceptButton = (System.Windows.Forms.IButtonControl)this.btn_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = (System.Windows.Forms.IButtonControl)this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(455, 310);
            this.Controls.Add((System.Windows.Forms.Control)this.tb_Configuration);
            this.Controls.Add((System.Windows.Forms.Control)this.btn_OK);
            this.Controls.Add((System.Windows.Forms.Control)this.btn_Cancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UA_Configuration";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UA_Configuration";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UA_Configuration_FormClosing);
            ((System.ComponentModel.ISupportInitialize)this.datagrid_Client).EndInit();
            this.tb_Configuration.ResumeLayout(false);
            this.tp_ClientConfiguration.ResumeLayout(false);
            this.tp_ServerConfiguration.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.datagrid_Server).EndInit();
            this.tp_Trace.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.datagrid_Trace).EndInit();
            this.ResumeLayout(false);
        }
    }
}
