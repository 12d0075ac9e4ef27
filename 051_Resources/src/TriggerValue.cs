using System;
using System.ComponentModel;
using Debugging;

namespace Resources
{
    /// <summary>
    /// One comparison of an item value: Operand is the code CompareValues reads ("0" equal, "1" not
    /// equal, "2" less, "3" greater, "4" less or equal, "5" greater or equal), Value the text that
    /// is converted to the item's data type.
    /// </summary>
    [Serializable]
    public struct ValueOperand
    {
        public bool Enabled;
        public string Value;
        public string Operand;
    }

    /// <summary>
    /// Fires when the value has not changed for Seconds.
    /// </summary>
    [Serializable]
    public struct ValueNoChange
    {
        public bool Enabled;
        public int Seconds;
    }

    /// <summary>
    /// A condition the new value must meet for a value change to fire.
    /// </summary>
    [Serializable]
    public struct ValueInequality
    {
        /// <summary>
        /// Each comparer after Invalid maps in order to CompareValues' operand codes "0" to "5".
        /// </summary>
        public enum InequalityIdentifier { Invalid, Equal, NotEqual, LessThan, GreaterThan, LessThanOrEqual, GreaterThanOrEqual }

        public bool Enabled;
        public InequalityIdentifier Comparer;
        public object Value;
    }

    /// <summary>
    /// Fires on every change of the value, or only on changes that meet Inequality.
    /// </summary>
    [Serializable]
    public struct ValueChanges
    {
        public enum TriggerReset { WhenTriggeredWillNeverBeAutomaticallyReset }

        public bool Enabled;
        public TriggerReset ResetWhen;
        public ValueInequality Inequality;
    }

    /// <summary>
    /// The value conditions of an ExpertTrigger. A struct, so the trigger sets its members without
    /// creating it.
    /// </summary>
    [Serializable]
    public struct Value
    {
        public bool Enabled;
        public ValueOperand ValueOperandOne;
        public bool bOperandTwo;
        public string sOperandRelationship;
        public ValueOperand ValueOperandTwo;
        public ValueNoChange ValNoChange;
        public ValueChanges ValueChanges;
    }

    public partial class ExpertTrigger
    {
        /// <summary>
        /// Nothing to create: Set starts the no-change timer.
        /// </summary>
        public override void Create()
        {
        }

        /// <summary>
        /// Converts the condition's value to the item's data type and compares the new value with it.
        /// Invalid, or a value that does not convert, gives false.
        /// </summary>
        private bool CheckCondition(object newitemvalue, ValueInequality.InequalityIdentifier comparer, object value)
        {
            if (comparer == ValueInequality.InequalityIdentifier.Invalid || newitemvalue == null || value == null)
                return false;
            object vcompare;
            try
            {
                vcompare = value.GetType() == Item.Properties.DataType ? value : TypeDescriptor.GetConverter(Item.Properties.DataType).ConvertFrom(value);
            }
            catch (Exception Err)
            {
                LogTrace.WriteError(string.Format("an error occurred trying to convert the value {0} to the datatype {1}.", value, Item.Properties.DataType?.ToString()));
                LogTrace.WriteError(string.Format("Windows error: {0}", Err.ToString()));
                return false;
            }
            return CompareValues(newitemvalue, vcompare, ((int)comparer - 1).ToString());
        }
    }

    public partial class DisconnectedFromServerTrigger
    {
        /// <summary>
        /// Fires Disconnected when the item's server is neither Asynchronous nor Synchronous, and
        /// clears once the server reports Connected again.
        /// </summary>
        public override void Check()
        {
            if (Item?.Server == null)
                return;
            if (Triggered == true)
            {
                if (Item.Server.Connected)
                {
                    Triggered = false;
                    OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerCleared.ToString()));
                }
            }
            else if (Item.Server.State != EServer.ServerState.Asynchronous && Item.Server.State != EServer.ServerState.Synchronous)
            {
                Triggered = true;
                OnPropertyChanged(this, new PropertyChangedEventArgs(CommonInterfaces.TriggerEvent.TriggerTriggeredBecauseItemWentDisconnected.ToString()));
            }
        }

        public override void Create()
        {
        }

        public override void ReInitialize()
        {
            Triggered = false;
        }

        public override void Set()
        {
            Triggered = false;
        }

        public override void Stop()
        {
        }
    }
}
