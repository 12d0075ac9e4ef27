using System;

namespace RpnParser
{
    /// <summary>
    /// An operator element. Binary operators take two operands from the stack, monadic (unary)
    /// ones take one. If and Goto elements jump to <see cref="CondGoto"/>.
    /// </summary>
    [Serializable]
    public class RpnOperator : RpnElement
    {
        internal RpnOperator(string symbol, ElementType elementType, OperatorType opType, OperatorGroup opGroup,
                             int precedence, bool rightAssociative = false, bool isMonadic = false)
            : base(elementType, symbol)
        {
            OpType = opType;
            OpGroup = opGroup;
            Precedence = precedence;
            RightAssociative = rightAssociative;
            IsMonadic = isMonadic;
        }

        public OperatorType OpType { get; }

        public OperatorGroup OpGroup { get; }

        public bool IsMonadic { get; }

        /// <summary>
        /// Index in the token list where evaluation goes on after an If whose condition is 0, or
        /// after a Goto.
        /// </summary>
        public int CondGoto { get; internal set; }

        /// <summary>Binding strength; a higher value binds tighter.</summary>
        internal int Precedence { get; }

        internal bool RightAssociative { get; }
    }
}
