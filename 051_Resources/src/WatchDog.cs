/*
 * Binds a set of triggers to a set of actions and runs them as one unit. The constructor calls
 * Create on each action, SetEvents subscribes to every trigger's and action's PropertyChanged, and
 * Watch calls Set on each trigger. When a trigger reports, Trigger_PropertyChanged turns the
 * property name into a TriggerEvent and passes it to every action; changes reported by actions are
 * raised again from the WatchDog. Stop and Dispose undo this in reverse order. The class writes
 * its own XML (IXmlSerializable), and DeserializeWatchDog rebuilds one from a string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using Debugging;

namespace Resources
{
    [Serializable()]
    public class WatchDog : INotifyPropertyChanged, IDisposable, IXmlSerializable
    {
        /// <summary>
        /// Guards SetEvents and RemoveEvents so each runs its loops only once per state change.
        /// </summary>
        bool _EventsSet;
        private List<Trigger> triggers;
        private List<Action> actions;
        bool m_active;
        public bool Active
        {
            get
            {
                return m_active;
            }
            private set
            {
                m_active = value;
            }
        }
        public List<Trigger> Triggers
        {
            get
            {
                return triggers;
            }
        }
        public List<Action> Actions
        {
            get
            {
                return actions;
            }
        }
        public bool Enabled { get; set; } = true;  

        public bool EventsSet
        {
            get
            {
                return _EventsSet;
            }
            set
            {
                _EventsSet = value;
            }
        }
        /// <summary>
        /// True only with at least one trigger and at least one action.
        /// </summary>
        public bool Configured
        {
            get
            {
                return (triggers != null && triggers.Count != 0 && actions != null && actions.Count != 0);
            }
        }

        /// <summary>
        /// Each instance gets an id from 10 to 999; nothing checks that ids are unique, so two
        /// watchdogs can share one.
        /// </summary>
        [NonSerialized] private Random rdn = new Random();
        public int iId = -1;

        /// <summary>
        /// The lists are stored by reference, so later changes by the caller show here; null
        /// entries in actions are skipped for Create.
        /// </summary>
        public WatchDog(List<Trigger> triggers, List<Action> actions)
        {
            this.m_active = false;
            this.triggers = triggers;
            this.actions = actions;
            iId = rdn.Next(10, 1000);
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    if (action == null) continue;
                    action.Create();
                }
            }
        }

        /// <summary>
        /// Leaves both lists null until ReadXml fills them; SetEvents, Watch and Check loop over
        /// the lists and need them filled first.
        /// </summary>
        public WatchDog() : this(null, null)
        {
        }

        /// <summary>
        /// XmlSerializer sees IXmlSerializable and calls WriteXml inside a WatchDog root element;
        /// XDocument.ToString leaves out the XML declaration.
        /// </summary>
        public string Serialize()
        {
            XDocument doc = new XDocument();

            XmlSerializer serializer = new XmlSerializer(this.GetType());
            using (XmlWriter writer = doc.CreateWriter())
            {
                serializer.Serialize(writer, this);
            }

            return doc.ToString();
        }

        /// <summary>
        /// Removing each handler before adding it means a trigger or action has at most one
        /// subscription from this watchdog, even if it appears in the list twice.
        /// </summary>
        public void SetEvents()
        {
            if (!_EventsSet)
            {
                _EventsSet = true;
                foreach (Trigger t in this.triggers)
                {
                    t.PropertyChanged -= Trigger_PropertyChanged;
                    t.PropertyChanged += Trigger_PropertyChanged;
                }
                foreach (Action a in this.actions)
                {
                    a.PropertyChanged -= Action_PropertyChanged;
                    a.PropertyChanged += Action_PropertyChanged;
                }
            }
        }

        public void RemoveEvents()
        {
            if (_EventsSet)
            {
                _EventsSet = false;
                foreach (Trigger t in this.triggers)
                {
                    t.PropertyChanged -= Trigger_PropertyChanged;
                }
                foreach (Action a in this.actions)
                {
                    a.PropertyChanged -= Action_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Logs each action change, then re-raises it from the WatchDog with the action as sender;
        /// the try around logging keeps a logging failure from blocking the event.
        /// </summary>
        public void Action_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                LogTrace.WriteError("16061408 Action Property Changed.");
            }
            catch(Exception ex)
            {
                Debugging.LogTrace.WriteError("16100310 - There was an exception: " + ex.Message);
            }

            PropertyChanged?.Invoke(sender, e);
        }

        public void Trigger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Null when the sender is not a Trigger; actions then get a null trigger.
            Trigger trigger = sender as Trigger;

            // Unknown names fall back to NoValueChange. The TriggerTriggeredBecause... names are
            // taken as the events the actions handle; value criteria as ValueChangeEqTo.
            TriggerEvent triggerevent = TriggerEvent.NoValueChange;
            switch (e.PropertyName)
            {
                case "NoValueChange":
                case "TriggerTriggeredBecauseValueRemainedUnchangedForSpecifiedNumberOfSeconds":
                    triggerevent = TriggerEvent.NoValueChange;
                    break;
                case "ValueEqualTo":
                    triggerevent = TriggerEvent.ValueEqualTo;
                    break;
                case "ValueChange":
                case "TriggerTriggeredBecauseValueChanged":
                case "TriggerTriggeredBecauseValueMatchingSpecifiedInequalityChanged":
                    triggerevent = TriggerEvent.ValueChange;
                    break;
                case "ValueOutOfRange":
                    triggerevent = TriggerEvent.ValueOutOfRange;
                    break;
                case "Disconnected":
                case "TriggerTriggeredBecauseItemWentDisconnected":
                    triggerevent = TriggerEvent.Disconnected;
                    break;
                case "BadQuality":
                case "TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameTrue":
                    triggerevent = TriggerEvent.BadQuality;
                    break;
                case "UncertainQuality":
                case "TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameUncertain":
                    triggerevent = TriggerEvent.UncertainQuality;
                    break;
                case "Good":
                    triggerevent = TriggerEvent.Good;
                    break;
                case "TriggerTriggeredBecauseValueEqualCriteria":
                    triggerevent = TriggerEvent.ValueChangeEqTo;
                    break;
                case "TriggerCleared":
                    triggerevent = TriggerEvent.TriggerCleared;
                    break;
            }
            // Every action gets every event, in list order; an exception from one action stops the
            // ones after it.
            foreach (Action action in this.actions)
            {
                action.Trigger(triggerevent, trigger);
            }
        }

        /// <summary>
        /// Active is set only after every trigger's Set has returned, so a throw part way leaves
        /// the watchdog inactive.
        /// </summary>
        public void Watch()
        {
            LogTrace.WriteInfo("20022422");
            foreach (Trigger t in this.triggers)
            {
                t.Set();
            }
            LogTrace.WriteInfo("20022421");
            m_active = true;
        }

        /// <summary>
        /// Runs whether or not the watchdog is Active or Enabled.
        /// </summary>
        public void Check(bool bItemPropertiesChanged)
        {
            LogTrace.WriteInfo("20022403");

            LogTrace.WriteInfo("20022404");
            foreach (Trigger t in this.triggers)
            {
                t.Check();
                // A state change (not new properties) also checks the server's connection.
                if (!bItemPropertiesChanged) (t as ExpertTrigger)?.CheckServerDisconnection();
            }
        }

        /// <summary>
        /// Returns at once when not active, so Stop only runs after Watch.
        /// </summary>
        public void Stop()
        {
            if (!m_active)
                return;
            m_active = false;
            foreach (Trigger t in this.triggers)
            {
                t.Stop();
            }
        }

        public void Delete()
        {
            this.Dispose();
        }

        #region INotifyPropertyChanged Member

        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IDisposable Member

        /// <summary>
        /// Order matters: Stop and RemoveEvents loop over the lists, so the lists are nulled last.
        /// A second Dispose returns early in both, because Active and EventsSet are already false.
        /// </summary>
        public void Dispose()
        {
            Stop();
            RemoveEvents();
            triggers = null;
            actions = null;
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Member

        #region IXmlSerializable Member

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema() { return null; }
        public void ReadXml(XmlReader reader)
        {
            // The Enabled attribute is required: bool.Parse throws when it is missing or not
            // "True"/"False".
            Enabled = bool.Parse(reader.GetAttribute("Enabled"));
            actions = new List<Action>();
            triggers = new List<Trigger>();

            // Child elements are matched by name, Trigger or Action, and reading stops at the
            // first node that is not a start element. Triggers and actions are each read from a
            // subtree reader.
            while (reader.Read() && reader.IsStartElement())
            {
                if (reader.Name == typeof(Trigger).Name)
                {
                    // The base-type serializer reads the xsi:type attribute to build the right
                    // subclass; a result that is not a Trigger is added as null.
                    XmlSerializer triggerserializer = new XmlSerializer(typeof(Trigger));
                    Trigger t = (triggerserializer.Deserialize(reader.ReadSubtree())) as Trigger;
                    triggers.Add(t);
                }
                // Not else-if, so after a trigger the reader's new node is tested against Action
                // as well.
                if (reader.Name == typeof(Action).Name)
                {
                    XmlSerializer actionserializer = new XmlSerializer(typeof(Action));


                    object o = actionserializer.Deserialize(reader.ReadSubtree());
                    Action a = o as Action;
                    actions.Add(a);
                }
            }
        }

        /// <summary>
        /// Runs inside the root element that the caller opened. It writes the xsi and xsd namespace
        /// declarations once there so the child elements can use them for xsi:type. Each child goes
        /// through a Trigger or Action serializer, so the element names match the ones ReadXml
        /// tests for.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Enabled", this.Enabled.ToString());
            writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            if (triggers != null)
            {
                foreach (Trigger t in triggers)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Trigger));
                    serializer.Serialize(writer, t);
                }
            }
            if (actions != null)
            {
                foreach (Action a in actions)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Action));
                    serializer.Serialize(writer, a);
                }
            }
        }
        #endregion

        /// <summary>
        /// A null or empty string, or any exception while reading, gives a new empty WatchDog with
        /// null lists, so callers cannot tell a failed read from an empty one.
        /// </summary>
        public static WatchDog DeserializeWatchDog(string trigger)
        {
            if (String.IsNullOrEmpty(trigger))
                return new WatchDog();

            XmlSerializer xs = new XmlSerializer(typeof(WatchDog));
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(trigger)))
                {
                    WatchDog tc = (xs.Deserialize(reader) as WatchDog);
                    return tc;
                }
            }
            catch (Exception)
            {
                return new WatchDog();
            }
        }
    }
}
