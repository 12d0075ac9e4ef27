/*
 * Starts a switchover on the RedundantServer given through SetServer whenever a trigger fires with
 * OnWrite or one of the listed change events, as long as InitiateSwitchOver is true.
 */
using CommonInterfaces;
using System;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class RedundancyAction : Action
    {
        /// <summary>
        /// Serialized as an XML attribute; when false, Trigger does nothing for any event.
        /// </summary>
        [XmlAttribute]
        public bool InitiateSwitchOver { get; set; } = true;

        /// <summary>
        /// Not serialized in either form, so it must be set again through SetServer after loading;
        /// a server of another type leaves it null.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private RedundantServer redundantserver;

        public RedundancyAction() { }


        public void SetServer(EServer redundantserver)
        {
            this.redundantserver = redundantserver as RedundantServer;
        }


        public override void Trigger(TriggerEvent trig)
        {
        }

        public override void Trigger(TriggerEvent trig,Trigger thetrigger)
        {
            switch (trig)
            {
                case  TriggerEvent.OnWrite:
                    {                        
                        if (InitiateSwitchOver) redundantserver.InitiateSwitchOver();
                        break;
                    }
                // These events share one body with OnWrite; OnFalse and unlisted values do
                // nothing.
                case  TriggerEvent.OnTrue:               
                case  TriggerEvent.OnLowToHigh:
                case  TriggerEvent.OnHighToLow:
                case  TriggerEvent.OnChange:
                case  TriggerEvent.OnLC:
                case  TriggerEvent.OnHC:
                    {
                        if (InitiateSwitchOver) redundantserver.InitiateSwitchOver();
                        break;
                    }
                case  TriggerEvent.OnFalse:
                    break;
                default:
                    break;
            }
        }

        internal override void Create()
        {
        }
    }
}
