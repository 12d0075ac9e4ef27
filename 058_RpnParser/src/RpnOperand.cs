using System.Globalization;

namespace RpnParser
{
    /// <summary>
    /// A value on the evaluation stack: a number, a text (which is also numeric when it reads as
    /// a number in the current culture), or no value. A value-less operand built with
    /// <c>true</c> marks a failed calculation.
    /// </summary>
    public class RpnOperand
    {
        /// <summary>A number.</summary>
        public RpnOperand(double value)
        {
            NumValue = value;
            IsNumeric = true;
            StrValue = value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>A text; numeric as well when it reads as a number.</summary>
        public RpnOperand(string value)
        {
            StrValue = value;
            IsString = true;
            double number = double.NaN;
            IsNumeric = value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number);
            NumValue = IsNumeric ? number : double.NaN;
        }

        /// <summary>No value; <paramref name="failed"/> tells whether a calculation failed.</summary>
        public RpnOperand(bool failed)
        {
            Failed = failed;
            NumValue = double.NaN;
        }

        /// <summary>
        /// The value of a token as written. A literal number is a number; any other token is a
        /// text that keeps the token's name in <see cref="FieldName"/>.
        /// </summary>
        public RpnOperand(RpnToken token)
            : this(token.StrValue)
        {
            FieldName = token.StrValue;
            if (token.ElementType == ElementType.String &&
                double.TryParse(token.StrValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                NumValue = number;
                IsNumeric = true;
                IsString = false;
                StrValue = number.ToString(CultureInfo.CurrentCulture);
            }
        }

        public string StrValue { get; }

        /// <summary>The numeric value, or NaN when the operand is not numeric.</summary>
        public double NumValue { get; }

        public bool IsNumeric { get; }

        public bool IsString { get; }

        public bool IsNull => !IsNumeric && !IsString;

        public bool Failed { get; }

        /// <summary>The name of the token the operand came from, the target of an assignment.</summary>
        public string FieldName { get; }

        public override string ToString()
        {
            return StrValue;
        }
    }
}
