/*
 * Handles the main form's export and archive actions. The CSV export handler gathers items from
 * the active tab and asks for columns through an ExportForm dialog, or from a server tab's dialog.
 * It then writes the file on a background thread, or lets a bridging server tab write its own CSV.
 * Right-clicking a tab selects it and opens the bridge menu for server tabs. The archive menu
 * items collect the selected items from the last focused list or tree, then either send them to
 * the auto-add database or loop through ArchiveChoice dialogs to set up a new archive.
 */
namespace OPCExpert
{
  using System;
  using System.Linq;
  using System.Windows.Forms;
  using System.Collections.Generic;
  using System.Threading;

  using Expert_Server_Configuration;
  using Resources;

  public partial class MainForm : System.Windows.Forms.Form
  { 
    /// <summary>
    /// Can export realtime items or single server
    /// </summary>
    private void exportCSVToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // bGotFields decides whether the shared save step at the end runs; fields stays null unless
      // a server tab's dialog already supplied the columns.
      TabPage selectedtab = tabcrtl_ListviewTabs.SelectedTab;
      ServerTab tab = null;
      bool bGotFields = true;
      List<EItem> items = new List<EItem>();
      List<Resources.InterProcess.Excelxml.ExcelColumns.Column> fields = null;
      // A server tab is one whose TabPage matches the selected tab; every other tab falls through
      // to the list and Alarms & Events branches.
      if ((tab = m_UAServers.Keys.ToList().FirstOrDefault(b => b.TabPage == selectedtab)) != null)
      {
        // The dialog is told to offer all inputs only when ArchiveSetup returns false, and only
        // then is it given the input items.
        bool bAll = !tab.ArchiveSetup();
        using (ExportForm export_form = new ExportForm(bAll))
        {
          if (bAll)
          { export_form.InputResources = tab.ReturnInputItems(); }
          // Cleared before the dialog so that cancelling, or choosing bridging, skips the shared
          // save step below.
          bGotFields = false;
          export_form.SetDefault();
          if (export_form.ShowDialog() == DialogResult.OK)
          {
            if (!export_form.bBridging)
            {
              bGotFields = true;
              fields = export_form.ChosenFields;
              try
              {
                if (export_form.bSource == true) { items.AddRange(tab.ReturnInputItems()); }
                if (export_form.bDestsination == true) { items.AddRange(tab.ReturnDestinationItems()); }
                // With neither source nor destination ticked, the input items are exported as if
                // source had been chosen.
                if ((export_form.bSource == false) && (export_form.bDestsination == false))
                { items.AddRange(tab.ReturnInputItems()); }
              }
              catch (Exception)
              {
                // Any failure while collecting items ends the handler, so nothing is exported.
                return;
              }
            }
            else
            {
              // In bridging mode the tab writes the CSV itself with the chosen columns, and no
              // items are gathered here.
              using (SaveFileDialog opener = new SaveFileDialog())
              {
                opener.Filter = "csv files (*.csv)|*.csv";
                opener.FileName = "OPC Expert CSV savefile";
                if (opener.ShowDialog() == DialogResult.OK)
                {
                  tab.ExportToCSV(opener.FileName, export_form.ChosenFields);
                }
              }
            }

          }
        }
      }
      else
      {
        if (tabcrtl_ListviewTabs.SelectedTab == tab_ListViewItems)
        {
          items.AddRange(m_Listviews[lvRealTimeItems]);
        }
        else
        {
          ListView visible_lv;
          // The first visible list view registered in m_Listviews supplies the items.
          if ((visible_lv = m_Listviews.Keys.FirstOrDefault(lv => lv.Visible)) != null)
          {
            items.AddRange(m_Listviews[visible_lv]);
          }
          else if (selectedtab.Text == "Alarms & Events")
          {
            // Items come only from subscriptions on connected Alarms & Events servers;
            // disconnected servers add nothing.
            List<Resources.Resource> ae_items = m_ResourceList.FindAll(t => t is Resources.AEServer);
            foreach (Resources.EServer e_server in ae_items)
            {
              if (e_server.Connected)
              {
                foreach (AESubscription sub in e_server.Subscriptions.Values)
                {
                  items.AddRange(sub.Items);
                }
              }
            }
          }
        }
      }
      if (bGotFields)
      {
        if (fields == null)
        {
          // No columns were chosen yet, so a second dialog is built around the collected items to
          // pick them.
          ExportForm export_form = new ExportForm(false) { InputResources = items };
          try
          {
            export_form.bBridging = false;
            export_form.SetDefault();
            if (export_form.ShowDialog() == DialogResult.OK)
            {
              SaveFileDialog opener = new SaveFileDialog();
              opener.Filter = "csv files (*.csv)|*.csv";
              opener.FileName = "OPC Expert CSV savefile";
              if (opener.ShowDialog() == DialogResult.OK)
              {
                // The file is written on a background thread, so the handler returns as soon as
                // the thread starts; IsBackground lets the process exit without waiting for it.
                Thread worker = new Thread(() =>
                {
                  ExportToCSV(items, opener.FileName, export_form.ChosenFields);
                });
                worker.IsBackground = true;
                worker.Start();
              }
            }
          }
          finally
          {
            export_form?.Dispose();
          }
        }
        else
        {
          using (SaveFileDialog opener = new SaveFileDialog())
          {
            opener.Filter = "csv files (*.csv)|*.csv";
            opener.FileName = "OPC Expert CSV savefile";
            if (opener.ShowDialog() == DialogResult.OK)
            {
              Thread worker = new Thread(() =>
              {
                ExportToCSV(items, opener.FileName, fields);
              });
              worker.IsBackground = true;
              worker.Start();
            }
          }
        }

      }
    }



    private void ExpertXMLItems(List<Resources.EItem> items)
    {

    }

    private void tabcrtl_ListviewTabs_MouseClick(object sender, MouseEventArgs e)
    {

      // Only right clicks are handled; left clicks keep the control's normal tab switching.
      if (e.Button != MouseButtons.Right)
        return;

      // Selects whichever tab's header rectangle contains the click point, so the menu acts on the
      // tab under the pointer.
      for (int i = 0; i < tabcrtl_ListviewTabs.TabCount; i++)
        if (tabcrtl_ListviewTabs.GetTabRect(i).Contains(e.Location))
          tabcrtl_ListviewTabs.SelectedIndex = i;

      if (m_UAServers.Keys.ToList().Exists(t => t.TabPage == tabcrtl_ListviewTabs.SelectedTab))
      {
        // The bridge and close menu opens only over tabs that belong to a registered server.
        cms_BridgeClose.Show(Control.MousePosition); 
      } 
    }

    /// <summary>
    /// Unlike TSMI_Archive_Click, this takes the selection from every list view in use, and it
    /// always starts a new archive rather than using the auto-add database.
    /// </summary>
    private void TSMI_AddToNewArchive_Click(object sender, EventArgs e)
    {
      List<Resources.EItem> items = new List<Resources.EItem>();
      if (LastFocused == eFocused.ItemListView)
      {
        foreach (KeyValuePair<ListView, List<Resources.EItem>> lv in m_Listviews)
        {
          if (IsListInUse(lv.Key))
          {
            foreach (int i in lv.Key.SelectedIndices)
            {
              items.Add(lv.Value[i] as Resources.EItem);
            }
          }
        }
      }
      else if (LastFocused == eFocused.LeftTree)
        items.Add(tvLeftTree.SelectedNode.Tag as Resources.EItem);
      else
        items.Add(tvRightTree.SelectedNode.Tag as Resources.EItem);

      // With nothing selected, no archive dialog is shown.
      if (items.Count() == 0) return;

      SetUpNewArchive(items);
    }

    private void TSMI_Archive_Click(object sender, EventArgs e)
    {
      List<Resources.EItem> items = new List<Resources.EItem>();
      if (LastFocused == eFocused.ItemListView)
      {
        // Only the real-time list view's selection is read here, by index into its backing item
        // list.
        foreach (int i in lvRealTimeItems.SelectedIndices)
        {
          items.Add(m_Listviews[lvRealTimeItems][i] as Resources.EItem);
        }
      }
      else if (LastFocused == eFocused.LeftTree)
        items.Add(tvLeftTree.SelectedNode.Tag as Resources.EItem);
      else
        items.Add(tvRightTree.SelectedNode.Tag as Resources.EItem);
      ProcessItemsforArchiving(items);
    }

    private void ProcessItemsforArchiving(List<Resources.EItem> items)
    {
      if (items.Count() == 0) return;
      // When the new archiving option is on, the auto-add database is ignored.
      if (Resources.InterProcess.ExpertConfiguration.Options.UseNewArchiving)
      {
        SetUpNewArchive(items);
        return;
      }
      if (AutoAddDatabase != null)
      {

        if (AutoAddDatabase is Resources.SQLArchiveServer)
        {
          // SQL archive items are created off the UI thread.
          Thread worker = new Thread(() =>
          {
            CreateArchiveItems(AutoAddDatabase as Resources.SQLArchiveServer, items, true);
          });
          worker.IsBackground = true;
          worker.Start();
        }

        else if (AutoAddDatabase is Resources.CSVBundleServer)
        {

          Resources.CSVBundleServer csvServer = (AutoAddDatabase as Resources.CSVBundleServer);

          if ((csvServer.Settings.HeaderFormat.Format == Resources.Drivers.FileManager.HeaderFormats.HeaderFormat.OneFilePerItem) || 
            (csvServer.Settings.HeaderFormat.Format == Resources.Drivers.FileManager.HeaderFormats.HeaderFormat.OneFilePerItemAE))
          {
            // Bundle servers that write one file per item, including the AE variant, are refused
            // with this exception before any bridging happens.
            throw new NotSupportedException("One file per item is currently not supported.");
          }
          BridgeArchiveItemsToServer(csvServer, items);
          TSMI_Archive.HideDropDown();
          cmsRightClick.Hide();
        }

        else
        {
          // Auto-add databases of any other type do nothing apart from closing the menus.
          TSMI_Archive.HideDropDown();
          cmsRightClick.Hide();
          return;
        }


        TSMI_Archive.HideDropDown();
        cmsRightClick.Hide();
      }
      else
      { SetUpNewArchive(items); }

    }

    /// <summary>
    /// Shows ArchiveChoice again after each OK for as long as SetUpNewArchiveSwitchCase returns
    /// true; cancelling the dialog ends the loop at once.
    /// </summary>
    private void SetUpNewArchive(List<Resources.EItem> items)
    {
      bool loop = false;
      do
      {
        using (ArchiveChoice choice_form = new ArchiveChoice())
        {
          if (choice_form.ShowDialog() == DialogResult.OK)
          {
            loop = SetUpNewArchiveSwitchCase(items, choice_form.Choice);
          }
          else
          { break; }
        }
      } while (loop);

    }
  }
}
