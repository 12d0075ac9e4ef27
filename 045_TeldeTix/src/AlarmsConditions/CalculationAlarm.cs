using System;
using PlugIn;
using Resources;
using Resources.InterProcess;

namespace AlarmsConditions
{
    /// <summary>
    /// A calculation whose formula is an alarm expression (EVirtualItem.ExpressionType.Alarm). It is a calculation item
    /// that also tells the alarm node manager when its result turns true or false, so that the alarm condition follows it.
    /// </summary>
    public class CalculationAlarm : Device.CalculationItem, IDeviceItem
    {
        public event Action<CalculationAlarm> AlarmChanged;

        public CalculationAlarm(string name, string id, CsvCalculationFile record, PlugIn.ItemProperties properties, EVirtualItem.ExpressionType expressionType)
            : base(name, id, record, properties, expressionType)
        {
        }

        /// <summary>The alarm is active while the formula's result is true.</summary>
        public bool Active => Properties.Value != null && Properties.Value.ToString() == true.ToString();

        public new void SetValue(object value)
        {
            bool wasactive = Active;
            base.SetValue(value);
            if (wasactive != Active) AlarmChanged?.Invoke(this);
        }
    }
}
