using System;

namespace RpnParser.Operators.Library.Unary
{
    // Monadic operators. The evaluator applies a monadic operator as "0 op x", so minus is
    // 0 - x, plus is 0 + x and not is 0 == x (1 when x is 0, else 0).

    [Serializable]
    internal sealed class UnaryMinus : RpnOperator
    {
        public UnaryMinus()
            : base("-", ElementType.OperatorMath, OperatorType.Sub, OperatorGroup.Math, NewFormulaParser.Precedence.Unary, true, true)
        {
        }
    }

    [Serializable]
    internal sealed class UnaryPlus : RpnOperator
    {
        public UnaryPlus()
            : base("+", ElementType.OperatorMath, OperatorType.Add, OperatorGroup.Math, NewFormulaParser.Precedence.Unary, true, true)
        {
        }
    }

    [Serializable]
    internal sealed class UnaryNot : RpnOperator
    {
        public UnaryNot()
            : base("!", ElementType.OperatorMath, OperatorType.Equal, OperatorGroup.Comp, NewFormulaParser.Precedence.Unary, true, true)
        {
        }
    }
}
