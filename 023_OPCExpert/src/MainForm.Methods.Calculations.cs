using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Debugging;
using Resources;
using Resources.InterProcess;

namespace OPCExpert
{
    /// <summary>Showing and editing calculations, and signal generators that write to an item.</summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// A bridge or calculation on a virtual server (any resource that is one): a bridge watches its
        /// destination server's connection, an archive bridge is marked as archiving.
        /// </summary>
        private EVirtualItem CreateVirtualItem(Resource server, bool bSubscribe, Type type, EItem destination, List<Resource> inputs,
            string name, string expression, string outputvalue, int updaterate, bool isBridge, bool Archive = false)
        {
            EVirtualItem item = CreateVirtualItem(server as EVirtualServer, bSubscribe, type, destination, inputs, name, expression, outputvalue,
                updaterate, true, isBridge, false);
            if (item != null) item.Archiving = Archive;
            return item;
        }

        /// <summary>
        /// Shows a calculation (or bridge) in the calculation dialog; with edit its expression, inputs
        /// and settings can be changed, and the lists show the changes.
        /// </summary>
        private void DisplayVirtualItem(EVirtualItem item, bool edit)
        {
            if (item == null) return;
            EVirtualServer server = item.Server as EVirtualServer ?? m_localcomputer?.Servers.OfType<EVirtualServer>().FirstOrDefault();
            using (VirtualItemProperties dialog = new VirtualItemProperties(server, item, item.InputItems, item.Properties.UpdateRate, true))
            {
                if (edit) dialog.DialogMode = VirtualItemProperties.CalculationDialogMode.EditMode;
                dialog.delCreateVirtualItem = CreateVirtualItem;
                dialog.delisCalculationAlreadyInListView = isCalculationAlreadyInListView;
                dialog.delSubscribeItem = SubscribeItem;
                dialog.delCheckWindowsException = CheckWindowsException;
                dialog.StartPosition = FormStartPosition.CenterParent;
                if (dialog.ShowDialog(this) == DialogResult.OK && edit)
                {
                    NoteItemUpdates(new[] { item }, "Edit");
                    ApplyResourceUpdate(item, "NameRefresh");
                }
            }
        }

        /// <summary>
        /// Write &gt; Signal: a calculation that generates a signal (sine, cosine, ramp or random, chosen
        /// in the calculation dialog) is made on the virtual server and bridged to the item, so the
        /// signal is written to it.
        /// </summary>
        private void DisplaySignalGenerator(EItem item, EVirtualServer vserv)
        {
            if (item == null) return;
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => DisplaySignalGenerator(item, vserv)));
                return;
            }
            vserv = vserv ?? m_localcomputer?.Servers.OfType<EVirtualServer>().FirstOrDefault();
            int rate = item.Properties.UpdateRate > 0 ? item.Properties.UpdateRate : ExpertConfiguration.Options.SubscriptionRate;
            using (VirtualItemProperties dialog = new VirtualItemProperties(vserv, null, new List<Resource>(), rate, false))
            {
                dialog.ItemName = item.UserFriendlyName + " Signal";
                if (item.Properties.DataType != null) dialog.DataType = item.Properties.DataType;
                dialog.delCreateVirtualItem = CreateVirtualItem;
                dialog.delisCalculationAlreadyInListView = isCalculationAlreadyInListView;
                dialog.delSubscribeItem = SubscribeItem;
                dialog.delCheckWindowsException = CheckWindowsException;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowDialog(this);

                EItem signal = dialog.CurrentItemInForm;
                if (signal == null) return;
                EVirtualItem bridge = BridgeItems(signal, item, true);

                ResourceInfo info = new ResourceInfo(item.Server?.UserFriendlyName ?? "N/A", item.Server?.Computer?.UserFriendlyName ?? "N/A");
                info.Source = "OPC Expert";
                info.Date = DateTime.Now;
                info.MessageLevel = bridge != null ? ResourceInfo.Level.Information : ResourceInfo.Level.Error;
                info.ErrorCode = 0x87000000;
                info.Description = bridge != null
                    ? "The signal \"" + signal.UserFriendlyName + "\" (" + dialog.Expression + ") is written to \"" + item.UserFriendlyName + "\"."
                    : "The signal \"" + signal.UserFriendlyName + "\" could not be bridged to \"" + item.UserFriendlyName + "\".";
                SendMessageToListView(info);
            }
        }
    }
}
