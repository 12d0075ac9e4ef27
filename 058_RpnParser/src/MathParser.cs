using System;
using System.Collections.Generic;
using System.Linq;
using RpnParser.RpnTokens;

namespace RpnParser
{
    /// <summary>
    /// The tokeniser of the formula language: numbers, "quoted texts" ("" stands for one quote),
    /// names, wrapped names @[...], the operators + - * / \ % ** == = != &lt;&gt; &lt; &lt;= &gt; &gt;= &amp;&amp; || &amp; | ^ !,
    /// the assignments += -= *= /= \= %= **=, parentheses, commas and the conditional ? :.
    /// </summary>
    public class MathParser : ITokeniser
    {
        // Longest first, so that "**=" is not read as "**" and "=".
        private static readonly string[] Symbols = new string[]
        {
            "**=",
            "**", "+=", "-=", "*=", "/=", "\\=", "%=", "==", "!=", "<>", "<=", ">=", "&&", "||",
            "+", "-", "*", "/", "\\", "%", "=", "<", ">", "&", "|", "^", "!", "?", ":", "(", ")", ","
        };

        public List<Lexeme> Tokenise(string formula)
        {
            List<Lexeme> lexemes = new List<Lexeme>();
            int i = 0;

            while (i < formula.Length)
            {
                char c = formula[i];
                int start = i;

                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < formula.Length && char.IsDigit(formula[i + 1])))
                {
                    while (i < formula.Length && (char.IsDigit(formula[i]) || formula[i] == '.'))
                        i++;
                    // Exponent, as in 2e3 or 1.5E-2
                    if (i + 1 < formula.Length && (formula[i] == 'e' || formula[i] == 'E') &&
                        (char.IsDigit(formula[i + 1]) || ((formula[i + 1] == '+' || formula[i + 1] == '-') && i + 2 < formula.Length && char.IsDigit(formula[i + 2]))))
                    {
                        i += 2;
                        while (i < formula.Length && char.IsDigit(formula[i]))
                            i++;
                    }
                    lexemes.Add(new Lexeme(LexemeKind.Number, formula.Substring(start, i - start), start, i - start));
                }
                else if (c == '"')
                {
                    string text = "";
                    i++;
                    while (true)
                    {
                        if (i >= formula.Length)
                            throw Error(start, "the text is not closed by a quote");
                        if (formula[i] == '"')
                        {
                            if (i + 1 < formula.Length && formula[i + 1] == '"')
                            {
                                text += '"';
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        text += formula[i++];
                    }
                    lexemes.Add(new Lexeme(LexemeKind.Text, text, start, i - start));
                }
                else if (c == '@' && i + 1 < formula.Length && formula[i + 1] == '[')
                {
                    int end = formula.IndexOf(']', i + 2);
                    if (end < 0)
                        throw Error(start, "the name is not closed by ']'");
                    i = end + 1;
                    lexemes.Add(new Lexeme(LexemeKind.WrappedName, formula.Substring(start, i - start), start, i - start));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < formula.Length && (char.IsLetterOrDigit(formula[i]) || formula[i] == '_' || formula[i] == '.'))
                        i++;
                    lexemes.Add(new Lexeme(LexemeKind.Name, formula.Substring(start, i - start), start, i - start));
                }
                else
                {
                    string symbol = Symbols.FirstOrDefault(s => string.CompareOrdinal(formula, i, s, 0, s.Length) == 0);
                    if (symbol == null)
                        throw Error(start, "unexpected character '" + c + "'");
                    i += symbol.Length;
                    lexemes.Add(new Lexeme(LexemeKind.Symbol, symbol, start, symbol.Length));
                }
            }

            return lexemes;
        }

        internal static FormatException Error(int position, string message)
        {
            return new FormatException(string.Format("Formula error at position {0}: {1}.", position + 1, message));
        }
    }
}
