/*
 * Lists servers the program has hidden and restores a chosen one. The constructor reads two
 * registry places: the subkeys of HKLM "SOFTWARE\OPC Expert\Registry changes", and the HKCR
 * "WOW6432Node\CLSID" subkeys whose names contain "OPC Expert Remove". Each entry's default value
 * goes into the list box and into _Servers, together with its parent key's full name. The restore
 * handler uses that parent name to find the entry again, copies it back under CLSID, deletes the
 * hidden copy and removes the list item. The dialog result tells the caller whether anything was
 * restored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using ConfigurationClasses;
using CommonInterfaces.Modals;
using Resources;

namespace OPCExpert
{
  public partial class HiddenServers : Form
  {
    /// <summary>
    /// Maps a server's display name (its hidden key's default value) to the full name of the parent
    /// key it was found under; a duplicate name makes Add throw, so the later entry is logged and
    /// never listed.
    /// </summary>
    Dictionary<string, string> _Servers = new Dictionary<string, string>();
    /// <summary>
    /// Set once any server is restored, so closing returns OK rather than Cancel and the caller
    /// knows to refresh.
    /// </summary>
    bool _RefreshOnClose = false;

    public HiddenServers()
    {
      InitializeComponent();
      string keyToAdd = "SOFTWARE\\OPC Expert\\Registry changes";
      try
      {
        _Servers.Clear();
        // If this key is absent, OpenSubKey returns null, and the exception from GetSubKeyNames is
        // swallowed by the outer catch, leaving this source empty.
        using (RegistryKey rk = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, Environment.MachineName).OpenSubKey(keyToAdd, true))
        {
          foreach (string str in rk.GetSubKeyNames())
          {
            try
            {
              using (RegistryKey key = rk.OpenSubKey(str, true))
              {
                // GetValue("") reads the default value; if it is missing, ToString throws and the
                // entry is logged and skipped.
                string name = key.GetValue("").ToString();
                // rk.Name is the parent key's full path, the same for every entry in this loop,
                // not the entry's own key.
                _Servers.Add(name, rk.Name);
                lb_Servers.Items.Add(name);
              }
            }
            catch (Exception exc)
            {
              Debugging.LogTrace.WriteError("21080901 - There was a problem looking in the hidden servers. Most likely a incorrect registry install. Exception: " + exc.Message);
            }
          }
        }
      }catch (Exception) { }
      keyToAdd = @"WOW6432Node\CLSID\";
      try
      {
        using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey(keyToAdd, true))
        {
          foreach (string str in rk.GetSubKeyNames())
          {
            // Only CLSID subkeys renamed with the "OPC Expert Remove" marker count as hidden
            // servers.
            if (false == str.Contains("OPC Expert Remove"))
              continue;
            try
            {
              using (RegistryKey key = rk.OpenSubKey(str, true))
              {
                string name = key.GetValue("").ToString();
                _Servers.Add(name, rk.Name);
                lb_Servers.Items.Add(name);
              }
            }
            catch (Exception exc)
            {
              Debugging.LogTrace.WriteError("21080901 - There was a problem looking in the hidden servers. Most likely a incorrect registry install. Exception: " + exc.Message);
            }
          }
        }
      }
      catch (Exception){}
    }

    private void btn_Exit_Click(object sender, EventArgs e)
    {
      // Setting DialogResult on a modally shown form closes it.
      if (_RefreshOnClose)
        this.DialogResult = DialogResult.OK;
      else
        this.DialogResult = DialogResult.Cancel;
    }

    private void btn_RestoreServer_Click(object sender, EventArgs e)
    {
      if (lb_Servers.SelectedIndex != -1)
      {
        if (_Servers.ContainsKey(lb_Servers.SelectedItem.ToString()))
        {
          string key = "";
          // The stored parent path goes to EComputer.GetBaseKeyFromKeyName, whose out value is the
          // subkey path used to reopen the parent in both passes below.
          RegistryKey baseKey = EComputer.GetBaseKeyFromKeyName(_Servers[lb_Servers.SelectedItem.ToString()], out key);

          try
          {
            // First pass, for entries hidden under HKLM: the subkey whose default value matches
            // the selected name is copied to HKCR CLSID under the same subkey name, and its hidden
            // copy is then deleted.
            using (RegistryKey rk = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, Environment.MachineName).OpenSubKey(key, true))
            {
              foreach (string str in rk.GetSubKeyNames())
              {
                try
                {
                  using (RegistryKey subKey = rk.OpenSubKey(str, true))
                  {
                    string name = subKey.GetValue("").ToString();
                    if (name == lb_Servers.SelectedItem.ToString())
                    {
                      string oldBaseKey = "CLSID";
                      EComputer.CopyAndMoveKey(key + "\\" + str, oldBaseKey + "\\" + str, RegistryHive.LocalMachine, RegistryHive.ClassesRoot, false);
                      // The item is removed before the delete, so a failed delete, which is
                      // silently ignored, still drops the server from the list.
                      lb_Servers.Items.Remove(lb_Servers.SelectedItem);
                      try
                      {
                        using (RegistryKey keyToDelete = Registry.LocalMachine.OpenSubKey(key, true))
                        {
                          keyToDelete.DeleteSubKeyTree(str);
                        }
                      }
                      catch (Exception) { }
                      CustomMessageBox.CustomShowDialog("Succesfully restored \"" + name + "\".");
                      _RefreshOnClose = true;
                      // Restoring the last listed server closes the dialog with OK at once.
                      if (lb_Servers.Items.Count == 0)
                      {
                        this.DialogResult = DialogResult.OK;
                        return;
                      }
                      break;
                    }
                  }
                }
                catch (Exception exc)
                {
                  Debugging.LogTrace.WriteError("21080902 - There was a problem looking in the hidden servers. Most likely a incorrect registry install. Exception: " + exc.Message);
                }
              }
            }
          }catch (Exception){}
                  // Second pass, for entries hidden under HKCR; if the path does not open there,
                  // the exception is swallowed. The target drops the "OPC Expert Remove - "
                  // prefix, so "OPC Expert Remove - {X}" returns to "CLSID\{X}".
                  try
                  {
                    using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey(key, true))
                    {
                      foreach (string str in rk.GetSubKeyNames())
                      {
                        if (false == str.Contains("OPC Expert Remove"))
                          continue;
                        try
                        {
                          using (RegistryKey subKey = rk.OpenSubKey(str, true))
                          {
                            string name = subKey.GetValue("").ToString();
                            if (name == lb_Servers.SelectedItem.ToString())
                            {
                              string oldBaseKey = "CLSID";
                              EComputer.CopyAndMoveKey(key + "\\" + str, oldBaseKey + "\\" + str.Replace("OPC Expert Remove - ", ""), RegistryHive.ClassesRoot, RegistryHive.ClassesRoot, false);
                              lb_Servers.Items.Remove(lb_Servers.SelectedItem);
                              try
                              {
                                using (RegistryKey keyToDelete = Registry.ClassesRoot.OpenSubKey(key, true))
                                {
                                  keyToDelete.DeleteSubKeyTree(str);
                                }
                              }
                              catch (Exception) { }
                              CustomMessageBox.CustomShowDialog("Succesfully restored \"" + name + "\".");
                              _RefreshOnClose = true;
                              if (lb_Servers.Items.Count == 0)
                              {
                                this.DialogResult = DialogResult.OK;
                                return;
                              }
                              break;
                            }
                          }
                        }
                        catch (Exception exc)
                        {
                          Debugging.LogTrace.WriteError("21080902 - There was a problem looking in the hidden servers. Most likely a incorrect registry install. Exception: " + exc.Message);
                        }
                      }
                    }
                  }
                  catch (Exception) { }
        }
        else // Should never happen. Disable "Restore Server" btn just incase
          btn_RestoreServer.Enabled = false;
      }
      else // Should never happen. Disable "Restore Server" btn just incase
      {
        btn_RestoreServer.Enabled = false;
      }
    }

    /// <summary>
    /// Keeps the restore button enabled only while an item is selected.
    /// </summary>
    private void lb_Servers_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (lb_Servers.SelectedIndex != -1)
      {
        btn_RestoreServer.Enabled = true;
      }
      else
      {
        btn_RestoreServer.Enabled = false;
      }
    }

    private void lb_Servers_KeyUp(object sender, KeyEventArgs e)
    {
      // Enter acts as the restore button and Escape as Exit, with the same OK or Cancel choice.
      if (e.KeyCode == Keys.Return)
      {
        btn_RestoreServer_Click(sender, e);
      }
      if (e.KeyCode == Keys.Escape)
      {
        if (_RefreshOnClose)
          this.DialogResult = DialogResult.OK;
        else
          this.DialogResult = DialogResult.Cancel;
      }
    }
  }
}
