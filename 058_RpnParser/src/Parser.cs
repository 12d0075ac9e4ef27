using System.Collections.Generic;
using RpnParser.NewFormulaParser;

namespace RpnParser
{
    public static class Parser
    {
        /// <summary>
        /// Turns a formula into its elements in reverse Polish order, ready to be evaluated from
        /// left to right with a stack. For example "2 + 3 * Max(1, x)" gives 2, 3, 1, x, Max, *, +.
        /// </summary>
        /// <param name="tokeniser">Cuts the formula into pieces, usually a <see cref="MathParser"/></param>
        /// <param name="expression">The formula; null or blank gives an empty list</param>
        /// <param name="names">Input names: a bare name in this list becomes an
        /// <see cref="ElementType.Identifier"/>, any other bare name a <see cref="ElementType.Variable"/></param>
        /// <exception cref="System.FormatException">The formula holds an unknown character, an unclosed text,
        /// unbalanced parentheses, a stray comma, a missing function argument, an unpaired '?' or ':', or an
        /// end or ')' where an operand is due.</exception>
        public static List<RpnElement> ParseExpression(ITokeniser tokeniser, string expression, IEnumerable<string> names)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return new List<RpnElement>();

            return new RpnConverter(expression, tokeniser.Tokenise(expression), names).Convert();
        }
    }
}
