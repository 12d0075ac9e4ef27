namespace RpnParser
{
    /// <summary>
    /// The kind of an element in a reverse Polish token list.
    /// </summary>
    public enum ElementType
    {
        /// <summary>A function argument as written, when it is more than one literal (only in <see cref="RpnFunction.Args"/>).</summary>
        Operand,
        /// <summary>A quoted text, a bare name the caller did not list, or a wrapped name such as @[Tag 1]. Evaluated by looking it up in the inputs, else taken as written.</summary>
        Variable,
        /// <summary>A literal number, taken as written.</summary>
        String,
        /// <summary>A bare name that is one of the names passed to the parser. Must be found in the inputs.</summary>
        Identifier,
        Function,
        /// <summary>Arithmetic, comparison, logical and bitwise operators, binary or unary.</summary>
        OperatorMath,
        /// <summary>The condition test of "c ? a : b": jumps to CondGoto when the condition is 0.</summary>
        OperatorIf,
        /// <summary>The jump over the else branch of "c ? a : b".</summary>
        OperatorGoto,
        /// <summary>A compound assignment to a variable a..z, such as x += 2.</summary>
        Assignment,
        // The four kinds below are tested by the calculation editor's item lookups. This parser
        // writes item references as Item(...) and Alias(...) functions and never produces them.
        GetItem,
        GetAlias,
        TimestampGreaterThan,
        TimestampLessThan
    }

    public enum OperatorGroup
    {
        Math,
        Bit,
        Comp,
        Logic
    }

    public enum OperatorType
    {
        Add,
        Sub,
        Mult,
        Div,
        IntDiv,
        Mod,
        Power,
        Equal,
        UnEqual,
        Greater,
        GreaterEqual,
        Less,
        LessEqual,
        And,
        Or,
        BitAnd,
        BitOr,
        BitXor,
        AddEq,
        SubEq,
        MultEq,
        DivEq,
        IntDivEq,
        ModEq,
        PowEq,
        If,
        Goto
    }
}
