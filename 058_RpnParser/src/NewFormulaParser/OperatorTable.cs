using RpnParser.Operators.Library.Unary;

namespace RpnParser.NewFormulaParser
{
    /// <summary>
    /// Binding strength of the operators, loosest first.
    /// </summary>
    internal static class Precedence
    {
        public const int Assignment = 1;
        public const int Conditional = 2;
        public const int Or = 3;
        public const int And = 4;
        public const int BitOr = 5;
        public const int BitXor = 6;
        public const int BitAnd = 7;
        public const int Equality = 8;
        public const int Relational = 9;
        public const int Additive = 10;
        public const int Multiplicative = 11;
        public const int Power = 12;
        public const int Unary = 13;
    }

    /// <summary>
    /// Makes a new operator element for a symbol of the formula language.
    /// </summary>
    internal static class OperatorTable
    {
        /// <summary>The operator written before its operand, or null when the symbol has none.</summary>
        public static RpnOperator CreateUnary(string symbol)
        {
            switch (symbol)
            {
                case "-": return new UnaryMinus();
                case "+": return new UnaryPlus();
                case "!": return new UnaryNot();
                default: return null;
            }
        }

        /// <summary>The operator written between two operands, or null when the symbol has none.</summary>
        public static RpnOperator CreateBinary(string symbol)
        {
            switch (symbol)
            {
                case "+": return Math(symbol, OperatorType.Add, Precedence.Additive);
                case "-": return Math(symbol, OperatorType.Sub, Precedence.Additive);
                case "*": return Math(symbol, OperatorType.Mult, Precedence.Multiplicative);
                case "/": return Math(symbol, OperatorType.Div, Precedence.Multiplicative);
                case "\\": return Math(symbol, OperatorType.IntDiv, Precedence.Multiplicative);
                case "%": return Math(symbol, OperatorType.Mod, Precedence.Multiplicative);
                case "**": return new RpnOperator(symbol, ElementType.OperatorMath, OperatorType.Power, OperatorGroup.Math, Precedence.Power, true);

                case "==":
                case "=": return Comp(symbol, OperatorType.Equal, Precedence.Equality);
                case "!=":
                case "<>": return Comp(symbol, OperatorType.UnEqual, Precedence.Equality);
                case "<": return Comp(symbol, OperatorType.Less, Precedence.Relational);
                case "<=": return Comp(symbol, OperatorType.LessEqual, Precedence.Relational);
                case ">": return Comp(symbol, OperatorType.Greater, Precedence.Relational);
                case ">=": return Comp(symbol, OperatorType.GreaterEqual, Precedence.Relational);

                case "&&": return new RpnOperator(symbol, ElementType.OperatorMath, OperatorType.And, OperatorGroup.Logic, Precedence.And);
                case "||": return new RpnOperator(symbol, ElementType.OperatorMath, OperatorType.Or, OperatorGroup.Logic, Precedence.Or);

                case "&": return new RpnOperator(symbol, ElementType.OperatorMath, OperatorType.BitAnd, OperatorGroup.Bit, Precedence.BitAnd);
                case "^": return new RpnOperator(symbol, ElementType.OperatorMath, OperatorType.BitXor, OperatorGroup.Bit, Precedence.BitXor);
                case "|": return new RpnOperator(symbol, ElementType.OperatorMath, OperatorType.BitOr, OperatorGroup.Bit, Precedence.BitOr);

                case "+=": return Assign(symbol, OperatorType.AddEq);
                case "-=": return Assign(symbol, OperatorType.SubEq);
                case "*=": return Assign(symbol, OperatorType.MultEq);
                case "/=": return Assign(symbol, OperatorType.DivEq);
                case "\\=": return Assign(symbol, OperatorType.IntDivEq);
                case "%=": return Assign(symbol, OperatorType.ModEq);
                case "**=": return Assign(symbol, OperatorType.PowEq);

                default: return null;
            }
        }

        public static RpnOperator CreateIf()
        {
            return new RpnOperator("?", ElementType.OperatorIf, OperatorType.If, OperatorGroup.Logic, Precedence.Conditional, true);
        }

        public static RpnOperator CreateGoto()
        {
            return new RpnOperator(":", ElementType.OperatorGoto, OperatorType.Goto, OperatorGroup.Logic, Precedence.Conditional, true);
        }

        private static RpnOperator Math(string symbol, OperatorType type, int precedence)
        {
            return new RpnOperator(symbol, ElementType.OperatorMath, type, OperatorGroup.Math, precedence);
        }

        private static RpnOperator Comp(string symbol, OperatorType type, int precedence)
        {
            return new RpnOperator(symbol, ElementType.OperatorMath, type, OperatorGroup.Comp, precedence);
        }

        private static RpnOperator Assign(string symbol, OperatorType type)
        {
            return new RpnOperator(symbol, ElementType.Assignment, type, OperatorGroup.Math, Precedence.Assignment, true);
        }
    }
}
