namespace RpnParser.RpnTokens
{
    public enum LexemeKind
    {
        /// <summary>A number such as 12, 1.5 or 2e3.</summary>
        Number,
        /// <summary>A quoted text; <see cref="Lexeme.Text"/> holds it without the quotes.</summary>
        Text,
        /// <summary>A bare name such as Alias or x.</summary>
        Name,
        /// <summary>A wrapped name such as @[Tag 1]; <see cref="Lexeme.Text"/> holds it whole.</summary>
        WrappedName,
        /// <summary>An operator, a parenthesis, a comma, '?' or ':'.</summary>
        Symbol
    }

    /// <summary>
    /// One piece of a formula as the tokeniser cut it, with its place in the formula.
    /// </summary>
    public class Lexeme
    {
        public Lexeme(LexemeKind kind, string text, int position, int length)
        {
            Kind = kind;
            Text = text;
            Position = position;
            Length = length;
        }

        public LexemeKind Kind { get; }

        public string Text { get; }

        /// <summary>Index of the first character in the formula.</summary>
        public int Position { get; }

        /// <summary>Number of characters in the formula, quotes included.</summary>
        public int Length { get; }

        public bool IsSymbol(string symbol)
        {
            return Kind == LexemeKind.Symbol && Text == symbol;
        }
    }
}
