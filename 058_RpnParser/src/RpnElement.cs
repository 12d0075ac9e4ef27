using System;

namespace RpnParser
{
    /// <summary>
    /// One element of a formula in reverse Polish order: an operand, an operator or a function.
    /// </summary>
    [Serializable]
    public abstract class RpnElement
    {
        protected RpnElement(ElementType elementType, string strValue)
        {
            ElementType = elementType;
            StrValue = strValue;
        }

        public ElementType ElementType { get; }

        /// <summary>
        /// The text of the element: the operand as written (quotes removed), the operator symbol
        /// or the function name.
        /// </summary>
        public string StrValue { get; }

        public bool IsNull => StrValue == null;

        public override string ToString()
        {
            return StrValue;
        }
    }

    /// <summary>
    /// An operand element: a literal, a name or, in a function's argument list, an argument as
    /// written.
    /// </summary>
    [Serializable]
    public class RpnToken : RpnElement
    {
        public RpnToken(ElementType elementType, string strValue)
            : base(elementType, strValue)
        {
        }
    }
}
