/*
 * Watches one item's value, quality and server connection, and raises PropertyChanged
 * notifications named after TriggerEvent values when configured alert conditions are met.
 * ExpertTrigger combines several conditions: external callers drive Check() and
 * CheckServerDisconnection, and its own timer calls Check(true), with all of them serialized on
 * one lock and sharing the m_oldvalue baseline and the Triggered latch. When WaitForGoodStatus is
 * set, a firing latches Triggered, and later calls only try to clear it through AreAllTriggersGood
 * or AreServerDisconnectTriggerGood. Set must run before Check when the no-change timer is
 * enabled; Stop halts the timer so a later Set can build a new one. QualityTrigger and
 * ValueChangesTrigger each test a single condition, without locking or timers.
 */
using System;
using System.Collections.Generic;
using CommonInterfaces;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics;
using Debugging;
using Resources;
using System.ComponentModel;
using System.Timers;

namespace Resources
{
    [Serializable, XmlRoot(ElementName="Trigger")] 
    public partial class ExpertTrigger : Trigger
    {
        /// <summary>
        /// Seconds that Check and CheckServerDisconnection sleep, while still holding the lock,
        /// before re-reading quality or server state; a condition fires only if it still holds
        /// after the pause. Zero re-reads at once. WriteXml does not write it, so it must be set
        /// again after loading.
        /// </summary>
        [XmlIgnore]
        public int WaitToTrigger { get; set; }

        /// <summary>
        /// String form of the item value used as the comparison baseline. Set, the value-change
        /// block, both timer blocks and the restart block in Check overwrite it, and
        /// AreAllTriggersGood compares the current value against it to decide whether a latch may
        /// clear.
        /// </summary>
        [NonSerialized]
        private string m_oldvalue = "";
        /// <summary>
        /// Created only by Set when the no-change condition is enabled. Check(false) restarts it on
        /// every value change, so it elapses only after the value has stayed the same for the
        /// configured seconds.
        /// </summary>
        [NonSerialized]
        private Timer timer;
        /// <summary>
        /// Stops Set from building a second timer; Stop clears it so the next Set can build a fresh
        /// one.
        /// </summary>
        private bool bset = false;
        /// <summary>
        /// Shared by Check and CheckServerDisconnection, so the timer thread and external callers
        /// never evaluate conditions or change Triggered at the same time.
        /// </summary>
        private object checklock; 
        [NonSerialized] private Random rdn = new Random();
        /// <summary>
        /// Random number from 10 to 999, because Next excludes its upper bound. It is drawn in the
        /// constructor and is not part of the XML format.
        /// </summary>
        [XmlIgnore]
        public int iId = -1;
        /// <summary>
        /// When true, Check fires if the quality is Bad and still Bad after WaitToTrigger seconds.
        /// If either quality flag is set, AreAllTriggersGood also requires Good quality before a
        /// latch can clear.
        /// </summary>
        [XmlIgnore]
        public bool QualityBad = false;
        /// <summary>
        /// Same as QualityBad, but for Uncertain quality, with its own event name.
        /// </summary>
        public bool QualityUncertain = false;
        /// <summary>
        /// Enables the server-disconnect condition. Only CheckServerDisconnection evaluates it, and
        /// only AreServerDisconnectTriggerGood uses it to decide whether that latch may clear.
        /// </summary>
        public bool Disconnected = false;
        /// <summary>
        /// Value-based settings: two operand comparisons and their relationship, the no-change
        /// timer, and change detection with an optional inequality. It is written and read as a
        /// child element by WriteXml and ReadXml.
        /// </summary>
        public Value ValueChange;
        
        /// <summary>
        /// Starts with every value condition disabled, both operands empty with operator "0" and no
        /// relationship, so a new trigger fires on nothing until its settings are filled in or
        /// loaded. The item may be null, as the parameterless constructor passes, but Set, Check
        /// and CheckServerDisconnection all dereference Item.
        /// </summary>
        public ExpertTrigger(EItem item)
        {
            ValueChange.ValueOperandOne.Enabled = false;
            ValueChange.ValueOperandOne.Value = "";
            ValueChange.ValueOperandOne.Operand = "0";
            ValueChange.bOperandTwo = false;
            ValueChange.sOperandRelationship = "";
            ValueChange.ValueOperandTwo.Enabled = false;
            ValueChange.ValueOperandTwo.Value = "";
            ValueChange.ValueOperandTwo.Operand = "0";
            ValueChange.ValNoChange.Seconds = 0;
            ValueChange.ValNoChange.Enabled = false;
            ValueChange.ValueChanges.Enabled = false;
            ValueChange.ValueChanges.ResetWhen = ValueChanges.TriggerReset.WhenTriggeredWillNeverBeAutomaticallyReset;
            ValueChange.ValueChanges.Inequality.Value = null;
            ValueChange.ValueChanges.Inequality.Comparer = ValueInequality.InequalityIdentifier.Invalid;
            ValueChange.Enabled = false;
            Triggered = false;
            checklock = new object();
            Item = item;
            iId = rdn.Next(10, 1000);
        }

        /// <summary>
        /// Leaves Item null; assign it before calling Set or any check.
        /// </summary>
        public ExpertTrigger() : this(null) { }

        #region ITrigger Members

        /// <summary>
        /// Drops only the latch. The baseline, timer and bset stay as they are, and no
        /// TriggerCleared event is raised.
        /// </summary>
        public override void ReInitialize()
        {
            Triggered = false;
        }

        /// <summary>
        /// Every call refreshes the baseline, but only the first call after construction or Stop
        /// builds a timer. For example, Seconds = 30 gives Interval 30000 ms, and
        /// System.Timers.Timer repeats by default, so Check(true) runs every 30 seconds until Stop.
        /// Seconds must be positive, because Timer rejects an interval of zero or less.
        /// </summary>
        public override void Set()
        {
            m_oldvalue = Item.Properties.GetValueAsString();
            Debug.WriteLine("Oldvalue set: " + m_oldvalue); 
            Debugging.LogTrace.WriteInfo("20022410");
            // The baseline is taken before this guard, so a repeated Set still moves it to the
            // current value.
            if (bset) return;
            Debugging.LogTrace.WriteInfo("20022411");
            if (ValueChange.ValNoChange.Enabled)
            {
                Debugging.LogTrace.WriteInfo("20022412");
                timer = new Timer();
                timer.Interval = ValueChange.ValNoChange.Seconds * 1000;
                Debugging.LogTrace.WriteInfo("20022413 " + ValueChange.ValNoChange.Seconds.ToString());
                timer.Elapsed += timer_Elapsed;
                Debugging.LogTrace.WriteInfo("20022414");
                timer.Start();
                Debugging.LogTrace.WriteInfo("20022415");
            }
            bset = true;
        }
        /// <summary>
        /// External entry for value updates; the result is discarded. Passing false makes the
        /// no-change condition restart its countdown instead of being tested.
        /// </summary>
        public override void Check()
        {
            Check(false);
        }
        /// <summary>
        /// Returns true only when some condition fired and counted in this call. While latched, the
        /// call only tries to clear the latch and returns false. Otherwise every enabled condition
        /// is tested in turn and each can raise its own event, so one call may raise several.
        /// bFromTimer chooses between testing the no-change condition (timer tick) and restarting
        /// its countdown (value update).
        /// </summary>
        public bool Check(bool bFromTimer)
        {
            Debugging.LogTrace.WriteImportantInfo("20022405 " + Environment.StackTrace.ToString());
            // Timer callbacks arrive on another thread. The lock also spans the WaitToTrigger
            // sleeps below, so a pause holds off other Check and CheckServerDisconnection calls
            // until it ends.
            lock (checklock)
            {
                bool bRet = false;
                Debugging.LogTrace.WriteInfo("20022406");
                // An unvalidated item, or a null value when DontTriggerWhenNull is set, leaves the
                // latch, baseline and timer untouched and reports that nothing fired.
                if (Item.Properties.Validated == false)
                    return false;
                Debugging.LogTrace.WriteInfo("20022407");
                if (DontTriggerWhenNull == true && Item.Properties.Value == null)
                    return false;
                Debugging.LogTrace.WriteInfo("20022408");
                if (Triggered == true) //If it is already true, check all other triggers before setting it to false
                {
                    Debugging.LogTrace.WriteInfo("16093002 - The Trigger has already been triggered. Item: " + Item.BrowsePath); 
                    // Uses the default argument, so if no condition is enabled to test, the latch
                    // stays. Server state is not consulted on this path.
                    if (AreAllTriggersGood())
                    {
                        Triggered = false;
                        // With an operand comparison enabled, the latch is dropped without a
                        // TriggerCleared event.
                        if (ValueChange.ValueOperandOne.Enabled == false)
                        {
                            OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerCleared.ToString()));
                        }
                    }
                }
                else
                {
                    // Baseline as it stood on entry. The value-change block below may overwrite
                    // m_oldvalue, and the restart block at the end still needs this earlier value
                    // to notice that the item changed.
                    string sPrevValue = m_oldvalue;
                    if (QualityBad == true)
                    {
                        if (Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Bad)
                        {
                            // Quality must be Bad both before and after the pause. Quality that
                            // recovers within WaitToTrigger seconds fires nothing.
                            System.Threading.Thread.Sleep(WaitToTrigger * 1000);
                            if (Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Bad)
                            {
                                bRet = true;
                                OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameTrue.ToString()));
                            }
                        }
                    }
                    if (QualityUncertain == true)
                    {
                        if (Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Uncertain)
                        {
                            System.Threading.Thread.Sleep(WaitToTrigger * 1000);
                            if (Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Uncertain)
                            {
                                bRet = true;
                                OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameUncertain.ToString()));
                            }
                        }
                    }
                    // Fires on any change of the string form since the baseline and moves the
                    // baseline to the new value. With the inequality enabled, the new value must
                    // also pass CheckCondition to fire and count; otherwise the change is absorbed
                    // without an event.
                    if (ValueChange.ValueChanges.Enabled)
                    {
                        LogTrace.WriteError("20022103");
                        string s = Item.Properties.GetValueAsString();
                        if (s != m_oldvalue)
                        {
                            LogTrace.WriteError("20022104");
                            m_oldvalue = Item.Properties.GetValueAsString();
                            Debug.WriteLine("Oldvalue set: " + m_oldvalue); 
                            if (ValueChange.ValueChanges.Inequality.Enabled)
                            {
                                LogTrace.WriteError("20022105");
                                if (CheckCondition(Item.Properties.Value, ValueChange.ValueChanges.Inequality.Comparer, ValueChange.ValueChanges.Inequality.Value))
                                {
                                    LogTrace.WriteError("20022106");
                                    bRet = true;
                                    OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueMatchingSpecifiedInequalityChanged.ToString()));
                                }
                                else
                                {
                                    LogTrace.WriteError("20022107");
                                }
                            }
                            else
                            {
                                LogTrace.WriteError("20022108");
                                // A plain change is reported, but bRet stays false, so this event
                                // alone never latches Triggered or makes Check return true.
                                bRet = false;
                                OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueChanged.ToString()));
                            }
                        }
                    }//end if (ValueChange.ValueChanges.Enabled) 

                    // Runs on every call only while the no-change condition is off. With it on,
                    // the same comparison runs in the timer block below, and only when the value
                    // has not moved.
                    if (ValueChange.ValueOperandOne.Enabled & !ValueChange.ValNoChange.Enabled)
                    {
                        bool bEval = false;
                        bool bSkipEvaluation = false;
                        object vcompare = null;
                        try
                        {
                            // Converts the operand text to the item's DataType so CompareValues
                            // can unbox both sides as the same type. For example, DataType Int32
                            // and Value "10" give a boxed 10. If conversion throws, the
                            // comparisons are skipped and this block fires nothing.
                            TypeConverter tc = TypeDescriptor.GetConverter(Item.Properties.DataType);
                            vcompare = tc.ConvertFrom(ValueChange.ValueOperandOne.Value);
                        }
                        catch (System.Exception Err)
                        {
                            LogTrace.WriteError(string.Format("an error occurred trying to convert the value {0} to the datatype {1}.", ValueChange.ValueOperandOne.Value, Item.Properties.DataType?.ToString()));
                            LogTrace.WriteError(string.Format("Windows error: {0}", Err.ToString()));
                            bEval = false;
                            bSkipEvaluation = true;
                        }

                        if (!bSkipEvaluation)
                        {
                            try
                            {
                                bEval = CompareValues(Item.Properties.Value, vcompare, ValueChange.ValueOperandOne.Operand);
                            }
                            catch (System.Exception Err)
                            {
                                LogTrace.WriteError(string.Format("Windows error: {0}", Err.ToString()));
                                bEval = false;
                            }

                            // Relationship "0" keeps bEval as the first result, so the second
                            // comparison runs only after a first match (And). "1" keeps a first
                            // match and skips the second, or else sets bEval true only to pass the
                            // gate below, so the second comparison alone decides (Or). Any other
                            // text behaves like "0".
                            if (ValueChange.ValueOperandTwo.Enabled)
                            {
                                switch (ValueChange.sOperandRelationship)
                                {
                                    case ("0"):
                                        {//And
                                            break;
                                        }

                                    case ("1"):
                                        {//Or
                                            if (bEval == true)
                                                bSkipEvaluation = true;
                                            else
                                                bEval = true;
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }

                            // Example: first operator "3" with "10", second "2" with "20",
                            // relationship "0", Int32 value 15. 15 > 10 passes and 15 < 20 passes,
                            // so the trigger fires. A value of 25 fails the second comparison and
                            // nothing fires.
                            if (!bSkipEvaluation & ValueChange.ValueOperandTwo.Enabled & (bEval == true))
                            {
                                object vcompare2 = null;
                                try
                                {
                                    TypeConverter tc = TypeDescriptor.GetConverter(Item.Properties.DataType);
                                    vcompare2 = tc.ConvertFrom(ValueChange.ValueOperandTwo.Value);
                                    bEval = CompareValues(Item.Properties.Value, vcompare2, ValueChange.ValueOperandTwo.Operand);
                                }
                                catch (System.Exception Err)
                                {
                                    LogTrace.WriteError(string.Format("an error occurred trying to convert the value {0} to the datatype {1}.", ValueChange.ValueOperandTwo.Value, Item.Properties.DataType?.ToString()));
                                    LogTrace.WriteError(string.Format("Windows error: {0}", Err.ToString()));
                                    bEval = false;
                                }
                            }
                        }
                        if (bEval == true)
                        {
                            bRet = true;
                            Debug.WriteLine("The value has been changed.  Triggering.");
                            OnPropertyChanged(null, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueEqualCriteria.ToString()));

                        }
                    }
                    // Timer tick without operands: fires when the string form equals the baseline
                    // left by Set, the last restart or the previous tick, meaning the value stayed
                    // put for a full interval. The baseline then moves to the current value, so a
                    // value that never changes fires again on every tick.
                    if (ValueChange.ValNoChange.Enabled & (bFromTimer) & (ValueChange.ValueOperandOne.Enabled == false))
                    {
                        Debugging.LogTrace.WriteInfo("16093003 - Checking if the Item should be triggered. Item: " + Item.BrowsePath + ". Server: " + Item.Server.UserFriendlyName + ". Computer: " + Item.Server.Computer.UserFriendlyName);
                        Debugging.LogTrace.WriteInfo("16093003 - Item Value: " + Item.Properties.GetValueAsString() + ". OldValue: " + m_oldvalue);
                        Debug.WriteLine("Checking value:" + Item.Properties.GetValueAsString() + ". OldValue: " + m_oldvalue);
                        if (Item.Properties.GetValueAsString() == m_oldvalue)
                        {
                            Debugging.LogTrace.WriteInfo("16093004- The value is the same so send out trigger. Item: " + Item.BrowsePath + ". Server: " + Item.Server.UserFriendlyName + ". Computer: " + Item.Server.Computer.UserFriendlyName);
                            Debugging.LogTrace.WriteInfo("16093005- Sending out trigger. Item: " + Item.BrowsePath + ". Server: " + Item.Server.UserFriendlyName + ". Computer: " + Item.Server.Computer.UserFriendlyName);
                            OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueRemainedUnchangedForSpecifiedNumberOfSeconds.ToString()));
                            bRet = true;
                            Debugging.LogTrace.WriteInfo("16093006- Done sending out the trigger. Item: " + Item.BrowsePath + ". Server: " + Item.Server.UserFriendlyName + ". Computer: " + Item.Server.Computer.UserFriendlyName);
                        }
                        Debug.WriteLine("old value:" + m_oldvalue);
                        m_oldvalue = Item.Properties.GetValueAsString();
                        Debug.WriteLine("Oldvalue set: " + m_oldvalue);
                    }
                    // Timer tick with operands: the value must be unchanged and must also meet the
                    // operand criteria. Unlike the block above, a failed first conversion here
                    // leaves bSkipEvaluation false, so under "1" the second comparison alone
                    // decides.
                    if (ValueChange.ValNoChange.Enabled & (bFromTimer) & (ValueChange.ValueOperandOne.Enabled == true))
                    {
                        if (Item.Properties.GetValueAsString() == m_oldvalue)
                        {
                            bool bEval = false;
                            bool bSkipEvaluation = false;
                            object vcompare = null;
                            try
                            {
                                TypeConverter tc = TypeDescriptor.GetConverter(Item.Properties.DataType);
                                vcompare = tc.ConvertFrom(ValueChange.ValueOperandOne.Value);
                                bEval = CompareValues(Item.Properties.Value, vcompare, ValueChange.ValueOperandOne.Operand);
                            }
                            catch (System.Exception Err)
                            {
                                LogTrace.WriteError(string.Format("an error occurred trying to convert the value {0} to the datatype {1}.", ValueChange.ValueOperandOne.Value, Item.Properties.DataType?.ToString()));
                                LogTrace.WriteError(string.Format("Windows error: {0}", Err.ToString()));
                                bEval = false;
                            }
                            if (ValueChange.ValueOperandTwo.Enabled)
                            {
                                switch (ValueChange.sOperandRelationship)
                                {
                                    case ("0"):
                                        {//And
                                            break;
                                        }

                                    case ("1"):
                                        {//Or
                                            if (bEval == true)
                                                bSkipEvaluation = true;
                                            else
                                                bEval = true;
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }
                            if (!bSkipEvaluation & ValueChange.ValueOperandTwo.Enabled & (bEval == true))
                            {
                                object vcompare2 = null;
                                try
                                {
                                    TypeConverter tc = TypeDescriptor.GetConverter(Item.Properties.DataType);
                                    vcompare2 = tc.ConvertFrom(ValueChange.ValueOperandTwo.Value);
                                    bEval = CompareValues(Item.Properties.Value, vcompare2, ValueChange.ValueOperandTwo.Operand);
                                }
                                catch (System.Exception Err)
                                {
                                    LogTrace.WriteError(string.Format("an error occurred trying to convert the value {0} to the datatype {1}.", ValueChange.ValueOperandOne.Value, Item.Properties.DataType?.ToString()));
                                    LogTrace.WriteError(string.Format("Windows error: {0}", Err.ToString()));
                                    bEval = false;
                                }
                            }
                            if (bEval == true)
                            {
                                bRet = true;
                                Debug.WriteLine("The value has been changed.  Triggering.");
                                OnPropertyChanged(null, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueEqualCriteria.ToString()));

                            }
                        }
                        // The baseline moves whether or not this tick fired.
                        m_oldvalue = Item.Properties.GetValueAsString();
                        Debug.WriteLine("Oldvalue set: " + m_oldvalue); 
                    }

                    // On a value update, a change against sPrevValue restarts the countdown: Stop
                    // then Start on System.Timers.Timer begins a fresh full interval. timer exists
                    // only after Set, so Set must come first.
                    if (ValueChange.ValNoChange.Enabled & (!bFromTimer))
                    {
                        if (sPrevValue != Item.Properties.GetValueAsString())
                        {
                            m_oldvalue = Item.Properties.GetValueAsString();
                            timer.Stop();
                            timer.Start();
                        }
                    }
                    // Latching happens only with WaitForGoodStatus. Without it, Triggered stays
                    // false and every call evaluates afresh, so the same event can be raised on
                    // every call. Triggered is always false in this branch, so this sets it
                    // exactly when bRet is true.
                    if (WaitForGoodStatus == true && Triggered != bRet)
                    {
                        Triggered = bRet;
                    }
                }
                Debugging.LogTrace.WriteInfo("20022409");
                return bRet;
            }
        }

        /// <summary>
        /// Unboxes both values to the type named by DataType, matched case-insensitively, then
        /// applies the operator code: "0" to "5" mean equal, not equal, less, greater, less or
        /// equal, greater or equal. Boolean and String accept only "0" and "1". Unknown codes and
        /// unlisted types return false. Each object must be exactly that boxed type and, for value
        /// types, non-null; otherwise unboxing throws, and the callers catch that.
        /// </summary>
        private bool CompareValues(object newitemvalue, object valuetocompare, string operand)
        {
            bool bRet = false;
            switch (Item.Properties.DataType.ToString().ToLower())
            {
                case "system.int16":
                    {//Int16
                        Int16 newvalue = (Int16)newitemvalue;
                        Int16 value = (Int16)valuetocompare;
                        switch (operand)
                        {
                            case "0":
                                {//equal
                                    if (newvalue == value)
                                        bRet = true;
                                    break;
                                }
                            case "1":
                                {//notequal
                                    if (newvalue != value)
                                        bRet = true;
                                    break;
                                }
                            case "2":
                                {//less than
                                    if (newvalue < value)
                                        bRet = true;
                                    break;
                                }
                            case "3":
                                {//greater than
                                    if (newvalue > value)
                                        bRet = true;
                                    break;
                                }
                            case "4":
                                {//less than or equal
                                    if (newvalue <= value)
                                        bRet = true;
                                    break;
                                }
                            case "5":
                                {//greater than or equal
                                    if (newvalue >= value)
                                        bRet = true;
                                    break;
                                }
                        }
                        break;
                    }
                case "system.int32":
                    {//Int32
                        Int32 newvalue = (Int32)newitemvalue;
                        Int32 value = (Int32)valuetocompare;
                        switch (operand)
                        {
                            case "0":
                                {//equal
                                    if (newvalue == value)
                                        bRet = true;
                                    break;
                                }
                            case "1":
                                {//notequal
                                    if (newvalue != value)
                                        bRet = true;
                                    break;
                                }
                            case "2":
                                {//less than
                                    if (newvalue < value)
                                        bRet = true;
                                    break;
                                }
                            case "3":
                                {//greater than
                                    if (newvalue > value)
                                        bRet = true;
                                    break;
                                }
                            case "4":
                                {//less than or equal
                                    if (newvalue <= value)
                                        bRet = true;
                                    break;
                                }
                            case "5":
                                {//greater than or equal
                                    if (newvalue >= value)
                                        bRet = true;
                                    break;
                                }
                        }
                        break;
                    }
                // Double and Single compare exactly, so "0" only matches bit-equal values. For
                // example, a computed 0.1 + 0.2 does not equal a converted "0.3".
                case "system.double":
                    {//Double
                        Double newvalue = (Double)newitemvalue;
                        Double value = (Double)valuetocompare;
                        switch (operand)
                        {
                            case "0":
                                {//equal
                                    if (newvalue == value)
                                        bRet = true;
                                    break;
                                }
                            case "1":
                                {//notequal
                                    if (newvalue != value)
                                        bRet = true;
                                    break;
                                }
                            case "2":
                                {//less than
                                    if (newvalue < value)
                                        bRet = true;
                                    break;
                                }
                            case "3":
                                {//greater than
                                    if (newvalue > value)
                                        bRet = true;
                                    break;
                                }
                            case "4":
                                {//less than or equal
                                    if (newvalue <= value)
                                        bRet = true;
                                    break;
                                }
                            case "5":
                                {//greater than or equal
                                    if (newvalue >= value)
                                        bRet = true;
                                    break;
                                }
                        }
                        break;
                    }
                case "system.single":
                    {//Float
                        float newvalue = (float)newitemvalue;
                        float value = (float)valuetocompare;
                        switch (operand)
                        {
                            case "0":
                                {//equal
                                    if (newvalue == value)
                                        bRet = true;
                                    break;
                                }
                            case "1":
                                {//notequal
                                    if (newvalue != value)
                                        bRet = true;
                                    break;
                                }
                            case "2":
                                {//less than
                                    if (newvalue < value)
                                        bRet = true;
                                    break;
                                }
                            case "3":
                                {//greater than
                                    if (newvalue > value)
                                        bRet = true;
                                    break;
                                }
                            case "4":
                                {//less than or equal
                                    if (newvalue <= value)
                                        bRet = true;
                                    break;
                                }
                            case "5":
                                {//greater than or equal
                                    if (newvalue >= value)
                                        bRet = true;
                                    break;
                                }
                        }
                        break;
                    }
                case "system.decimal":
                    {//Currency
                        decimal newvalue = (decimal)newitemvalue;
                        decimal value = (decimal)valuetocompare;
                        switch (operand)
                        {
                            case "0":
                                {//equal
                                    if (newvalue == value)
                                        bRet = true;
                                    break;
                                }
                            case "1":
                                {//notequal
                                    if (newvalue != value)
                                        bRet = true;
                                    break;
                                }
                            case "2":
                                {//less than
                                    if (newvalue < value)
                                        bRet = true;
                                    break;
                                }
                            case "3":
                                {//greater than
                                    if (newvalue > value)
                                        bRet = true;
                                    break;
                                }
                            case "4":
                                {//less than or equal
                                    if (newvalue <= value)
                                        bRet = true;
                                    break;
                                }
                            case "5":
                                {//greater than or equal
                                    if (newvalue >= value)
                                        bRet = true;
                                    break;
                                }
                        }
                        break;
                    }
                // Only equality codes apply; "2" to "5" leave bRet false.
                case "system.boolean":
                    {//Boolean
                        bool newvalue = (bool)newitemvalue;
                        bool value = (bool)valuetocompare;
                        switch (operand)
                        {
                            case "0":
                                {//equal
                                    if (newvalue == value)
                                        bRet = true;
                                    break;
                                }
                            case "1":
                                {//notequal
                                    if (newvalue != value)
                                        bRet = true;
                                    break;
                                }
                        }
                        break;
                    }
                // String == is ordinal and case-sensitive, so "ON" does not equal "on".
                case "system.string":
                    {//String
                        String newvalue = (String)newitemvalue;
                        String value = (String)valuetocompare;
                        switch (operand)
                        {
                            case "0":
                                {//equal
                                    if (newvalue == value)
                                        bRet = true;
                                    break;
                                }
                            case "1":
                                {//notequal
                                    if (newvalue != value)
                                        bRet = true;
                                    break;
                                }
                        }
                        break;
                    }
                // An unlisted type is logged and returns false, so the caller sees no match.
                default:
                    {
                        LogTrace.WriteError(string.Format("Datatype: {0} is not yet supported.  Please contact LORSATO for further information", Item.Properties.DataType.ToString()));
                        break;
                    }
            }
            return bRet;
        }

        #endregion

        #region ITrigger Members
        /// <summary>
        /// Handles only the server-disconnect condition, under the same lock as Check so both never
        /// update Triggered at once. A latch is cleared only when the other enabled conditions have
        /// recovered as well.
        /// </summary>
        public void CheckServerDisconnection()
        {
            lock (checklock)
            {
                Debugging.LogTrace.WriteInfo("20022401");
                // Unlike Check, a null value does not stop this check; only an unvalidated item
                // does.
                if (Item.Properties.Validated == false)
                    return;
                if (Triggered == true) //If it is already true, check all other triggers before setting it to false
                {
                    Debugging.LogTrace.WriteInfo("16093002 - The Trigger has already been triggered. Item: " + Item.BrowsePath); 
                    // Both tests must pass. AreServerDisconnectTriggerGood is false unless
                    // Disconnected is enabled and the server is connected, so a latch set by Check
                    // while Disconnected is off never clears here. The true argument lets "nothing
                    // else enabled" count as recovered.
                    if (AreServerDisconnectTriggerGood() && AreAllTriggersGood(true))
                    {
                        Triggered = false;
                        if (ValueChange.ValueOperandOne.Enabled == false)
                        {
                            OnPropertyChanged(null, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerCleared.ToString()));
                        }
                    }
                }
                else
                {
                    bool bRet = false;
                    if (Disconnected == true)
                    {
                        // Any state other than Asynchronous or Synchronous counts as disconnected,
                        // and it must still hold after the WaitToTrigger pause.
                        if (Item.Server.State != EServer.ServerState.Asynchronous && Item.Server.State != EServer.ServerState.Synchronous)
                        {
                            System.Threading.Thread.Sleep(WaitToTrigger * 1000);
                            if (Item.Server.State != EServer.ServerState.Asynchronous && Item.Server.State != EServer.ServerState.Synchronous)
                            {
                                bRet = true;
                                OnPropertyChanged(null, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseItemWentDisconnected.ToString()));
                            }
                        }
                    }
                    // Same latching rule as Check: Triggered is set only with WaitForGoodStatus
                    // and only when this call fired.
                    if (WaitForGoodStatus == true && Triggered != bRet)
                    {
                        Triggered = bRet;
                    }
                }
                Debugging.LogTrace.WriteInfo("20022402");
            }
        }
        #endregion

        /// <summary>
        /// The timer object is kept but stopped. Clearing bset lets the next Set build a new timer;
        /// the latch and baseline are untouched.
        /// </summary>
        public override void Stop()
        {
            if (timer != null)
                timer.Stop();
            bset = false;
        }

        /// <summary>
        /// Returns true only when every enabled condition has recovered; null (nothing enabled to
        /// test) counts as not recovered, so the alert stays latched, unless bNoneEnabledIsGood.
        /// </summary>
        private bool AreAllTriggersGood(bool bNoneEnabledIsGood = false)
        {
            // Null means nothing has been tested yet. Quality is tested first, and non-Good
            // quality stops every further test. Each later enabled test overwrites bRet, so the
            // last value test evaluated decides. Value tests run only when ValueChange.Enabled is
            // set, a flag Check itself never reads.
            bool? bRet = null;
            if (QualityBad == true || QualityUncertain == true)
            {
                bRet = (Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Good);
            }
            if (bRet != false)
            {
                if (ValueChange.Enabled)
                {
                    if (ValueChange.ValNoChange.Enabled)
                    {
                        // For the no-change condition, moving off the baseline means the value is
                        // live again, which counts as recovered.
                        bRet = Item.Properties.GetValueAsString() != m_oldvalue;
                    }
                    if (ValueChange.ValueChanges.Enabled)
                    {
                        // For change detection, a value still moving off the baseline counts as
                        // not recovered.
                        if (Item.Properties.GetValueAsString() != m_oldvalue)
                        {
                            bRet = false;
                        }
                    }//end if (ValueChange.ValueChanges.Enabled) 

                    if (ValueChange.ValueOperandOne.Enabled)
                    {
                        object vcompare = null;
                        try
                        {
                            TypeConverter tc = TypeDescriptor.GetConverter(Item.Properties.DataType);
                            vcompare = tc.ConvertFrom(ValueChange.ValueOperandOne.Value);
                            //Check if current value of item does not match trigger condition. This is for trigger reset and should therefor equal !CompareValues
                            bRet = !CompareValues(Item.Properties.Value, vcompare, ValueChange.ValueOperandOne.Operand);
                        }
                        catch (System.Exception Err)
                        {
                            LogTrace.WriteError(string.Format("an error occurred trying to convert the value {0} to the datatype {1}.", ValueChange.ValueOperandOne.Value, Item.Properties.DataType));
                            LogTrace.WriteError(string.Format("Windows error: {0}", Err.ToString()));
                            // A conversion failure counts as recovered, so a latch based on an
                            // operand that cannot be converted can still clear.
                            bRet = true;
                        }
                    }

                    // Under And the alert needs both matches, so once the first no longer matches
                    // (bRet true), it has recovered and the second test is skipped. Under Or, a
                    // first that still matches keeps the latch; otherwise the second decides.
                    // Example: "3"/"10" And "2"/"20", latched at 15, now 25: 25 > 10 still
                    // matches, so bRet is false; 25 < 20 fails, so bRet becomes true and the latch
                    // clears.
                    bool bSkipSecond = false;
                    if (ValueChange.ValueOperandTwo.Enabled)
                    {
                        switch (ValueChange.sOperandRelationship)
                        {
                            case ("0"):
                                {//And
                                    if (bRet == true)
                                        bSkipSecond = true;
                                    break;
                                }

                            case ("1"):
                                {//Or
                                    if (bRet == false)
                                        bSkipSecond = true;
                                    break;
                                }
                        }
                    }

                    if (ValueChange.ValueOperandTwo.Enabled && !bSkipSecond)
                    {
                        //We've got a second condition
                        object vcompare2 = null;
                        try
                        {
                            TypeConverter tc = TypeDescriptor.GetConverter(Item.Properties.DataType);
                            vcompare2 = tc.ConvertFrom(ValueChange.ValueOperandTwo.Value);
                            bRet = !CompareValues(Item.Properties.Value, vcompare2, ValueChange.ValueOperandTwo.Operand);
                        }
                        catch (System.Exception Err)
                        {
                            LogTrace.WriteError(string.Format("an error occurred trying to convert the value {0} to the datatype {1}.", ValueChange.ValueOperandTwo.Value, Item.Properties.DataType?.ToString()));
                            LogTrace.WriteError(string.Format("Windows error: {0}", Err.ToString()));
                            bRet = true;
                        }
                    }
                }
            }

            // Null becomes false unless the caller passed true. For example, Check with only
            // Disconnected enabled never clears, but CheckServerDisconnection's call treats that
            // case as recovered.
            if (bRet == false || (bRet == null && !bNoneEnabledIsGood))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private bool AreServerDisconnectTriggerGood()
        {
            bool? bRet = null;
            if (Disconnected == true)
            {
                // Recovered only when the Disconnected condition is enabled and the server reports
                // Connected; when it is disabled, this returns false.
                bRet = Item.Server.Connected;
            }
            if (bRet == false || bRet == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        

        /// <summary>
        /// With no SynchronizingObject set, this runs on a thread-pool thread each interval.
        /// Check(true) takes the lock like any other caller, and its result is discarded.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Debugging.LogTrace.WriteInfo("16093001 - The timer has been started. Triggered: " + Triggered.ToString());
            Debug.WriteLine("Trigger timer elapsed: " + e.SignalTime.ToString());
            Check(true);
        }
        #region ISerializable Members

        public XmlSchema GetSchema()
        {
            // No schema is offered; the format is defined by ReadXml and WriteXml.
            return null;
        }

        /// <summary>
        /// Expects the seven attributes that WriteXml writes. bool.Parse throws if one is missing,
        /// because GetAttribute then returns null, or if it is not True/False (case is ignored). It
        /// then moves to the first descendant named after the Value type and deserializes it,
        /// replacing the constructor defaults.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            WaitForGoodStatus = bool.Parse(reader.GetAttribute("WaitForGoodStatus"));
            DontTriggerWhenNull = bool.Parse(reader.GetAttribute("DontTriggerWhenNull"));
            Disconnected = bool.Parse(reader.GetAttribute("Disconnected"));
            QualityBad = bool.Parse(reader.GetAttribute("QualityBad"));
            QualityUncertain = bool.Parse(reader.GetAttribute("QualityUncertain"));
            TriggerFalse = bool.Parse(reader.GetAttribute("TriggerFalse"));
            TriggerTrue = bool.Parse(reader.GetAttribute("TriggerTrue"));
            
            reader.ReadToDescendant(typeof(Value).Name);
            XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(Value));
            ValueChange = (Value)ser.Deserialize(reader);
        }
        

        public void WriteXml(XmlWriter writer)
        {
            // Records the element's type as ExpertTrigger through the xsi:type attribute.
            writer.WriteAttributeString("xsi", "type", null, "ExpertTrigger");
            writer.WriteAttributeString("WaitForGoodStatus", WaitForGoodStatus.ToString());
            writer.WriteAttributeString("DontTriggerWhenNull", DontTriggerWhenNull.ToString());
            writer.WriteAttributeString("Disconnected", Disconnected.ToString());
            writer.WriteAttributeString("QualityBad", QualityBad.ToString());
            writer.WriteAttributeString("QualityUncertain", QualityUncertain.ToString());
            writer.WriteAttributeString("TriggerFalse", TriggerFalse.ToString());
            writer.WriteAttributeString("TriggerTrue", TriggerTrue.ToString());

            // Uses the runtime type of ValueChange; the child element this writes is the one
            // ReadXml finds by type name.
            XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(ValueChange.GetType());
            ser.Serialize(writer, ValueChange);
        }

        #endregion           
    }

    /// <summary>
    /// Quality-only trigger without a lock or pause. It latches Triggered as soon as Bad or
    /// Uncertain quality is seen, whatever WaitForGoodStatus holds. While latched, it clears and
    /// raises TriggerCleared once quality reads Good.
    /// </summary>
    [Serializable, XmlRoot(ElementName = "Trigger")]
    public class QualityTrigger : Trigger
    {
        public bool QualityBad = false;
        public bool QualityUncertain = false;

        public QualityTrigger()
        { }

        #region ITrigger Members

        public override void Check()
        {
            if (Item.Properties.Validated == false)
                return;
            if (DontTriggerWhenNull == true && Item.Properties.Value == null)
                return;
            if (Triggered == true) //If it is already true, check all other triggers before setting it to false
            {
                Debugging.LogTrace.WriteInfo("16093002 - The Trigger has already been triggered. Item: " + Item.BrowsePath); 
                // Only Good clears the latch; moving from Bad to Uncertain keeps it latched and
                // raises nothing.
                if (Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Good)
                {
                    LogTrace.WriteError("trigger is now good.");
                    Triggered = false;
                    OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerCleared.ToString()));
                }
            }
            else
            {
                // Both flags may be set, but quality has one value per read, so at most one of
                // these two events fires per call.
                if (QualityBad == true)
                {
                    if (Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Bad)
                    {
                        Triggered = true;
                        OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameTrue.ToString()));
                    }
                }
                if (QualityUncertain == true)
                {
                    if (Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Uncertain)
                    {
                        Triggered = true;
                        OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameUncertain.ToString()));
                    }
                }
            }
         }

        public override void ReInitialize()
        {
            Triggered = false;
        }

        /// <summary>
        /// Set only drops the latch, so the next Check can fire again on bad quality.
        /// </summary>
        public override void Set()
        {
            Triggered = false;
        }

        public override void Stop()
        { }

        #endregion

        public override void Create()
        {            
        }
    }

    [Serializable, XmlRoot(ElementName = "Trigger")]
    public partial class DisconnectedFromServerTrigger : Trigger
    {
        /// <summary>
        /// Private, so only code of this class can create an instance.
        /// </summary>
        private DisconnectedFromServerTrigger()
        {

        }
        #region ITrigger Members

        public void SetServer(EServer server)
        {
        }

        #endregion
    }

    /// <summary>
    /// Reports each change in the string form of the item value. It never touches Triggered, and
    /// Set, Stop, ReInitialize and Create leave its baseline alone.
    /// </summary>
    [Serializable, XmlRoot(ElementName = "Trigger")]
    public class ValueChangesTrigger : Trigger
    {
        /// <summary>
        /// Null means no baseline yet; the first Check that passes the guards records one without
        /// firing.
        /// </summary>
        private string m_oldvalue = null;
        public ValueChangesTrigger()
        { }

        #region ITrigger Members

        public override void Check()
        {
            if (Item.Properties.Validated == false)
                return;
            if (DontTriggerWhenNull == true && Item.Properties.Value == null)
                return;
            // Example: values 5, 5, 7 give three calls. The first records "5", the second sees no
            // change, and the third fires TriggerTriggeredBecauseValueChanged and moves the
            // baseline to "7".
            if (m_oldvalue == null)
            {
                m_oldvalue = Item.Properties.GetValueAsString();
            }
            else
            {
                string s = Item.Properties.GetValueAsString();
                // The baseline moves only on a change, so each distinct change fires exactly once,
                // however many calls see it.
                if (s != m_oldvalue)
                {
                    LogTrace.WriteError(string.Format("Value changed trigger has changed for item {0}. Old: {1} New: {2}.", Item.BrowsePath, m_oldvalue, s));
                    m_oldvalue = Item.Properties.GetValueAsString();
                    Debug.WriteLine("Oldvalue set: " + m_oldvalue); 
                    OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseValueChanged.ToString()));
                }
            }
        }

        public override void Create()
        {
        }
        public override void ReInitialize()
        {
        }

        public override void Set()
        {
        }

        public override void Stop()
        {
        }

        #endregion
    }
}
