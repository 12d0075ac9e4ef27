using System.Collections.Generic;
using RpnParser.RpnTokens;

namespace RpnParser
{
    /// <summary>
    /// Cuts a formula into its pieces for <see cref="Parser.ParseExpression"/>.
    /// </summary>
    public interface ITokeniser
    {
        /// <exception cref="System.FormatException">The formula holds a character or text that is not closed or not known.</exception>
        List<Lexeme> Tokenise(string formula);
    }
}
