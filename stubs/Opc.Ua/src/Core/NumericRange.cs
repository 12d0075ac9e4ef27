// Stands in for the OPC UA .NET stack: an index range ("2", "1:4") applied to array values.
using System;
using System.Globalization;

namespace Opc.Ua
{
    public struct NumericRange : IFormattable
    {
        public static readonly NumericRange Empty = new NumericRange(-1, -1);
        public NumericRange(int begin) : this(begin, -1) { }
        public NumericRange(int begin, int end) { Begin = begin; End = end; }
        public int Begin { get; set; }
        public int End { get; set; }
        public int Count => Begin < 0 ? 0 : End < 0 ? 1 : End - Begin + 1;
        public bool IsEmpty => Begin < 0;

        public static NumericRange Parse(string textToParse)
        {
            ServiceResult result = Validate(textToParse, out NumericRange range);
            if (ServiceResult.IsBad(result)) throw new ServiceResultException(result);
            return range;
        }

        public static ServiceResult Validate(string textToParse, out NumericRange range)
        {
            range = Empty;
            if (string.IsNullOrEmpty(textToParse)) return ServiceResult.Good;
            string[] parts = textToParse.Split(':');
            if (parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int begin)) return new ServiceResult(StatusCodes.BadIndexRangeInvalid);
            int end = -1;
            if (parts.Length == 2 && (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out end) || end <= begin)) return new ServiceResult(StatusCodes.BadIndexRangeInvalid);
            range = new NumericRange(begin, end);
            return ServiceResult.Good;
        }

        /// <summary>Replaces the value by the part of it that the range selects.</summary>
        public StatusCode ApplyRange(ref object value)
        {
            if (IsEmpty || value == null) return StatusCodes.Good;
            if (value is string s) value = s.ToCharArray();
            if (!(value is Array array)) return StatusCodes.BadIndexRangeNoData;
            if (Begin >= array.Length) { value = null; return StatusCodes.BadIndexRangeNoData; }
            int last = End < 0 ? Begin : Math.Min(End, array.Length - 1);
            Array sub = Array.CreateInstance(array.GetType().GetElementType(), last - Begin + 1);
            Array.Copy(array, Begin, sub, 0, sub.Length);
            value = sub;
            return StatusCodes.Good;
        }

        public static bool operator ==(NumericRange a, NumericRange b) => a.Begin == b.Begin && a.End == b.End;
        public static bool operator !=(NumericRange a, NumericRange b) => !(a == b);
        public override bool Equals(object obj) => obj is NumericRange r && r == this;
        public override int GetHashCode() => Begin ^ (End << 16);
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
            => IsEmpty ? string.Empty : End < 0 ? Begin.ToString(CultureInfo.InvariantCulture) : Begin.ToString(CultureInfo.InvariantCulture) + ":" + End.ToString(CultureInfo.InvariantCulture);
    }
}
