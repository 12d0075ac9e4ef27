/*
 * Handles menu actions for the server tab: editing a virtual item, pushing client settings for a
 * server, opening the Windows services console, resetting column widths and disposing components.
 * An edit does not change the item in place; it deletes the selected item and builds a new one
 * from the dialog's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using Opc.Ua;
using System.CodeDom;
using Opc.Ua.Configuration;
using Resources;
using System.CodeDom.Compiler;
using System.Net.NetworkInformation;
using System.ComponentModel.Design.Serialization;


namespace UAServerTab
{
    public partial class UAServerTab : System.Windows.Forms.UserControl
    {
        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<EItem> selectedItem = GetSelectedItems();
            EItem singleSelect = selectedItem?.FirstOrDefault();
            // Only the first selected item counts, and nothing happens unless it is a virtual
            // item; a null or empty selection gives null, which fails the type test.
            if (singleSelect is EVirtualItem)
            {
                VirtualItemProperties itemProperties = new VirtualItemProperties(null, singleSelect as EVirtualItem, (singleSelect as EVirtualItem).InputItems, 1000, true);
                if (itemProperties.ShowDialog() == DialogResult.OK)
                {
                    // The old item is removed only after the dialog returns OK. The replacement
                    // starts with an empty resource list and is enabled but paused.
                    Delete(new List<EItem>() { singleSelect });
                    EVirtualItem newitem = new EVirtualItem(VirtualServer, new List<Resource>(), itemProperties.ItemName, itemProperties.DataType, itemProperties.Expression, null, null, true, false);
                    newitem.Properties.UpdateRate = itemProperties.UpdateRate;
                    newitem.SetEnabled(true);
                    newitem.SetPaused(true);
                    ServerCreator.AddItems(new List<EVirtualItem>() { newitem });

                    EItem test = VirtualServer.Calculations.FirstOrDefault().Value;
                    AddListViewItems(new List<EItem>() { test });
                }
            }
        }

        public void UpdateOptions(EServer servertoupdate)
        {
            ServerCreator.UpdateClientConfiguration(servertoupdate);
        }

        private void openservicestoolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Process.Start("services.msc");
        }

        private void showAllColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAllColumns();
        }
        private void ShowAllColumns()
        {
            foreach (KeyValuePair<string, Column> col in ColumnSetup)
            {
                // Every column gets width 60. The setup is then applied to the view and saved.
                col.Value.ColumnWidth = 60;
            }
            SetColumns(ColumnSetup);
            SaveColumnSetup(ColumnSetup);
        }

        private void destinationServerSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }
        protected override void Dispose(bool disposing)
        {
            // The designer components are released only on explicit disposal, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
