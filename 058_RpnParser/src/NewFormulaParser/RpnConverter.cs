using System;
using System.Collections.Generic;
using RpnParser.RpnTokens;

namespace RpnParser.NewFormulaParser
{
    /// <summary>
    /// Turns the pieces of a formula into reverse Polish order (shunting yard). Operands go to the
    /// output as they come; operators wait on a stack until an operator that binds less tightly,
    /// a closing parenthesis, a comma or the end of the formula; a function follows its arguments.
    /// Only the structure is checked here (parentheses, commas, "? :", an end or ')' where an
    /// operand is due); another missing operand or operator shows when the list is evaluated.
    /// </summary>
    internal class RpnConverter
    {
        private enum FrameKind { Operator, Parenthesis, Call, Question, Colon }

        private class Frame
        {
            public FrameKind Kind;
            public RpnOperator Operator;    // Operator, Question (the If) and Colon (the Goto)
            public RpnFunction Function;    // Call
            public int ArgStart;            // Call: index of the first lexeme of the current argument
            public int Position;            // where the frame was opened, for messages
        }

        private readonly string _formula;
        private readonly List<Lexeme> _lexemes;
        private readonly HashSet<string> _names;
        private readonly List<RpnElement> _output = new List<RpnElement>();
        private readonly List<Frame> _stack = new List<Frame>();
        private readonly Dictionary<int, RpnToken> _operandOf = new Dictionary<int, RpnToken>();

        public RpnConverter(string formula, List<Lexeme> lexemes, IEnumerable<string> names)
        {
            _formula = formula;
            _lexemes = lexemes;
            _names = new HashSet<string>(names ?? new string[0], StringComparer.Ordinal);
        }

        public List<RpnElement> Convert()
        {
            bool expectOperand = true;

            for (int i = 0; i < _lexemes.Count; i++)
            {
                Lexeme lexeme = _lexemes[i];
                bool isCall = (lexeme.Kind == LexemeKind.Name || lexeme.Kind == LexemeKind.Text) &&
                              i + 1 < _lexemes.Count && _lexemes[i + 1].IsSymbol("(");

                if (isCall)
                {
                    _stack.Add(new Frame { Kind = FrameKind.Call, Function = new RpnFunction(lexeme.Text), ArgStart = i + 2, Position = lexeme.Position });
                    i++;    // the '('
                    expectOperand = true;
                    continue;
                }

                switch (lexeme.Kind)
                {
                    case LexemeKind.Number:
                        AddOperand(i, new RpnToken(ElementType.String, lexeme.Text));
                        expectOperand = false;
                        break;

                    case LexemeKind.Name:
                        AddOperand(i, new RpnToken(_names.Contains(lexeme.Text) ? ElementType.Identifier : ElementType.Variable, lexeme.Text));
                        expectOperand = false;
                        break;

                    case LexemeKind.Text:
                    case LexemeKind.WrappedName:
                        AddOperand(i, new RpnToken(ElementType.Variable, lexeme.Text));
                        expectOperand = false;
                        break;

                    default:
                        expectOperand = Symbol(i, lexeme, expectOperand);
                        break;
                }
            }

            while (_stack.Count > 0)
            {
                Frame frame = Pop();
                switch (frame.Kind)
                {
                    case FrameKind.Parenthesis:
                    case FrameKind.Call:
                        throw MathParser.Error(frame.Position, "'(' is not closed by ')'");
                    case FrameKind.Question:
                        throw MathParser.Error(frame.Position, "'?' has no ':'");
                    default:
                        Emit(frame);
                        break;
                }
            }
            if (expectOperand)
                throw MathParser.Error(_lexemes[_lexemes.Count - 1].Position, "the formula ends where an operand is due");

            return _output;
        }

        /// <summary>Handles an operator or punctuation; returns whether an operand comes next.</summary>
        private bool Symbol(int index, Lexeme lexeme, bool expectOperand)
        {
            switch (lexeme.Text)
            {
                case "(":
                    _stack.Add(new Frame { Kind = FrameKind.Parenthesis, Position = lexeme.Position });
                    return true;

                case ")":
                    {
                        Frame frame = PopUntilOpen(lexeme, "')' has no '('");
                        if (expectOperand && !(frame.Kind == FrameKind.Call && index == frame.ArgStart))
                            throw MathParser.Error(lexeme.Position, "')' closes where an operand is due");
                        if (frame.Kind == FrameKind.Call)
                        {
                            // f() has no arguments; any other empty argument is an error.
                            if (!(index == frame.ArgStart && frame.Function.Args.Count == 0))
                                AddArgument(frame, index);
                            _output.Add(frame.Function);
                        }
                        return false;
                    }

                case ",":
                    {
                        Frame frame = PopUntilOpen(lexeme, "',' is outside a function's parentheses");
                        if (frame.Kind != FrameKind.Call)
                            throw MathParser.Error(lexeme.Position, "',' is outside a function's parentheses");
                        AddArgument(frame, index);
                        frame.ArgStart = index + 1;
                        _stack.Add(frame);
                        return true;
                    }

                case "?":
                    {
                        PopOperators(Precedence.Conditional, true);
                        RpnOperator test = OperatorTable.CreateIf();
                        _output.Add(test);
                        _stack.Add(new Frame { Kind = FrameKind.Question, Operator = test, Position = lexeme.Position });
                        return true;
                    }

                case ":":
                    {
                        while (_stack.Count > 0 && (Top.Kind == FrameKind.Operator || Top.Kind == FrameKind.Colon))
                            Emit(Pop());
                        if (_stack.Count == 0 || Top.Kind != FrameKind.Question)
                            throw MathParser.Error(lexeme.Position, "':' has no '?'");
                        RpnOperator test = Pop().Operator;
                        RpnOperator jump = OperatorTable.CreateGoto();
                        _output.Add(jump);
                        // A false condition goes on with the first element after the jump.
                        test.CondGoto = _output.Count;
                        _stack.Add(new Frame { Kind = FrameKind.Colon, Operator = jump, Position = lexeme.Position });
                        return true;
                    }
            }

            RpnOperator op = expectOperand ? OperatorTable.CreateUnary(lexeme.Text) : null;
            if (op != null)
            {
                // A prefix operator waits for its operand; nothing is popped for it.
                _stack.Add(new Frame { Kind = FrameKind.Operator, Operator = op, Position = lexeme.Position });
                return true;
            }

            op = OperatorTable.CreateBinary(lexeme.Text) ?? OperatorTable.CreateUnary(lexeme.Text);
            PopOperators(op.Precedence, op.RightAssociative);
            _stack.Add(new Frame { Kind = FrameKind.Operator, Operator = op, Position = lexeme.Position });
            return true;
        }

        /// <summary>
        /// Moves to the output the waiting operators that bind more tightly than one of the given
        /// precedence (or as tightly, for a left-associative one).
        /// </summary>
        private void PopOperators(int precedence, bool rightAssociative)
        {
            while (_stack.Count > 0 && (Top.Kind == FrameKind.Operator || Top.Kind == FrameKind.Colon))
            {
                int top = Top.Operator.Precedence;
                if (top > precedence || (top == precedence && !rightAssociative))
                    Emit(Pop());
                else
                    break;
            }
        }

        /// <summary>
        /// Moves the waiting operators to the output down to the innermost '(' or function call,
        /// and returns that frame, taken off the stack.
        /// </summary>
        private Frame PopUntilOpen(Lexeme lexeme, string message)
        {
            while (_stack.Count > 0)
            {
                Frame frame = Pop();
                switch (frame.Kind)
                {
                    case FrameKind.Parenthesis:
                    case FrameKind.Call:
                        return frame;
                    case FrameKind.Question:
                        throw MathParser.Error(frame.Position, "'?' has no ':'");
                    default:
                        Emit(frame);
                        break;
                }
            }
            throw MathParser.Error(lexeme.Position, message);
        }

        private void Emit(Frame frame)
        {
            // The jump over the else branch lands after the branch's last element.
            if (frame.Kind == FrameKind.Colon)
                frame.Operator.CondGoto = _output.Count;
            else
                _output.Add(frame.Operator);
        }

        private void AddOperand(int index, RpnToken token)
        {
            _operandOf[index] = token;
            _output.Add(token);
        }

        /// <summary>Records the argument of a call that ends before the lexeme at <paramref name="end"/>.</summary>
        private void AddArgument(Frame call, int end)
        {
            int start = call.ArgStart;
            if (end == start)
                throw MathParser.Error(_lexemes[end].Position, "an argument of " + call.Function.Name + " is missing");

            if (end - start == 1 && _operandOf.TryGetValue(start, out RpnToken single))
            {
                call.Function.Args.Add(single);
            }
            else
            {
                Lexeme first = _lexemes[start];
                Lexeme last = _lexemes[end - 1];
                call.Function.Args.Add(new RpnToken(ElementType.Operand, _formula.Substring(first.Position, last.Position + last.Length - first.Position)));
            }
        }

        private Frame Top => _stack[_stack.Count - 1];

        private Frame Pop()
        {
            Frame frame = Top;
            _stack.RemoveAt(_stack.Count - 1);
            return frame;
        }
    }
}
