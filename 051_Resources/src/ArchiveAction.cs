/*
 * Pauses or resumes data transfer in the DataTransferEngine given through SetServer when a trigger
 * fires, using one of three modes picked from the engine options. DetermineState turns the trigger
 * event into resume (true) or pause (false). With buffering enabled, bridge items are paused or
 * resumed and the buffer is started or stopped. With value sampling on, virtual items are enabled
 * and unpaused, or paused. Otherwise the destination items are paused or resumed, with optional
 * connection-status writes, then sampled and synchronized or unsubscribed.
 */
using CommonInterfaces;
using Opc;
using Opc.Da;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class ArchiveAction : Action
    {
        /// <summary>
        /// Set only by SetServer through an as-cast, so any other EServer type leaves it null;
        /// every Trigger path reads it without a check, so SetServer must run first with a
        /// DataTransferEngine.
        /// </summary>
        private DataTransferEngine theserver;
        [XmlAttribute]
        public bool EnableArchiving = true;
        /// <summary>
        /// When true, the destination items receive a connection-status quality as the trigger
        /// fires. Only the branch used when neither buffering nor sampling is on reads this flag.
        /// </summary>
        [XmlAttribute]
        public bool IndicateTriggerFiring = true;

        public ArchiveAction() { }


        public void SetServer(EServer calculationserver)
        {
            theserver = calculationserver as DataTransferEngine;
        }

        public override void Trigger(TriggerEvent trig)
        {
            //Nothing to do at this moment;
        }

        /// <summary>
        /// Works out the pause/resume decision once, finds the destination server, then branches on
        /// the engine options; only one branch runs per call.
        /// </summary>
        public override void Trigger(TriggerEvent trig, Trigger thetrigger)
        {
            bool state = DetermineState(trig, thetrigger);
            // Stays -1 unless an item gets enabled, in which case it holds that item's update
            // rate; it is handed by ref to SubscribeToItems.
            int rate = -1;

            List<EItem> subitems = new List<EItem>();
            EServer theServer = null;

            // Takes the destination server of the first flat item whose input aliases include the
            // trigger item's alias; if none matches, theServer stays null and each mode falls back
            // to switching every flat item.
            foreach (var item in theserver.FlatItems)
                if (item.Value.InputAliases.Contains(thetrigger.Item.Alias))
                {
                    theServer = item.Value.DestinationItem.Server;
                    break;
                }
            // Buffering takes precedence: when the buffer is enabled the SampleValues flag is
            // never looked at.
            if ((theserver.Options as DataTransferEngine.VirtualServerOptions).Buffer.Enabled)
            {
                if (state)
                {
                    // Only bridge items are touched, and items that take the trigger item as input
                    // are skipped; the rest are unpaused before buffering starts.
                    foreach (var item in theserver.FlatItems)
                        if (item.Value.InputAliases.Contains(thetrigger.Item.Alias))
                            continue;
                        else 
                            if (!item.Value.IsBridge)continue;
                        else
                            item.Value.SetPaused(false);
                    (theserver.Options as DataTransferEngine.VirtualServerOptions).Buffer.StartBuffering();
                }
                else
                {
                    // Mirror of the resume path: the same bridge items are paused, then buffering
                    // stops.
                    foreach (var item in theserver.FlatItems)
                        if (item.Value.InputAliases.Contains(thetrigger.Item.Alias))
                            continue;
                        else 
                            if (!item.Value.IsBridge)continue;
                        else
                            item.Value.SetPaused(true);
                    (theserver.Options as DataTransferEngine.VirtualServerOptions).Buffer.StopBuffering();
                }

            }
            else if ((theserver.Options as DataTransferEngine.VirtualServerOptions).SampleValues)
            {
                if (theServer != null)
                {
                    // Nested scan: for each item on the destination server, every flat virtual
                    // item writing to that alias is found, so the cost grows with the product of
                    // both counts.
                    foreach (var item in theServer.Items)
                    {
                        foreach (var vitem in theserver.FlatItems)
                        {
                            if (vitem.Value.DestinationItem.Alias == item.Value.Alias)
                            {
                                // Virtual items fed by the trigger item are left alone in either
                                // state.
                                if (vitem.Value.InputAliases.Contains(thetrigger.Item.Alias))
                                    continue;
                                if (state)
                                {
                                    // On resume an item not yet enabled is enabled and collected,
                                    // and its update rate overwrites rate, so with several such
                                    // items the last one's rate is kept. On pause items are only
                                    // paused, not disabled.
                                    if (!vitem.Value.Enabled)
                                    {
                                        vitem.Value.SetEnabled(true); subitems.Add(vitem.Value); rate = vitem.Value.Properties.UpdateRate;
                                    }
                                    vitem.Value.SetPaused(false);
                                }
                                else { vitem.Value.SetPaused(true); }
                            }
                        }
                    }
                }
                else
                {
                    // No destination server was found, so every flat item is switched: resume
                    // enables and unpauses, pause disables and pauses, and each item is collected.
                    foreach (var vitem in theserver.FlatItems)
                    {
                        if (state)
                        {
                            if (!vitem.Value.Enabled)
                            {
                                vitem.Value.SetEnabled(true);
                                rate = vitem.Value.Properties.UpdateRate;
                            }
                            vitem.Value.SetPaused(false);
                        }
                        else { vitem.Value.SetEnabled(false); vitem.Value.SetPaused(true); }
                        subitems.Add(vitem.Value);
                    }
                }
            }
            else
            {
                if (theServer != null)
                {
                    // Gathers every virtual item that outputs to any item of the destination
                    // server, through the alias lookup.
                    List<EVirtualItem> destinationitems = new List<EVirtualItem>();
                    foreach (var item in theServer.Items)
                    {
                        List<EVirtualItem> destitems = theserver.OutputVirtualItemLookup[item.Value.Alias];
                        destinationitems.AddRange(destitems);
                    }

                    // The status write comes before unpausing on resume and after pausing on
                    // pause, so in both directions it goes out while the items are in their paused
                    // state.
                    if (IndicateTriggerFiring && state)
                    {
                        // Inside this block state is true, so the reconnect quality is chosen and
                        // the engine maps it to a status code.
                        uint quality = state ? theserver.GetStatusCodeForSpecialQuality((theserver.Options as DataTransferEngine.VirtualServerOptions).ServerConnectionStatus.ReconnectQuality) : theserver.GetStatusCodeForSpecialQuality((theserver.Options as DataTransferEngine.VirtualServerOptions).ServerConnectionStatus.DisconnectQuality);
                        theserver.SendConnectionStatusToDestination(destinationitems, quality);
                    }
                    foreach (var item in destinationitems)
                        item.SetPaused(!state);
                    if (IndicateTriggerFiring && !state)
                    { 
                        // Inside this block state is false, so the disconnect quality is chosen.
                        uint quality = state ? theserver.GetStatusCodeForSpecialQuality((theserver.Options as DataTransferEngine.VirtualServerOptions).ServerConnectionStatus.ReconnectQuality) : theserver.GetStatusCodeForSpecialQuality((theserver.Options as DataTransferEngine.VirtualServerOptions).ServerConnectionStatus.DisconnectQuality);
                        theserver.SendConnectionStatusToDestination(destinationitems, quality);
                    }
                    // On resume, sampling and synchronizing the destination items happen before
                    // the subscribe call.
                    if (state)
                    {
                        theserver.SampleAndSynchronize(destinationitems);
                        theserver.SubscribeToItems(subitems,ref rate);
                    }
                    else
                    {
                        theserver.UnSubscribeToItems(subitems, true);
                    }
                }
                else
                {
                    // Same fallback as in sampling mode: every flat item is enabled and unpaused,
                    // or disabled and paused.
                    foreach (var item in theserver.FlatItems)
                    {

                        if (state)
                        {
                            if (!item.Value.Enabled)
                            {
                                item.Value.SetEnabled(true);
                                rate = item.Value.Properties.UpdateRate;
                            }
                            item.Value.SetPaused(false);
                        }
                        else { item.Value.SetEnabled(false); item.Value.SetPaused(true); }
                        subitems.Add(item.Value);
                    }
                }

            }
        }

        /// <summary>
        /// Maps the trigger event to resume (true) or pause (false). OnTrue follows the trigger
        /// item's current value when it is a bool, so a false reading pauses; OnFalse always
        /// pauses; every other event and any non-bool value yields true.
        /// </summary>
        private bool DetermineState(TriggerEvent trig, Trigger thetrigger)
        {
            bool state = true;
            // With no trigger item the value is null, so OnTrue falls back to true.
            var value = thetrigger.Item?.Properties.Value;

            switch (trig)
            {
                case TriggerEvent.OnWrite:
                    {
                        state = true;
                        break;
                    }
                case TriggerEvent.OnTrue:
                    {
                        if (value is bool)
                        {
                            return (bool)value;
                        }
                        state = true;break;
                    }
                case TriggerEvent.OnLowToHigh:
                    { state = true; break; }
                case TriggerEvent.OnHighToLow:
                    { state = true; break; }
                case TriggerEvent.OnChange:
                    { state = true; break; }
                case TriggerEvent.OnLC:
                    { state = true; break; }
                case TriggerEvent.OnHC:
                    { state = true; break; }
                case TriggerEvent.OnFalse:
                    { state = false; break; }
                default:
                    break;
            }

            return state;
        }

        internal override void Create()
        {
        }
    }
}
