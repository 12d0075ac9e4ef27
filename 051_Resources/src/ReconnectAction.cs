/*
 * Asks the redundant server given through SetServer to reconnect when a trigger fires, as long as
 * ReconnectServer is true. OnFalse and events outside the listed ones cause no reconnect.
 */
using CommonInterfaces;
using System;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class ReconnectAction : Action
    {
        [XmlAttribute]
        public bool ReconnectServer { get; set; } = true;

        /// <summary>
        /// Kept out of both binary and XML serialization, so after loading SetServer must supply it
        /// again; the as-cast leaves it null for any server that is not a RedundantServer.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private EServer server;

        public ReconnectAction() { }


        public void SetServer(EServer redundantserver)
        {
            server = redundantserver as RedundantServer;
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
                        // The reconnect argument is a one-element array holding the integer 0.
                        if (ReconnectServer) server.Reconnect(new object[] { (int)0});
                        break;
                    }
                case  TriggerEvent.OnTrue:               
                case  TriggerEvent.OnLowToHigh:
                case  TriggerEvent.OnHighToLow:
                case  TriggerEvent.OnChange:
                case  TriggerEvent.OnLC:
                case  TriggerEvent.OnHC:
                    {
                        if (ReconnectServer) server.Reconnect(new object[] { (int)0}); break;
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
