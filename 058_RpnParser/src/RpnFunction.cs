using System;
using System.Collections.Generic;

namespace RpnParser
{
    /// <summary>
    /// A function call. Its arguments are evaluated before it, so at evaluation time it takes
    /// <see cref="ArgCount"/> operands from the stack. <see cref="Args"/> keeps the arguments as
    /// written, for callers that read item names or settings from a formula without evaluating it.
    /// </summary>
    [Serializable]
    public class RpnFunction : RpnElement
    {
        public RpnFunction(string name)
            : base(ElementType.Function, name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// One token per argument: the literal or name token itself when the argument is a
        /// single one, else an <see cref="ElementType.Operand"/> token holding the argument's text.
        /// </summary>
        public List<RpnToken> Args { get; } = new List<RpnToken>();

        public int ArgCount => Args.Count;
    }
}
