/*
 * Polls the source items of the DataTransferEngine given through SetServer when a trigger fires
 * with any event other than OnFalse. Trigger asks DetermineState first and returns on false; with
 * PollSource set, it passes every flat item to Synchronize.
 */
using CommonInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class SynchronizeAction : Action
    {
        /// <summary>
        /// Set by SetServer through an as-cast; Trigger uses it without a check, so SetServer must
        /// run first with a DataTransferEngine.
        /// </summary>
        private DataTransferEngine theserver;
        [XmlAttribute]
        public bool PollSource = true;

        [XmlAttribute]
        public List<string> Aliases = new List<string>();

        public SynchronizeAction() { }


        public void SetServer(EServer calculationserver)
        {
            theserver = calculationserver as DataTransferEngine;
        }

        public override void Trigger(TriggerEvent trig)
        {
            //Nothing to do at this moment;
        }

        public override void Trigger(TriggerEvent trig, Trigger thetrigger)
        {
            bool state = DetermineState(trig, thetrigger);
            if (!state)
                return;

            int rate = -1;

            // Clearing first leaves the count at zero, so the all-items path below is the one that
            // runs.
            Aliases.Clear();
            if (Aliases.Count == 0)//update all items
            {
                if (PollSource)//update by polling all source items
                {
                    // Every flat item is handed over as a new list, with the second argument true.
                    theserver.Synchronize(theserver.FlatItems.Values.ToList(),true);
                }
            }
        }

        /// <summary>
        /// Unlike the archive action, this ignores the trigger item's value: OnFalse gives false
        /// and every other event gives true.
        /// </summary>
        private bool DetermineState(TriggerEvent trig, Trigger thetrigger)
        {
            bool state = true;

            switch (trig)
            {
                case TriggerEvent.OnWrite:
                    {
                        state = true;
                        break;
                    }
                case TriggerEvent.OnTrue:
                    {
                        state = true;
                        break;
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
