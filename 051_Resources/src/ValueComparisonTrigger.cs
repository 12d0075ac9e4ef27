/*
 * Compares the watched item's value with up to two configured operands and reports when the result
 * turns true (ValueEqualTo) and when it turns false again (Good). Check converts each enabled
 * operand string to the item's data type with the TypeDescriptor converter and tests it with
 * CompareValues using the operator codes "0" to "5". When both operands are enabled it joins the
 * results with OperandRelationship. Triggered makes both reports happen on the change only, not on
 * every check. Create, Set and Stop do nothing, so the trigger acts only when Check is called from
 * outside, for example by WatchDog.Check.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using Opc.Ua;
using Debugging;

namespace Resources
{
    /// <summary>
    /// XmlRoot("Trigger") gives the element the same name the base-type serializer uses.
    /// </summary>
    [Serializable()]
    [XmlRoot("Trigger")]
    public class ValueComparisonTrigger : Trigger
    {
        /// <summary>
        /// "0" joins the two operand results with AND and "1" with OR; it is read only when both
        /// operands are enabled.
        /// </summary>
        public string OperandRelationship;
        /// <summary>
        /// Each operand supplies an Enabled flag, a Value string that is converted at check time,
        /// and an Operand code for CompareValues.
        /// </summary>
        public ValueOperand ValueOperandOne = new ValueOperand();
        public ValueOperand ValueOperandTwo = new ValueOperand();

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build the trigger on read.
        /// </summary>
        public ValueComparisonTrigger() { }

        public override void Check()
        {
            bool bresultA = false, bresultB = false, bresult = false;

            // Nothing is compared until the item's properties have been validated.
            if (!Item.Properties.Validated) return;
            if (DontTriggerWhenNull && Item.Properties.Value == null)
                return;

            // ComparisonTrigger can support various data types
            // The basic algorithm is as follows:
            // Check the data type of the item
            // Convert the Value  to the same type
            // Get the Operand Type (=, !=, etc)
            // Apply View Model switch for specific datatype

            if (Item.Properties.Value?.GetType() != Item.Properties.DataType)
            {
                // This type guard is what makes the unboxing casts in CompareValues succeed: a
                // value boxed as Int16 on an item declared Int32 stops here. A null value also
                // stops here whenever DataType is set, so null never reaches the comparisons.
                Debugging.LogTrace.WriteError(
                    $"Trigger check will not take place.  Value of item is not the same as the datatype specified. Datatype:{Item.Properties.DataType.Name}, Value:{Item.Properties.Value?.ToString()}, Valuetype:{Item.Properties.Value?.GetType().Name}");
                return;
            }

            object valueOpOne = null;
            object valueOpTwo = null;

            // we will need a type converter to convert strings to numbers
            try
            {
                // TypeConverter.ConvertFrom parses in the current culture; for a Double item the
                // operand "12.5" becomes 12.5 where the decimal separator is a dot.
                var tc = TypeDescriptor.GetConverter(Item.Properties.DataType);
                if (ValueOperandOne.Enabled)
                    valueOpOne = tc.ConvertFrom(ValueOperandOne.Value);
                // Each operand is converted only when it is enabled, so a disabled operand is
                // never parsed.
                if (ValueOperandTwo.Enabled)
                    valueOpTwo = tc.ConvertFrom(ValueOperandTwo.Value);
            }
            catch (NotSupportedException e)
            {
                // Returning here leaves Triggered as it was, so a conversion failure neither
                // raises nor clears the trigger.
                Debugging.LogTrace.WriteError(
                    $"an error occurred trying to convert the value {ValueOperandOne.Value} to the datatype {Item.Properties.DataType}.");
                Debugging.LogTrace.WriteError($"Windows error: {e.ToString()}");
                return;
            }

            // A disabled operand leaves its result false.
            if (ValueOperandOne.Enabled)
            {
                bresultA = CompareValues(Item.Properties.Value, valueOpOne, ValueOperandOne.Operand);
            }

            if (ValueOperandTwo.Enabled)
            {
                bresultB = CompareValues(Item.Properties.Value, valueOpTwo, ValueOperandTwo.Operand);
            }

            // Example: A true and B false gives false with "0" and true with "1". If only one
            // operand is enabled its result is used on its own, and with none enabled the result
            // is false. An unknown relationship is logged and leaves the result false, which
            // clears a raised trigger.
            if (ValueOperandOne.Enabled && ValueOperandTwo.Enabled)
            {
                switch (OperandRelationship)
                {
                    //And
                    case "0":
                        bresult = bresultA & bresultB;
                        break;
                    //Or
                    case "1":
                        bresult = bresultA | bresultB;
                        break;
                    default:
                        Debugging.LogTrace.WriteError(
                            $"An error occurred checking the Operand: {OperandRelationship} is not yet supported.  Please contact LORSATO for further information");
                        break;
                }
            }
            else
                bresult = bresultA | bresultB;

            // this will trigger when the value becomes true
            if (bresult && !Triggered)
            {
                // Set before the event is raised, so further true checks raise nothing until the
                // result has been false once.
                Triggered = true;
                Debug.WriteLine("The value check has been successful.  Triggering.");
                // Passed to subscribers only when TriggerTrue is set; WatchDog maps this name to
                // TriggerEvent.ValueEqualTo.
                OnPropertyChanged(this, new PropertyChangedEventArgs(TriggerEvent.ValueEqualTo.ToString()));
            }
            // this will trigger when the value goes back to false
            else if (Triggered && !bresult)
            {
                // Reports Good only on the change from raised to clear, and only to subscribers
                // when TriggerFalse is set.
                Triggered = false;
                Debug.WriteLine("The value check has been unsuccessful.  State reset to good.");
                OnPropertyChanged(this, new PropertyChangedEventArgs(TriggerEvent.Good.ToString()));
            }
        }

        /// <summary>
        /// Picks the branch from the lower-cased full type name, unboxes both values to that exact
        /// type and applies the operator code: 0 equal, 1 not equal, 2 less, 3 greater, 4 less or
        /// equal, 5 greater or equal. Any other code gives false. Example: Int32 value 7, operand
        /// "5", code "3" gives 7 &gt; 5, so true.
        /// </summary>
        private bool CompareValues(object newitemvalue, object valuetocompare, string operand)
        {
            bool bresult = false;

            switch (Item.Properties.DataType.ToString().ToLower())
            {
                // Int16
                case "system.int16":
                    Int16 r0 = (Int16) newitemvalue;
                    Int16 q0 = (Int16) valuetocompare;

                    switch (operand)
                    {
                        // equal to
                        case "0":
                            if (r0 == q0)
                                bresult = true;
                            break;
                        // not equal to
                        case "1":
                            if (r0 != q0)
                                bresult = true;
                            break;
                        // less then
                        case "2":
                            if (r0 < q0)
                                bresult = true;
                            break;
                        // greater then
                        case "3":
                            if (r0 > q0)
                                bresult = true;
                            break;
                        // less then or equal to
                        case "4":
                            if (r0 <= q0)
                                bresult = true;
                            break;
                        // greater then or equal to
                        case "5":
                            if (r0 >= q0)
                                bresult = true;
                            break;
                    }

                    break;
                // Int32
                case "system.int32":
                    int r = (int) newitemvalue;
                    int q = (int) valuetocompare;

                    switch (operand)
                    {
                        // equal to
                        case "0":
                            if (r == q)
                                bresult = true;
                            break;
                        // not equal to
                        case "1":
                            if (r != q)
                                bresult = true;
                            break;
                        // less then
                        case "2":
                            if (r < q)
                                bresult = true;
                            break;
                        // greater then
                        case "3":
                            if (r > q)
                                bresult = true;
                            break;
                        // less then or equal to
                        case "4":
                            if (r <= q)
                                bresult = true;
                            break;
                        // greater then or equal to
                        case "5":
                            if (r >= q)
                                bresult = true;
                            break;
                    }

                    break;
                // Double
                case "system.double":
                    // Double and Single compare exactly, so a value that differs from the operand
                    // only in its last bits is not equal; a NaN value is false for every code
                    // except "1".
                    double r2 = (Double) newitemvalue;
                    double q2 = (Double) valuetocompare;

                    switch (operand)
                    {
                        // equal to
                        case "0":
                            if (r2 == q2)
                                bresult = true;
                            break;
                        // not equal to
                        case "1":
                            if (r2 != q2)
                                bresult = true;
                            break;
                        // less then
                        case "2":
                            if (r2 < q2)
                                bresult = true;
                            break;
                        // greater then
                        case "3":
                            if (r2 > q2)
                                bresult = true;
                            break;
                        // less then or equal to
                        case "4":
                            if (r2 <= q2)
                                bresult = true;
                            break;
                        // greater then or equal to
                        case "5":
                            if (r2 >= q2)
                                bresult = true;
                            break;
                    }

                    break;
                // Float
                case "system.single":
                    float r3 = (float) newitemvalue;
                    float q3 = (float) valuetocompare;

                    switch (operand)
                    {
                        // equal to
                        case "0":
                            if (r3 == q3)
                                bresult = true;
                            break;
                        // not equal to
                        case "1":
                            if (r3 != q3)
                                bresult = true;
                            break;
                        // less then
                        case "2":
                            if (r3 < q3)
                                bresult = true;
                            break;
                        // greater then
                        case "3":
                            if (r3 > q3)
                                bresult = true;
                            break;
                        // less then or equal to
                        case "4":
                            if (r3 <= q3)
                                bresult = true;
                            break;
                        // greater then or equal to
                        case "5":
                            if (r3 >= q3)
                                bresult = true;
                            break;
                    }

                    break;
                // Decimal
                case "system.decimal":
                    decimal r4 = (decimal) newitemvalue;
                    decimal q4 = (decimal) valuetocompare;

                    switch (operand)
                    {
                        // equal to
                        case "0":
                            if (r4 == q4)
                                bresult = true;
                            break;
                        // not equal to
                        case "1":
                            if (r4 != q4)
                                bresult = true;
                            break;
                        // less then
                        case "2":
                            if (r4 < q4)
                                bresult = true;
                            break;
                        // greater then
                        case "3":
                            if (r4 > q4)
                                bresult = true;
                            break;
                        // less then or equal to
                        case "4":
                            if (r4 <= q4)
                                bresult = true;
                            break;
                        // greater then or equal to
                        case "5":
                            if (r4 >= q4)
                                bresult = true;
                            break;
                    }

                    break;
                // Boolean
                case "system.boolean":
                    // Booleans and strings support only codes "0" and "1"; ordering codes give
                    // false.
                    bool b = (bool) newitemvalue;
                    bool c = (bool) valuetocompare;

                    switch (operand)
                    {
                        // equal to
                        case "0":
                            if (b == c)
                                bresult = true;
                            break;
                        // not equal to
                        case "1":
                            if (b != c)
                                bresult = true;
                            break;
                    }

                    break;
                // String
                case "system.string":
                    // String == is ordinal and case-sensitive, so "ON" does not equal "On".
                    string j = (string) newitemvalue;
                    string k = (string) valuetocompare;

                    switch (operand)
                    {
                        // equal to
                        case "0":
                            if (j == k)
                                bresult = true;
                            break;
                        // not equal to
                        case "1":
                            if (j != k)
                                bresult = true;
                            break;
                    }

                    break;
                // Unsupported types such as Int64 or DateTime are logged on every check and give
                // false.
                default:
                    Debugging.LogTrace.WriteError(
                        $"Datatype: {Item.Properties.DataType.ToString()} is not yet supported.  Please contact LORSATO for further information");
                    break;
            }

            return bresult;
        }

        public override void Create()
        {
        }

        /// <summary>
        /// Clearing Triggered lets the next true result raise ValueEqualTo again without a Good in
        /// between.
        /// </summary>
        public override void ReInitialize()
        {
            Triggered = false;
        }

        public override void Set()
        {
        }

        public override void Stop()
        {
        }
    }
}
