/*
 * Abstract base for triggers that watch one EItem. Subclasses supply the lifecycle (Create, Set,
 * Check, Stop, ReInitialize) and report state changes as property names through OnPropertyChanged,
 * which passes them on according to TriggerTrue and TriggerFalse. The XmlInclude list lets an
 * XmlSerializer built for the base type write and read every listed subclass. Item and Triggered
 * are not persisted, so SetItem must be called after loading and before any check.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using Opc.Ua;
using Debugging;

namespace Resources
{
    /// <summary>
    /// XmlSerializer only knows the subclasses listed here; a new trigger type must be added, or
    /// serializing it as a Trigger throws.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(ExpertTrigger))]
    [XmlInclude(typeof(DisconnectedFromServerTrigger))]
    [XmlInclude(typeof(ValueChangesTrigger))]
    [XmlInclude(typeof(ValueNoChangeTrigger))]
    [XmlInclude(typeof(ValueComparisonTrigger))]
    [XmlInclude(typeof(QualityTrigger))]

    public abstract class Trigger : INotifyPropertyChanged
    {
        public abstract void Check();
        public abstract void Create();
        public abstract void Set();
        public abstract void Stop();
        public abstract void ReInitialize();

        // this is for triggering on bad to good and good to bad quality.
        public bool TriggerFalse { get; set; }
        public bool TriggerTrue { get; set; }
        /// <summary>
        /// Defaults to true; ValueNoChangeTrigger uses it to hold a raised trigger until the value
        /// changes.
        /// </summary>
        public bool WaitForGoodStatus { get; set; } = true;
        /// <summary>
        /// Defaults to true; subclasses then skip the check whenever the item value is null.
        /// </summary>
        public bool DontTriggerWhenNull { get; set; } = true;

        [XmlIgnore]
        public EItem Item { get; internal set; }

        /// <summary>
        /// Only subclasses in this assembly set it; the value subclasses use it so that each raise
        /// or clear is reported once.
        /// </summary>
        [XmlIgnore]
        public bool Triggered { get; internal set; }

        /// <summary>
        /// The attribute applies to the event's backing field, so subscribers are left out of
        /// binary serialization.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fault events (the short names and the TriggerTriggeredBecause... names the triggers
        /// raise) pass to subscribers only when TriggerTrue is set, and Good or TriggerCleared
        /// only when TriggerFalse is set. Any other property name is dropped.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
           
            switch (edata.PropertyName)
            {
                case "NoValueChange":
                case "ValueEqualTo":
                case "ValueChange":
                case "ValueOutOfRange":
                case "Disconnected":
                case "BadQuality":
                case "UncertainQuality":
                case "TriggerTriggeredBecauseItemWentDisconnected":
                case "TriggerTriggeredBecauseValueChanged":
                case "TriggerTriggeredBecauseValueEqualCriteria":
                case "TriggerTriggeredBecauseValueMatchingSpecifiedInequalityChanged":
                case "TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameTrue":
                case "TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameUncertain":
                case "TriggerTriggeredBecauseValueRemainedUnchangedForSpecifiedNumberOfSeconds":
                    if (TriggerTrue) PropertyChanged?.Invoke(sender, edata);
                    break;

                case "Good":
                case "TriggerCleared":
                    if (TriggerFalse) PropertyChanged?.Invoke(sender, edata);
                    break;
            }
        }

        public void SetItem(EItem item)
        {
            this.Item = item;
        }

        /// <summary>
        /// Serializes through the base type, so the concrete subclass is recorded as xsi:type on a
        /// Trigger element, the same form WatchDog writes and reads.
        /// </summary>
        public string SerializeToXml()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            XmlSerializer xmlserializer = new XmlSerializer(typeof(Trigger));
            xmlserializer.Serialize(writer, this);
            return sb.ToString();
        }
    }
}
