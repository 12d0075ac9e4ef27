/*
 * Evaluates reverse-Polish token lists whose variables are bound to named ItemVQT inputs. It
 * returns a value and, through CalculateRPN and TryCalculateRPN, also a quality and a timestamp. A
 * constructor parses the expression once with Parser.ParseExpression into Tokens, and sets
 * bRequiresTimer when time-dependent functions or SecondsSinceChanged appear. Each Calculate or
 * TryCalculate call runs RpnEval over Tokens with an input dictionary; RpnEval keeps an operand
 * stack and hands lookups to EvalString, operators to EvalOperator, functions to EvalFunction and
 * compound assignments to AssignOperator. Instance fields persist across calls: the last result,
 * the statistics queue and cache, the a–z slots, and flags that functions set for CalculateRPN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using CommonInterfaces;
using CommonInterfaces.Modals;
using RpnParser;
using Opc.Ua;
using Resources;
using ComputerSnapshot;
using System.Xml.Linq;

namespace Resources.InterProcess
{
    /// <summary>
    /// Each instance owns one parsed expression plus evaluation state that outlives a single call:
    /// the a–z slots, the statistics queue and its cache, the last result read by Deadband, and the
    /// quality and timestamp flags. Sharing one instance between several items therefore mixes
    /// their histories, and a serialized copy carries that state along except for the random
    /// generator.
    /// </summary>
    [Serializable]
    public class RPNCalculator
    {
        /// <summary>
        /// Stored by both constructors as given; evaluation works from Tokens, so changing this
        /// text afterwards has no effect on results.
        /// </summary>
        private string sOrginalExpression;
        /// <summary>
        /// Twenty-six numbers, one per letter a to z, read and written only by AssignOperator. They
        /// start at zero and keep their values from one evaluation to the next, so a compound
        /// assignment that adds 1 to slot a grows by 1 on every call.
        /// </summary>
        private double[] assignTo = new double[26];
        // Random is not serializable under Mono, so a clone of the item leaves it out and makes a new one.
        [NonSerialized] private Random _rdn;
        /// <summary>
        /// Creates the generator on first use and keeps it; Random and RandomDb are its only
        /// callers.
        /// </summary>
        private Random rdn => _rdn ?? (_rdn = new Random());
        /// <summary>
        /// Text of the most recent successful result, written by Calculate, both CalculateRPN
        /// overloads and TryCalculate; Deadband reads it as the previous output, and it stays null
        /// until the first success.
        /// </summary>
        private string _CurrentValue;
        /// <summary>
        /// Cached text returned by non-rolling Average, Minimum, Maximum and StandardDeviation
        /// between recalculations; all four share this one slot.
        /// </summary>
        private string _LastValue;
        /// <summary>
        /// Set by the Quality function while an expression runs; CalculateRPN(inputs, type) clears
        /// it before evaluating and, if it comes back true, parses the result text as the quality
        /// code.
        /// </summary>
        private bool ChangeQuality = false;
        /// <summary>
        /// Starts true, is cleared by CalculateRPN(inputs, type) before each evaluation and is set
        /// again by the UseUAQuality function. TryCalculateRPN only reads it and never clears it,
        /// so there it reflects what earlier evaluations left behind.
        /// </summary>
        private bool UseUAQuality = true;
        /// <summary>
        /// Offset added to the output timestamp, set by the TimeStamp(value, h, m, s) function and
        /// reset to zero by CalculateRPN(inputs, type); a zero span means no shift.
        /// </summary>
        private TimeSpan ChangeTime = new TimeSpan();
        private int OnErrorValue = 0;
        /// <summary>
        /// Replaced by each constructor with the parsed list; every evaluation entry point passes
        /// this list to RpnEval, so assigning a different list changes what later calls compute.
        /// </summary>
        public List<RpnElement> Tokens = new List<RpnElement>();
        /// <summary>
        /// True when the tokens hold a timer function or SecondsSinceChanged; the Resource
        /// constructor also sets it when the count of Item and Alias calls is not exactly one.
        /// </summary>
        public bool bRequiresTimer = false;
        /// <summary>
        /// One-shot flags set by EvalString when it meets a name equal to SecondsSinceChanged,
        /// Quality or TimeStamp; the next lookup that matches an input key consumes one flag and
        /// clears it. Because they are fields, a flag left unconsumed carries over into the next
        /// evaluation.
        /// </summary>
        private bool bSecondsSinceChanged = false;
        private bool bQualityFlag = false;
        private bool bTimeStampFlag = false;

        // Variables for Average, Minimum & Maximum
        private Queue<double> _RawValues = new Queue<double>();
        /// <summary>
        /// DateTime's default value marks "never run": the first non-rolling statistics call only
        /// stamps the time and yields null, and later calls recompute once the sample period has
        /// passed.
        /// </summary>
        private DateTime _LastCalled = new DateTime();

        /// <summary>
        /// Create an instance of the RPN class with the inputs being references back to Variables
        /// </summary>
        /// <param name="_Expression">RPN expression</param>
        /// <param name="inputvalues">Variables</param>
        public RPNCalculator(string _Expression, Dictionary<string, ItemVQT> inputvalues)
        {
            // Parses once up front. Only the dictionary keys are used, as the names the parser may
            // treat as variables; the values are ignored here and supplied again on each
            // evaluation.
            sOrginalExpression = _Expression;

            List<string> inputs = new List<string>();

            foreach (KeyValuePair<string, ItemVQT> keyValue in inputvalues)
            {
                inputs.Add(keyValue.Key);
            }

            // A fresh tokeniser per parse; none is kept on the instance.
            ITokeniser tokeniser = new MathParser();

            var listoftoken = Parser.ParseExpression(tokeniser, _Expression, inputs);
            RpnElement[] Arr = new RpnElement[listoftoken.Count];
            // Copying into an array and then into a new list gives Tokens its own list object,
            // separate from the collection the parser returned.
            listoftoken.CopyTo(Arr);

            Tokens = Arr.ToList();

            int count = 0;

            // SecondsSinceChanged and each function that TimerRequiredFunction flags add one to
            // the count. Any of them makes bRequiresTimer true.
            foreach (RpnElement element in Tokens)
            {
                // Names are compared after lower-casing, so SecondsSinceChanged matches in any
                // letter case; a match skips the function check for that token.
                if (element.ElementType == ElementType.Variable && element.StrValue.ToLower() == "secondssincechanged")
                {
                    count++;
                    continue;
                }
                if (element.ElementType == ElementType.Function && TimerRequiredFunction(element.StrValue))
                {
                    count++;
                }
            }

            // An expression holding one call to Time leaves count at 1 and sets the flag; plain
            // arithmetic on inputs leaves count at 0 and the flag false.
            bRequiresTimer = count > 0;

        }

        /// <summary>
        /// Create an instance of the RPN class with references to Variables and External Resources
        /// </summary>
        /// <param name="_Expression">RPN expression</param>
        /// <param name="_Items">Resources of <see cref="ItemVQT"/></param>
        public RPNCalculator(string _Expression, List<Resource> _Items)
        {
            // Unlike the dictionary constructor, the variable names come from each Resource's
            // Alias, and the timer rule also weighs the number of Item and Alias calls.
            sOrginalExpression = _Expression;
            List<string> inputvalues = new List<string>();
            
            // Build an Id list of the items used in the expression.
            foreach (Resource res in _Items)
            {
                // A null or empty alias is replaced on the caller's Resource object itself, so the
                // fallback name is seen by every other holder of that Resource and is the name the
                // parser receives.
                if(res.Alias == null || res.Alias == "")
                    res.Alias = res.UserFriendlyName;

                inputvalues.Add(res.Alias);
            }
            
            // Here count tallies Item and Alias calls only; timer functions set bRequiresTimer
            // directly.
            int count = 0;
            ITokeniser tokeniser = new MathParser();

            // Catch any variables used in the RPN calculation
            var listoftoken = Parser.ParseExpression(tokeniser, _Expression, inputvalues);
            RpnElement[] Arr = new RpnElement[listoftoken.Count];
            listoftoken.CopyTo(Arr);
            Tokens = Arr.ToList();

            foreach (RpnElement element in Tokens)
            {
                // Item and Alias calls are counted rather than checked as timer functions; a match
                // moves on to the next token.
                if (element.ElementType == ElementType.Function && (element.StrValue.ToLower() == "item" || element.StrValue.ToLower() == "alias"))
                {
                    count++;
                    continue;
                }
                if (element.ElementType == ElementType.Function && TimerRequiredFunction(element.StrValue))
                {
                    bRequiresTimer = true;
                    continue;
                }
                if (element.ElementType == ElementType.Variable && element.StrValue.ToLower() == "secondssincechanged")
                {
                    bRequiresTimer = true;
                    continue;
                }
            }
            // When no timer token set the flag, it becomes true unless exactly one Item or Alias
            // call was counted. Two Item calls give count 2 and true, a single call gives false,
            // and an expression with none gives count 0 and true.
            if (!bRequiresTimer)
                bRequiresTimer = (count == 1) ? false : true;
        }

        /// <summary>
        /// Evaluates with a null input dictionary, so no variable resolves to an input and each
        /// variable token is pushed as its own literal, while identifier tokens fail with a stack
        /// error. Any exception is logged and becomes a null return; _CurrentValue changes only on
        /// success.
        /// </summary>
        public string Calculate()
        {
            string result = null;
            try
            {
                result = (RpnEval(Tokens, null).StrValue);
                _CurrentValue = result.ToString();
            }
            catch (Exception exc)
            {
                Debugging.LogTrace.WriteError("20112601 - There was an error trying to evaluate the expression. Exception: " + exc.Message);
            }
            // Null here covers every failure, including an evaluation that produced no value.
            return (result == null) ? null : result.ToString();
        }

        /// <summary>
        /// Calculates the user defined expression using the RPN calculator
        /// </summary>
        /// <returns></returns>
        public RpnOperand CalculateRPN()
        {
            // Like Calculate but returns the whole operand, so callers can tell numbers from text;
            // failures are logged and give null.
            RpnOperand result = null;
            try
            {
                result = ((RpnEval(Tokens, null)));
                _CurrentValue = result.StrValue;
            }
            catch (Exception exc)
            {
                Debugging.LogTrace.WriteError("22080201 - There was an error trying to evaluate the expression. Exception: " + exc.Message);
            }
            return result;
        }

        #region [ Static Methods ]
        /// <summary>
        /// Static method to determine if expression is a timer depentent function
        /// </summary>
        /// <param name="expression">RPN expression</param>
        public static bool RequiresTimer(string expression)
        {
            // Decides timer dependence from raw text without an instance; a null or empty
            // expression never needs a timer.
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }
            // An empty name list, so the parser is given no known variables for this check.
            List<string> inputvalues = new List<string>();

            ITokeniser tokeniser = new MathParser();

            // Catch any variables used in the RPN calculation
            var listoftoken = Parser.ParseExpression(tokeniser, expression, inputvalues);
            RpnElement[] Arr = new RpnElement[listoftoken.Count];
            listoftoken.CopyTo(Arr);
            var Tokens = Arr.ToList();

            int count = 0;
            foreach (RpnElement element in Tokens)
            {
                if (element.ElementType == ElementType.Function && (element.StrValue.ToLower() == "item" || element.StrValue.ToLower() == "alias"))
                {
                    count++;
                    continue;
                }
                // Uses its own inline list rather than TimerRequiredFunction: it includes Time,
                // the four statistics functions and any name containing ping, but not TimeAdjust,
                // so the two lists are edited separately.
                if (element.ElementType == ElementType.Function && (element.StrValue.ToLower() == "time" || element.StrValue.ToLower() == "average" || element.StrValue.ToLower() == "minimum" || element.StrValue.ToLower() == "maximum" || element.StrValue.ToLower() == "standarddeviation" || element.StrValue.ToLower().Contains("ping")))
                {
                    return true;
                }
                if (element.ElementType == ElementType.Variable && element.StrValue.ToLower() == "secondssincechanged")
                {
                    return true;
                }
            }
            // With two or more Item or Alias calls the answer is delegated to
            // EVirtualItem.ReturnItemIDsFromExpression, true only if that yields more than one
            // entry.
            if (count > 1)
            {
                return (EVirtualItem.ReturnItemIDsFromExpression(expression).Count() > 1) ? true : false;
            }

            // Exactly one Item or Alias call gives false and none gives true, the same rule as the
            // Resource constructor.
            return (count == 1) ? false : true;
        }
        #endregion


        /// <summary>
        /// Calculates a Value Quality and Timestamp using the RPN calculator
        /// </summary>
        /// <param name="inputvalues">List of <see cref="ItemVQT"/></param>
        /// <param name="_type">Requested return variable type</param>
        public ItemVQT CalculateRPN(Dictionary<string, ItemVQT> inputvalues, Type _type)
        {
            // initialise the return data
            object result = null;

            // Starts at 192, which GetStatusCodeFromOPCQuality maps to Good because it is at least
            // 0xC0.
            uint quality = 192;
            uint uaquality = StatusCodes.Good;
            DateTime timestamp;

            try
            {
                // Reset before evaluating so that only Quality, UseUAQuality and TimeStamp calls
                // made during this evaluation shape the output; without the reset a previous
                // expression's settings would leak into this one.
                ChangeQuality = false;
                UseUAQuality = false;
                ChangeTime = new TimeSpan();

                // The result is taken from the operand's text and converted to the requested type
                // by ConvertValueToType.
                result = CommonInterfaces.Interfaces.ConvertValueToType(_type, (RpnEval(Tokens, inputvalues).StrValue));
                _CurrentValue = result.ToString();
            }
            catch (Exception exc)
            {
                // On any failure both codes become Bad: 8 lies below 0x40 and so maps to Bad as
                // well, while result stays null.
                uaquality = StatusCodes.Bad;
                quality = 8;
                Debugging.LogTrace.WriteError("22080201 - There was an error trying to evaluate the expression. Exception: " + exc.Message);
            }

            // When a Quality call ran, the result text itself is read as the quality number.
            // Quality(192) yields result "192", which parses to 192 and maps to Good; text that
            // does not parse leaves both codes at 0.
            if (ChangeQuality)
            {
                // Convert the result to a quality string
                uint.TryParse(result.ToString(), out quality);
                uint.TryParse(result.ToString(), out uaquality);
            }

            // Set the Timestamp
            timestamp = DateTime.Now;
            // Only a non-zero span shifts the timestamp; TimeStamp(x, -1, 0, 0) moves it one hour
            // back.
            if (ChangeTime != new TimeSpan())
                // Allow for time shifts
                timestamp += ChangeTime;

            StatusCode uaReplica;

            // Unless UseUAQuality ran, the DA-style code is translated to an OPC UA status, and
            // this branch builds the item without the computed timestamp.
            if (!UseUAQuality)
            {
                // Friendly message defaults
                uaReplica = GetStatusCodeFromOPCQuality(quality);
                return new ItemVQT(result, uaReplica.Code);
            }
            else
            {
                // After UseUAQuality the UA code is used directly, together with the shifted
                // timestamp.
                return new ItemVQT(result, uaquality, timestamp);
            }
        }

        /// <summary>
        /// Map an OPC DA quality to an OPC UA Quality
        /// </summary>
        /// <param name="quality">
        /// OPC DA quality
        /// </param>
        /// <returns></returns>
        private StatusCode GetStatusCodeFromOPCQuality(uint quality)
        {
            // Maps by range: above 255 is Bad, 0xC0 to 0xFF Good, 0x40 to 0xBF Uncertain and 0x00
            // to 0x3F Bad. For example 192 gives Good, 100 gives Uncertain and 8 gives Bad.
            StatusCode sc = 0;
            
            // Invalid quality options
            if (quality > byte.MaxValue)
                sc = StatusCodes.Bad;
            else if (quality >= 0xC0)
                sc = StatusCodes.Good;
            else if (quality >= 0x40)
                sc = StatusCodes.Uncertain;
            else if (quality >= 0x00)
                sc = StatusCodes.Bad;
            else
                sc = StatusCodes.Good;

            // Check flag bits
            sc.SetFlagBits(quality);

            return sc;
        }

        /// <summary>
        /// Tries to calculate a value using the RPN Calculator
        /// </summary>
        /// <param name="inputs">List of <see cref="ItemVQT"/></param>
        /// <param name="type">Requested return variable type</param>
        /// <param name="value">The calculated output</param>
        /// <returns>TRUE if successful, FALSE otherwise</returns>
        public bool TryCalculate(Dictionary<string, ItemVQT> inputs, Type type, out object value)
        {
            // Collapses the three-way result: a null from the longer overload, meaning no value,
            // counts as failure just like an exception.
            if (TryCalculate(inputs, type, out value, out var error, false) == true)
                return true;
            
            return false;
        }

        /// <summary>
        /// Tries to calculate a value using the RPN Calculator
        /// </summary>
        /// <param name="inputs">List of <see cref="ItemVQT"/></param>
        /// <param name="type">Requested return variable type</param>
        /// <param name="value">The calculated output</param>
        /// <returns>TRUE if successful, FALSE otherwise</returns>
        public bool? TryCalculate(Dictionary<string, ItemVQT> inputs, Type type, out object value, out Exception error, bool bFromTimer)
        {
            // Initialise
            value = null;
            // Both out values are cleared first so they are defined on every return path.
            error = null;

            try
            {
                // Copies the caller's entries into a private dictionary, and evaluation enumerates
                // the copy, so changes to the caller's dictionary meanwhile do not disturb the
                // lookup loop. A null inputs throws here, which the catch reports as false.
                Dictionary<string, ItemVQT> dictionary = new Dictionary<string, ItemVQT>();

                foreach (string key in inputs.Keys)
                    dictionary.Add(key, inputs[key]);

                // Call RPN Calculator
                RpnOperand r = RpnEval(Tokens, dictionary);

                // A null text result is returned as null, not false, so callers can tell an
                // evaluation that produced no value apart from one that threw.
                if(r.StrValue == null)
                    return null;

                // Numeric operands are converted from their number, all others from their text.
                if (r.IsNumeric)
                    value = CommonInterfaces.Interfaces.ConvertValueToType(type, r.NumValue);
                else
                    value = CommonInterfaces.Interfaces.ConvertValueToType(type, r.StrValue);

                // Kept as text for Deadband to compare against on the next call.
                _CurrentValue = value.ToString();
                return true;
            }
            catch (Exception exc)
            {
                // The exception is handed back to the caller rather than logged.
                error = exc;
                return false;
            }
        }

        /// <summary>
        /// Tries to calculate a value quality and timestamp using the RPN Calculator
        /// </summary>
        /// <param name="inputs">List of <see cref="ItemVQT"/></param>
        /// <param name="type">Requested return variable type</param>
        /// <param name="value">The calculated output</param>
        public bool TryCalculateRPN(Dictionary<string, ItemVQT> inputs, Type type, out ItemVQT value)
        {
            // Discards the exception detail and keeps only the success flag.
            Exception error;
            return TryCalculateRPN(inputs, type, out value, out error);
        }

        /// <summary>
        /// Tries to calculate a value, quality and timestamp using the RPN Calculator
        /// </summary>
        /// <param name="inputs">List of <see cref="ItemVQT"/></param>
        /// <param name="type">Requested return variable type</param>
        /// <param name="value">The calculated output</param>
        public bool TryCalculateRPN(Dictionary<string, ItemVQT> inputs, Type type, out ItemVQT value, out Exception error)
        {
            // Initialise
            value = default(ItemVQT);
            error = null;

            try
            {
                // Chosen before evaluating, from UseUAQuality as earlier evaluations left it: 0
                // when set, otherwise 192. A UseUAQuality call in this evaluation therefore only
                // affects the next call.
                uint quality =  (uint)(UseUAQuality ? 0 : 192);
                DateTime timestamp = DateTime.Now;
                if (ChangeTime != new TimeSpan() || ChangeTime != default(TimeSpan))
                    timestamp += ChangeTime;
                
                // Call RPN Calculator
                object r;
                // Failure here covers both an exception and an evaluation with no value, since the
                // short overload folds null into false.
                if (TryCalculate(inputs, type, out r))
                {
                    value = new ItemVQT(r, quality);
                }
                else
                {
                    // On failure the quality is int.MinValue reinterpreted as uint, 0x80000000,
                    // when UseUAQuality is set, else 8, which maps to Bad.
                    quality = (uint)(UseUAQuality ? int.MinValue : 8);
                    value = new ItemVQT(r, quality);
                }

            }
            catch (Exception exc)
            {
                // TryCalculate catches its own exceptions, so only failures in building the result
                // land here; a failed calculation still returns true and is signalled solely
                // through the quality.
                error = exc;
                return false;
            }
            
            return true;
        }

        #region [Private Methods]

        /// <summary>
        /// Tries to calculate a value using the RPN Calculator
        /// </summary>
        /// <param name="tokens">List of tokens in the RPN expression</param>
        /// <param name="inputvalues">List of <see cref="ItemVQT"/></param>
        /// <returns>Ouput of calculation</returns>
        private RpnOperand RpnEval(List<RpnElement> tokens, Dictionary<string, ItemVQT> inputvalues)
        {
            // Walks the tokens left to right with an operand stack: values are pushed, operators
            // and functions pop their operands and push one result, and If and Goto move the index
            // instead of pushing. Exactly one operand must remain at the end.
            Stack<RpnOperand> stack = new Stack<RpnOperand>();
            RpnOperand result = null;

            // If IfError appears anywhere in the expression, functions with bad argument counts or
            // failed arguments return an operand built from true instead of throwing, for the
            // whole evaluation and not just inside the IfError call.
            bool ignorecalcfailure = false;
            if (tokens.Any(x => x.StrValue.ToLower() == "iferror"))
                ignorecalcfailure = true;
            
            // An index loop rather than foreach, because If and Goto rewrite i to jump.
            for (int i = 0; i < tokens.Count; i++)
            {
                RpnElement token = tokens[i];
                // Null tokens are skipped without pushing anything.
                if (token.IsNull)
                    continue;

                #region switch
                switch (token.ElementType)
                {
                    case ElementType.Variable:
                        // A variable matching an input key yields that input's value, otherwise
                        // the token itself is pushed as a literal. With inputs {"x": 5}, x
                        // evaluates to the text "5"; with no inputs it keeps the token's own
                        // value.
                        result = EvalString(token.StrValue, null, inputvalues);
                        if (result == null)
                            result = new RpnOperand((RpnToken)token);

                        break;
                    case ElementType.String:

                        result = new RpnOperand((RpnToken)token);

                        break;

                    case ElementType.Identifier:

                        // Identifiers must resolve to an input: an unresolved one throws through
                        // StackError, and an input whose text is "No Value Yet" ends the whole
                        // evaluation with null.
                        result = EvalIdentifier((RpnToken)token, inputvalues);
                        if (result == null)
                        {
                            StackError(token.ToString(), "Not found");
                            return null;
                        }
                        else if (result.StrValue == "No Value Yet")
                            return null;

                        break;

                    case ElementType.OperatorMath:

                        RpnOperator op = (RpnOperator)token;

                        // The locals are named the other way round: lhs receives the top of the
                        // stack, which is the right operand, and the two are swapped back in the
                        // EvalOperator call. For 7 2 minus, the pops give lhs 2 and rhs 7, and
                        // EvalOperator computes 7 − 2 = 5.
                        RpnOperand lhs = null;
                        RpnOperand rhs = null;

                        // Need rhs first
                        if (op.IsMonadic)
                        {
                            // A one-operand operator is evaluated as 0 op x: the single value goes
                            // to lhs and rhs is 0, so after the swap a monadic minus on 3 computes
                            // 0 − 3 = −3.
                            if (stack.Count >= 1)
                            {
                                rhs = new RpnOperand(0);
                                lhs = stack.Pop();
                            }
                        }
                        else if (stack.Count >= 2)
                        {
                            lhs = stack.Pop();
                            rhs = stack.Pop();
                        }

                        // lhs stays null only when the stack held too few operands, and StackError
                        // then throws.
                        if (lhs == null)
                            StackError("operator", token.StrValue);
                        else
                            result = EvalOperator(op, rhs, lhs);

                        break;

                    case ElementType.OperatorIf:
                    case ElementType.OperatorGoto:

                        op = (RpnOperator)token;

                        // With an empty stack StackError throws before anything is popped.
                        if (stack.Count < 1)
                            StackError("operator", token.StrValue);

                        // If pops its condition and jumps to CondGoto only when the value is 0,
                        // while Goto always jumps. With CondGoto 7, i becomes 6 and the loop's
                        // increment lands on token 7.
                        if (op.OpType == OperatorType.If)
                        {
                            rhs = stack.Pop();

                            if (rhs.NumValue == 0)
                                i = op.CondGoto - 1;    // Because of the next i++
                        }
                        else
                            i = op.CondGoto - 1;    // Because of the next i++

                        // Jump tokens produce no value, so continue skips the push below.
                        continue;

                    case ElementType.Function:

                        int iArgCount;

                        RpnFunction func = (RpnFunction)token;
                        // Arguments fill the array from the last slot down, so args[0] is the
                        // earliest pushed. For Max(3, 9) the stack holds 3 then 9, giving args[0]
                        // = 3 and args[1] = 9.
                        if (stack.Count >= func.ArgCount)
                        {
                            // Pop all the arguments
                            RpnOperand[] args = new RpnOperand[func.ArgCount];
                            for (iArgCount = func.ArgCount - 1; iArgCount >= 0; iArgCount--)
                                args[iArgCount] = stack.Pop();

                            // Passed by reference so IfError and IsError can switch ignore mode
                            // off for the rest of the evaluation.
                            result = EvalFunction(func, args, inputvalues, ref ignorecalcfailure);
                        }
                        else
                            StackError("function", token.StrValue);

                        break;

                    case ElementType.Assignment:

                        // Needs both the target and the value: rhs is the value on top, lhs the
                        // target variable beneath it.
                        if (stack.Count > 1)
                        {
                            rhs = stack.Pop();
                            lhs = stack.Pop();

                            result = AssignOperator((RpnOperator)token, lhs, rhs);
                        }
                        else
                            StackError("assignment", token.StrValue);

                        break;

                    default:
                        // Nothing to do
                        break;
                }
                #endregion

                // Push result
                stack.Push(result);
            }
            // Must be left with one result
            if (stack.Count != 1)
                StackError("result", "");

            // Any count other than one throws with the missing-operator message; tokens 1 2 with
            // no operator leave two operands and fail here.
            return stack.Pop();
        }

        /// <summary>
        /// Checks the function name against the list of time based functions
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        private bool TimerRequiredFunction(string function)
        {
            // Any name containing "ping", including PingPort, needs a timer.
            if (function.ToLower().Contains("ping"))
                return true;

            // Only these six names and any name containing ping count as timer functions; the
            // listed is-functions and Alarm return false exactly as unlisted names do. Names are
            // compared lower-cased.
            switch (function.ToLower())
            {
                case "timeadjust":
                case "time":
                case "average":
                case "minimum":
                case "maximum":
                case "standarddeviation":
                    return true;
                case "isna":
                case "isnull":
                case "isblank":
                case "istext":
                case "isnontext":
                case "isnumber":
                case "isodd":
                case "iseven":
                case "islogical":
                case "alarm":
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the value of the Identifier
        /// </summary>
        /// <param name="token">Token to analyse</param>
        /// <param name="inputvalues">List of <see cref="ItemVQT"/></param>
        /// <returns></returns>
        private RpnOperand EvalIdentifier(RpnToken token, Dictionary<string, ItemVQT> inputvalues)
        {
            // Identifiers use the same lookup as variables, with no arguments.
            return EvalString(((RpnElement)token).StrValue, null, inputvalues);
        }

        /// <summary>
        /// Evaluates a string and returns it's value
        /// </summary>
        /// <param name="sOrginalstring">The string to evaluate</param>
        /// <param name="args">Function parameters</param>
        /// <param name="inputvalues">The list of Variables</param>
        /// <returns>Evaulated RPN operand</returns>
        private RpnOperand EvalString(string sOrginalstring, RpnOperand[] args, Dictionary<string, ItemVQT> inputvalues)
        {
            // Looks the name up among the inputs and converts the matching value to an operand;
            // null means no input matched. It also drives the one-shot flags, and because
            // EvalFunction routes every function name through here, a function called Quality or
            // TimeStamp sets the same flag as a variable of that name.
            RpnOperand result = null;
            // An empty name never matches and returns null at once.
            if (sOrginalstring == "")
                return null;

            bool hastocontinue = false;
            if (!hastocontinue)
            {
                // A leading @ strips the first two characters and the last one, so "@(Tag1)"
                // becomes "Tag1" before the lookup.
                if (sOrginalstring[0] == '@')
                {
                    sOrginalstring = sOrginalstring.Remove(0, 2);
                    sOrginalstring = sOrginalstring.Remove(sOrginalstring.Count() - 1, 1);
                }

                var listofargs = new List<string>();

                string inputcopy = sOrginalstring.ToString();
                string funccopy = sOrginalstring.ToString();
                int startind = 0;
                int length = 0;
                string doarray = "";
                string dorange = "";

                inputcopy = inputcopy.Replace(")", string.Empty);

                if (args != null && args.Count() > 0)
                {
                    foreach (RpnOperand op in args)
                    {
                        listofargs.Add(op.StrValue);
                    }
                }

                if (listofargs.Count() == 3)
                {
                    if (int.TryParse(listofargs[1], out startind) && int.TryParse(listofargs[2], out length))
                    {
                        dorange = listofargs[0];
                    }
                }
                else if (listofargs.Count() == 1)
                {
                    doarray = listofargs[0];
                }

                // Scans every entry and compares keys exactly, letter case included; with a null
                // dictionary nothing matches and no flag is set.
                if (inputvalues != null)
                {
                    foreach (KeyValuePair<string, ItemVQT> current in inputvalues)
                    {
                        // On a match, pending flags take priority in the order quality, timestamp,
                        // seconds since change; only the first one set is used and cleared. With
                        // no flag set, the value itself is converted.
                        if (current.Key == sOrginalstring)
                        {
                            if ((this.bQualityFlag))
                            {
                                // The numeric status code, so Quality followed by a tag yields the
                                // tag's code instead of its value.
                                result = new RpnOperand((double)current.Value.StatusCode);
                                bQualityFlag = false;
                            }
                            else if ((this.bTimeStampFlag))
                            {
                                ItemVQT c = (ItemVQT)(current.Value);
                                // Source timestamp as ticks of 100 nanoseconds.
                                result = new RpnOperand((double)c.SourceTimeStamp.Ticks);
                                this.bTimeStampFlag = false;
                            }
                            else if (this.bSecondsSinceChanged)
                            {
                                // Seconds elapsed from the source timestamp to the local clock
                                // now.
                                result = new RpnOperand((DateTime.Now - current.Value.SourceTimeStamp).TotalSeconds);
                                this.bSecondsSinceChanged = false;
                            }
                            else if (current.Value.Value == null)
                            {
                                // A null input value becomes a false operand rather than a missing
                                // one.
                                result = new RpnOperand(false);
                            }
                            else if ((current.Value.Value is bool))
                            {
                                // Booleans become 1.0 or 0.0, which the logical operators read as
                                // true and false.
                                bool bTemp = (bool)(current.Value.Value);
                                if (bTemp)
                                    result = new RpnOperand(1.0);
                                else
                                    result = new RpnOperand(0.0);
                            }
                            else
                                result = new RpnOperand(current.Value.Value.ToString());
                        }
                        else
                        {
                            // For each key that does not match, a name equal to one of the flag
                            // words sets its flag; that name itself returns null, so RpnEval
                            // pushes it as a literal and the next matching lookup consumes the
                            // flag. Quality followed by Tag1 pushes a literal, then Tag1's status
                            // code.
                            if (sOrginalstring.ToLower() == "secondssincechanged")
                            {
                                this.bSecondsSinceChanged = true;
                            }

                            if (sOrginalstring.ToLower() == "quality")
                            {
                                this.bQualityFlag = true;
                            }
                            else if (sOrginalstring.ToLower() == "timestamp")
                            {
                                this.bTimeStampFlag = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Evaluates an operator and returns the result
        /// </summary>
        /// <param name="op">The operator (e.g. + ) to evaluate</param>
        /// <param name="lhs">The left hand side of the operator</param>
        /// <param name="rhs">The right hand side of the operator</param>
        /// <returns>The result of applying the operator</returns>
        private RpnOperand EvalOperator(RpnOperator op, RpnOperand lhs, RpnOperand rhs)
        {
            // Dispatches on the operator group; any group outside the four handled here throws.
            RpnOperand result = null;

            switch (op.OpGroup)
            {
                case OperatorGroup.Math:

                    result = MathOperator(op, lhs, rhs);

                    break;

                case OperatorGroup.Bit:

                    result = BitWiseOperator(op, lhs, rhs);

                    break;

                case OperatorGroup.Comp:

                    result = CompOperator(op, lhs, rhs);
                                        
                    break;

                case OperatorGroup.Logic:

                    // This is a special Operator
                    result = LogicalOperator(op, lhs, rhs);
                    break;

                default:
                    throw new ApplicationException("Invalid operator: " + op.ToString());
            }

            return result;
        }

        /// <summary>
        /// Only a value exactly equal to 1 counts as true, so 2 AND 1 gives 0. The result is 1 or
        /// 0, and operator types other than And and Or give 0.
        /// </summary>
        private RpnOperand LogicalOperator(RpnOperator op, RpnOperand lhs, RpnOperand rhs)
        {
            bool booleanRHS, booleanLHS;
            double d = 0;

            booleanLHS = booleanRHS = false;
            if (rhs.NumValue == 1) booleanRHS = true;
            if (lhs.NumValue == 1) booleanLHS = true;

            switch (op.OpType)
            {
                case OperatorType.And:
                    if ((booleanLHS && booleanRHS)) d = 1;
                    break;
                case OperatorType.Or:
                    if ((booleanLHS || booleanRHS)) d = 1;
                    break;
                default:
                    break;
            }

            return new RpnOperand(d);
        }

        /// <summary>
        /// Evaluates a comparison operator
        /// </summary>
        /// <param name="op"></param>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns>true or false</returns>
        private RpnOperand CompOperator(RpnOperator op, RpnOperand lhs, RpnOperand rhs)
        {
            // Numbers compare numerically only when both sides are numeric; otherwise the texts
            // are compared with string.CompareTo, which is culture-sensitive. So 10 > 9 gives 1
            // for two numbers, but if either side is text, "10" sorts before "9" and the result is
            // 0.
            int compareResult = 0;

            // Are we a string or number 
            if (lhs.IsNumeric && rhs.IsNumeric)
                compareResult = lhs.NumValue.CompareTo(rhs.NumValue);
            else
                compareResult = lhs.StrValue.CompareTo(rhs.StrValue);

            // Each comparison yields 1 for true and 0 for false; an unknown type stays 0.
            double d = 0;

            switch (op.OpType)
            {
                case OperatorType.Equal:
                    if (compareResult == 0) 
                        d = 1;
                    break;

                case OperatorType.UnEqual:
                    if (compareResult != 0) 
                        d = 1;
                    break;

                case OperatorType.Greater:
                    if (compareResult > 0) 
                        d = 1;
                    break;

                case OperatorType.GreaterEqual:
                    if (compareResult >= 0) 
                        d = 1;
                    break;

                case OperatorType.Less:
                    if (compareResult < 0) 
                        d = 1;
                    break;

                case OperatorType.LessEqual:
                    if (compareResult <= 0) 
                        d = 1;
                    break;

                default:
                    break;
            }
            return new RpnOperand(d);
        }

        /// <summary>
        /// Evaluates a function and returns the result
        /// </summary>
        /// <param name="func">Function to evaluate</param>
        /// <param name="args">Argument to pass to the function</param>
        /// <param name="inputvalues">Variables in the Calculator</param>
        /// <returns>Return value of the function</returns>
        private RpnOperand EvalFunction(RpnFunction func, RpnOperand[] args, Dictionary<string, ItemVQT> inputvalues, ref bool ignorecalcfailure)
        {
            // str and d collect the result: a non-empty str is returned as text, otherwise d as a
            // number.
            string str = "";
            double d = 0.0;
            RpnOperand result;

            bool error = false;
            // A function whose name matches an input key returns that input's value and its
            // arguments are dropped; the switch below runs only when no input matched.
            result = EvalString(func.Name, args, inputvalues);

            if (result == null)
            {
                if (args.Length > 0)
                {
                    // Any failed argument makes the call an error, except for IfError and IsError,
                    // which exist to inspect failures; control then jumps straight to
                    // function_end.
                    var willcheckvalues = (from item in args where item.Failed == true select item).Any<RpnOperand>();

                    if (willcheckvalues && (func.Name.ToLower() != "iferror" && func.Name.ToLower() != "iserror"))
                    {
                        error = true;
                        goto function_end;
                    }
                }

                switch (func.Name.ToLower())
                {
                    case "alarm":

                        // True only if every argument's text is exactly "1"; with no arguments All
                        // is true, so the result is "True".
                        str = ((args.All(x => x.StrValue == "1"))).ToString();
                        break;

                    case "alarmk":
                        // A wrong count marks the error, but the block below still runs; any
                        // exception inside it is swallowed, and function_end then raises the
                        // argument error.
                        if (args.Length != 2)
                            error = true;
                        
                        try
                        {
                            var TagType = args[1].StrValue;
                            var ItemId = args[0].StrValue;

                            // Spaces are removed and case ignored, so "High High" matches
                            // highhigh; each case shows a dialog through CustomMessageBox before
                            // the result text is built.
                            switch (TagType.Replace(" ", string.Empty).ToLower())
                            {
                                case "highhigh":
                                case "hihi":
                                    CustomMessageBox.CustomShowDialog("A HighHigh event was triggerd for Alarm " + ItemId, "BEEEEEEEEP", System.Windows.Forms.MessageBoxIcon.Hand);
                                    break;
                                case "high":
                                case "hi":
                                    CustomMessageBox.CustomShowDialog("A High event was triggerd for Alarm " + ItemId, "WOOOOOOOOOO", System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    break;
                                case "low":
                                case "lo":
                                    CustomMessageBox.CustomShowDialog("A Low event was triggerd for Alarm " + ItemId, "CLAAAAAAAAANG", System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    break;
                                case "lowlow":
                                case "lolo":
                                    CustomMessageBox.CustomShowDialog("A LowLow event was triggerd for Alarm " + ItemId, "HOOOOOOONK", System.Windows.Forms.MessageBoxIcon.Hand);
                                    break;
                                default:
                                    CustomMessageBox.CustomShowDialog("A custom conditon " + TagType + " for Alarm " + ItemId, "TWEEEEEEET", System.Windows.Forms.MessageBoxIcon.Question);
                                    break;
                            }

                            // The result joins the literal Alarm, the item and the type with
                            // commas, for example "Alarm,Pump1,hi".
                            str = "Alarm," + ItemId + "," + TagType;

                        }
                        catch (Exception exc)
                        {

                        }

                        break;

                    // Holds the previous output until the new value moves by more than the band.
                    // With a previous result of "10" and band 0.5, a new 10.4 returns "10" again
                    // while 11 passes through. The first call, with no previous result, passes the
                    // value through; an unparsable previous result throws inside the try, leaving
                    // d at 0.
                    case "deadband":
                        if (args.Length != 2)
                            error = true;
                        else
                        {
                            try
                            {

                                if (_CurrentValue == null || _CurrentValue.ToString() == "")
                                {
                                   d = args[0].NumValue;
                                }
                                else
                                {
                                   var v = double.Parse(_CurrentValue);

                                    if (Math.Abs((v - args[0].NumValue)) > args[1].NumValue)
                                    {
                                       d = args[0].NumValue;
                                    }
                                    else
                                    {
                                        str = _CurrentValue;
                                    }

                                }
                            }
                            catch(Exception exc)
                            {
                            }
                        }

                        break;

                    case "cancel":
                        // Returns a fixed marker string instead of a computed value.
                        str = "EXPERTCANCELED";
                        break;

                    case "switch":
                        // Switch(selector, pairs..., default): each middle argument is key:value,
                        // or key=value when a colon split does not give exactly two parts.
                        // Switch("B", "A:1", "B:2", "0") gives "2", and an unmatched selector
                        // gives the last argument, "0".
                        var retstr = args.Last().StrValue;
                        var found = false;

                        // A null selector skips the search, so the last argument is returned.
                        if (args[0].StrValue != null)
                        {
                            str = args[0].StrValue;

                            var i = 1;
                            while (i < args.Count() - 1)
                            {
                                var inputs = args[i].StrValue.Split(':');
                                if (inputs.Count() != 2)
                                    inputs = args[i].StrValue.Split('=');

                                if (args[0].StrValue == inputs[0])
                                {
                                    found = true;
                                    str = inputs[1];
                                    break;
                                }
                                i++;
                            }
                        }

                        if (found == false) str = retstr;

                        break;
                    case "char":
                        // Returns the numeric code truncated to ushort, not a character: 65.7
                        // gives 65.
                        if (args.Length != 1) error = true;
                        else d = (ushort)args[0].NumValue;

                        break;
                    case "mid":
                        // Start is zero-based: Mid("abcdef", 1, 3) gives "bcd". A range past the
                        // end makes Substring throw rather than setting error.
                        if (args.Length != 3) error = true;
                        else
                        {
                            string sString = args[0].StrValue;
                            int iStart = (int)args[1].NumValue;
                            int iLength = (int)args[2].NumValue;

                            str = sString.Substring(iStart, iLength);
                        }
                        break;
                    case "left":
                        // Left("abcdef", 2) gives "ab".
                        if (args.Length != 2) error = true;
                        else
                        {
                            string sString = args[0].StrValue;
                            int iStart = 0;
                            int iLength = (int)args[1].NumValue;

                            str = sString.Substring(iStart, iLength);
                        }
                        break;
                    case "right":
                        if (args.Length != 2) error = true;
                        else
                        {
                            string sString = args[0].StrValue;
                            int iLength = (int)args[1].NumValue;
                            // The start is counted back from the end: Right("abcdef", 2) starts at
                            // 4 and gives "ef".
                            int iStart = sString.Length - iLength;

                            str = sString.Substring(iStart, iLength);
                        }
                        break;

                    case "concatenate":
                        // Needs at least two arguments; their texts are joined with no separator.
                        if (args.Length > 1)
                        {
                            string temp = "";
                            foreach (RpnOperand input in args)
                            {
                                temp += input.StrValue;
                            }
                            str = temp;
                        }
                        else error = true;
                        break;
                    case "lower":
                        if (args.Length != 1) error = true;

                        else
                        {
                            // Uses the current culture's casing rules, as does Upper.
                            str = args[0].StrValue.ToLower();
                        }
                        break;
                    case "upper":
                        if (args.Length != 1) error = true;

                        else
                        {
                            str = args[0].StrValue.ToUpper();
                        }
                        break;
                    case "min":
                        // Takes exactly two numbers, as does Max.
                        if (args.Length != 2) error = true;
                        else d = Math.Min(args[0].NumValue, args[1].NumValue);
                        break;
                    case "max":
                        if (args.Length != 2) error = true;
                        else d = Math.Max(args[0].NumValue, args[1].NumValue);
                        break;
                    case "trunc":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // Truncates toward zero: -2.7 gives -2.
                            d = Math.Truncate(args[0].NumValue);
                        }
                        break;
                    case "quotient":
                        if (args.Length != 2) error = true;
                        else
                        {
                            long remainder;
                            // Both values are cast to long first, so Quotient(7.9, 2) is 7 / 2 =
                            // 3; a zero divisor throws DivideByZeroException from Math.DivRem.
                            d = Math.DivRem((long)args[0].NumValue, (long)args[1].NumValue, out remainder);
                        }
                        break;
                    case "mod":
                        if (args.Length != 2) error = true;
                        else
                        {
                            // Returns the modulus i.e. the remainder
                            d = (args[0].NumValue % args[1].NumValue);

                        }
                        break;
                    case "log":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // Math.Log with one argument is the natural logarithm, the same result
                            // as Ln.
                            d = Math.Log(args[0].NumValue);
                        }
                        break;
                    case "log10":
                        if (args.Length != 1) error = true;
                        else
                        {
                            d = Math.Log10(args[0].NumValue);
                        }
                        break;
                    case "sin":
                        if (args.Length != 1) error = true;
                        else
                        {
                            d = Math.Sin(args[0].NumValue);
                            // Rounding to 10 decimals removes tiny residues, so Sin(pi()) gives 0
                            // instead of about 1.2e-16.
                            d = Math.Round(d, 10);
                        }
                        break;
                    case "cos":
                        if (args.Length != 1) error = true;
                        else
                        {
                            d = Math.Cos(args[0].NumValue);
                            d = Math.Round(d, 10);
                        }
                        break;
                    case "tan":
                        if (args.Length != 1) error = true;
                        else
                        {
                            d = Math.Tan(args[0].NumValue);
                            d = Math.Round(d, 10);
                        }
                        break;
                    case "pi":
                        // Takes no arguments.
                        if (args.Length != 0) error = true;
                        else
                        {
                            d = Math.PI;
                        }
                        break;

                    case "useuaquality":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // This is to tell the underlying item that it's quality flags where already set in the comms layer i.e. good, bad, uncertain.
                            // set the quality to the Name
                            str = args[0].StrValue;
                            // Passes its argument through unchanged and turns on the UA path, so
                            // CalculateRPN(inputs, type) returns the UA quality together with the
                            // timestamp.
                            UseUAQuality = true;
                        }
                        break;
                    case "timestamp":
                        if (args.Length != 4) error = true;
                        else
                        {
                            str = args[0].StrValue;
                            // Returns the first argument and stores hours, minutes and seconds as
                            // the shift CalculateRPN(inputs, type) adds to the timestamp.
                            ChangeTime = new TimeSpan((int)args[1].NumValue, (int)args[2].NumValue, (int)args[3].NumValue);
                        }
                        break;
                    case "quality":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // set the quality to the Name
                            str = args[0].StrValue;
                            // Returns its argument, which CalculateRPN(inputs, type) then parses
                            // as the quality; Quality(0) gives code 0, mapped to Bad unless
                            // UseUAQuality was also called.
                            ChangeQuality = true;
                        }
                        break;

                    case "roundup":
                    case "ceiling":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // Rounds up, so -2.5 gives -2.
                            d = Math.Ceiling(args[0].NumValue);
                        }
                        break;
                    case "rounddown":
                    case "floor":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // Rounds down, so -2.5 gives -3.
                            d = Math.Floor(args[0].NumValue);
                        }
                        break;
                    case "abs":
                        if (args.Length != 1) error = true;
                        else
                        {
                            d = Math.Abs(args[0].NumValue);
                        }
                        break;
                    case "power":
                        if (args.Length != 2) error = true;
                        else
                        {
                            d = Math.Pow(args[0].NumValue, args[1].NumValue);
                        }
                        break;
                    case "degrees":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // Degrees(pi()) gives 180.
                            d = (args[0].NumValue) * (180 / Math.PI);
                        }
                        break;
                    case "radians":
                        if (args.Length != 1) error = true;
                        else
                        {
                            d = (args[0].NumValue) * (Math.PI / 180);
                        }
                        break;
                    case "exp":
                        if (args.Length != 1) error = true;
                        else
                        {
                            d = Math.Exp(args[0].NumValue);
                        }
                        break;
                    case "int":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // The cast truncates toward zero, so Int(-2.7) gives -2, the same as
                            // Trunc.
                            d = (int)args[0].NumValue;
                        }
                        break;
                    case "ln":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // Ln(x) gives the same value as Log(x).
                            d = Math.Log(args[0].NumValue, Math.E);
                        }
                        break;
                    case "sign":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // Yields -1, 0 or 1.
                            d = Math.Sign(args[0].NumValue);
                        }
                        break;
                    case "sqrt":
                        if (args.Length != 1) error = true;
                        else
                        {
                            // A negative input yields NaN.
                            d = Math.Sqrt(args[0].NumValue);
                        }
                        break;
                    case "random":
                        // Three arguments ignore the first and include the upper bound: Random(x,
                        // 1, 6) gives 1 to 6. Two arguments exclude it: Random(1, 6) gives 1 to 5.
                        // Four or more use the first two like the two-argument form.
                        if (args.Length < 2) error = true;
                        else
                        {
                            if (args.Length == 3)
                            {
                                d = rdn.Next((int)args[1].NumValue, (int)args[2].NumValue + 1);
                            }
                            else
                            {
                                d = rdn.Next((int)args[0].NumValue, (int)args[1].NumValue);
                            }
                        }
                        break;
                    case "randomdb":
                        // With two arguments a uniform double from the first value up to but not
                        // including the second; any other count ignores the arguments and gives a
                        // value from 0 to below 1.
                        if (args.Length == 2)
                        {
                            d = (args[0].NumValue) + rdn.NextDouble() * (args[1].NumValue - args[0].NumValue);
                        }
                        else
                        {
                            d = rdn.NextDouble();
                        }
                        break;
                    case "array":
                        if (args.Length != 2) error = true;
                        else
                        {
                            // Splits on the current culture's list separator, a comma in many
                            // cultures. With a comma, Array("a,b,c", 1) gives "b"; an index of 3
                            // or more, or a non-numeric index, is an error.
                            string delimiter = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                            string[] arr = args[0].StrValue.Split(new string[] { delimiter }, StringSplitOptions.None);

                            if (!args[1].IsNumeric || arr.Count() <= args[1].NumValue)
                                error = true;
                            else
                                str = arr[(int)args[1].NumValue];
                        }
                        break;
                    case "ramp":
                        if (args.Length != 4) error = true;
                        else
                        {
                            // Ramp(period, start, end, step) builds a formula that advances from
                            // start by step once per period in milliseconds and wraps after
                            // ceil((end − start) / step) steps. Ramp(1000, 0, 10, 2) has 5 steps
                            // and cycles 0, 2, 4, 6, 8, changing once a second.
                            int _ramp = (int)args[0].NumValue;
                            int _startpoint = (int)args[1].NumValue;
                            int _endpoint = (int)args[2].NumValue;
                            int _diff = (int)args[3].NumValue;

                            // Placeholders are {0} start, {1} end, {2} period and {3} step;
                            // Quotient of time("total") by the period counts whole periods
                            // elapsed.
                            string expr = string.Format("{0} + ({3} * MOD(Quotient(time(\"total\"),{2}), ABS(Ceiling(({1} - {0}) / {3}))))",
                                _startpoint,
                                _endpoint,
                                _ramp,
                                _diff);

                            ITokeniser tokeniser = new MathParser();
                            List<string> inputs = new List<string>();

                            var listoftoken = Parser.ParseExpression(tokeniser, expr, inputs);
                            RpnElement[] Arr = new RpnElement[listoftoken.Count];
                            listoftoken.CopyTo(Arr);

                            // The generated tokens are evaluated on their own; the instance's
                            // Tokens keep the expression parsed in the constructor.
                            RpnOperand d2 = RpnEval(Arr.ToList(), null);

                            // Only the numeric part of the nested result is kept.
                            d = d2.NumValue;
                        }
                        break;

                    case "if":
                        if (args.Length != 3) error = true;
                        else
                        {
                            // A null condition selects the third argument.
                            if (args[0].StrValue == null)
                            {
                                str = args[2].StrValue;
                                break;
                            }

                            string Testvalue = args[0].StrValue.ToLower();

                            bool DidPass = true;

                            Testvalue = Testvalue.Trim();

                            // The condition is text, trimmed and lower-cased, and only "0" and
                            // "false" count as false; anything else is true, so If("0.0", a, b)
                            // and If("", a, b) both give a.
                            if (Testvalue == "0" || Testvalue == "false")
                                DidPass = false;

                            if (DidPass)
                                str = args[1].StrValue;
                            else
                                str = args[2].StrValue;
                        }
                        break;
                    case "timeadjust":
                        if (args.Length == 2)
                        {
                            // Two arguments take a TimeSpan text such as "01:30:00", four take
                            // hours, minutes and seconds. The sum is formatted with the current
                            // culture's default pattern, so TimeAdjust(t, 1, 30, 0) gives t plus
                            // 90 minutes as text. Unparsable text throws rather than setting
                            // error.
                            TimeSpan ts = TimeSpan.Parse(args[1].StrValue);
                            DateTime tok = DateTime.Parse(args[0].StrValue) + ts;
                            str = tok.ToString();
                        }
                        else if (args.Length == 4)
                        {
                            TimeSpan ts = new TimeSpan((int)args[1].NumValue, (int)args[2].NumValue, (int)args[3].NumValue);
                            DateTime tok = DateTime.Parse(args[0].StrValue) + ts;
                            str = tok.ToString();
                        }
                        else error = true;
                        break;
                    // With one argument, "ticks" and "total" give numbers and any other text is
                    // used as a format pattern such as "HH:mm"; with two, the first is parsed and
                    // formatted with the second; with none or more than two, the current time's
                    // default text.
                    case "time":
                        if (args.Length == 1)
                        {
                            if (args[0].StrValue.ToLower() == "ticks")
                            {
                                DateTime t = DateTime.Now;
                                d = t.Ticks;
                            }
                            else if (args[0].StrValue.ToLower() == "total")
                            {
                                DateTime t = DateTime.Now;
                                // Ticks divided by 10,000, that is milliseconds from DateTime's
                                // zero point; Ramp, Sine, Cosine, User and DateTime rely on this
                                // as their clock.
                                d = TimeSpan.FromTicks(t.Ticks).TotalMilliseconds;
                            }
                            else
                            {
                                DateTime t = DateTime.Now;
                                str = t.ToString(args[0].StrValue);
                            }
                        }
                        else if (args.Length == 2)
                        {
                            str = Convert.ToDateTime(args[0].StrValue).ToString(args[1].StrValue);
                        }
                        else
                        {
                            DateTime t = DateTime.Now;
                            str = t.ToString();
                        }

                        break;
                    // The same forms as Time, converted to UTC; in the two-argument form a parsed
                    // time without a kind is treated as local before conversion.
                    case "timeutc":
                        if (args.Length == 1)
                        {
                            if (args[0].StrValue.ToLower() == "ticks")
                            {
                                DateTime t = DateTime.Now;
                                t = t.ToUniversalTime();
                                d = t.Ticks;
                            }
                            else if (args[0].StrValue.ToLower() == "total")
                            {
                                DateTime t = DateTime.Now;
                                t = t.ToUniversalTime();
                                d = TimeSpan.FromTicks(t.Ticks).TotalMilliseconds;
                            }
                            else
                            {
                                DateTime t = DateTime.Now;
                                t = t.ToUniversalTime();
                                str = t.ToString(args[0].StrValue);
                            }
                        }
                        else if (args.Length == 2)
                        {
                            DateTime t = Convert.ToDateTime(args[0].StrValue).ToUniversalTime();
                            str = t.ToString(args[1].StrValue);
                        }
                        else
                        {
                            DateTime t = DateTime.Now;
                            t = t.ToUniversalTime();
                            str = t.ToString();
                        }

                        break;
                    // The same forms as Time; the clock is already local, so only the no-argument
                    // form calls ToLocalTime.
                    case "timelocal":
                        if (args.Length == 1)
                        {
                            if (args[0].StrValue.ToLower() == "ticks")
                            {
                                DateTime t = DateTime.Now;
                                d = t.Ticks;
                            }
                            else if (args[0].StrValue.ToLower() == "total")
                            {
                                DateTime t = DateTime.Now;
                                d = TimeSpan.FromTicks(t.Ticks).TotalMilliseconds;
                            }
                            else
                            {
                                DateTime t = DateTime.Now;
                                str = t.ToString(args[0].StrValue);
                            }
                        }
                        else if (args.Length == 2)
                        {
                            str = Convert.ToDateTime(args[0].StrValue).ToString(args[1].StrValue);
                        }
                        else
                        {
                            DateTime t = DateTime.Now;
                            t = t.ToLocalTime();
                            str = t.ToString();
                        }

                        break;
                    case "ping":
                        if (args.Length != 1) error = true;
                        else
                        {
                            try
                            {
                                string errors = "";
                                // A successful reply returns the round trip in milliseconds plus
                                // 1, so even a 0 ms reply stays above 0; no reply or an
                                // unsuccessful status gives -1, and an exception returns a message
                                // string instead of a number.
                                PingReply pingreply = EComputer.Ping(args[0].StrValue, ref errors);
                                if (pingreply != null && pingreply.Status == IPStatus.Success)
                                    d = pingreply.RoundtripTime + 1;
                                else
                                    d = -1.0;
                            }
                            catch (Exception)
                            {
                                str = "OPC Expert was not able to ping the computer.";
                            }

                        }
                        break;

                    // PingPort(host, port) returns the CheckPort result plus 1 when the port is
                    // available, 0 when the returned message begins with the fixed 28-character
                    // text compared below, and -1 otherwise. A shorter message makes Substring
                    // throw, which the inner catch also turns into -1.
                    case "pingport":
                        if (args.Length != 2) error = true;
                        else
                        {
                            try
                            {
                                var computer = args[0].StrValue;
                                var port = (int)args[1].NumValue;

                                double pingReply = -1;

                                try
                                {
                                    string returnstring = "";

                                    EComputer ecomputer = new EComputer(null, computer);
                                    // See if the target computer is pingable
                                    bool portavailable = false;
                                    int check = ecomputer.CheckPort(port, 10000, ref returnstring, out portavailable);
                            
                                    if (portavailable)
                                        pingReply = (double) (check + 1);
                                    else if (returnstring != "" && returnstring.Substring(0, 28) == "OPC Expert was able to reach")
                                        pingReply = 0;
                                    else
                                        pingReply = -1;
                                }
                                catch(Exception exc)
                                {
                                    pingReply = -1;
                                }

                                d = pingReply;
                            }
                            catch (Exception exc)
                            {
                                d = -1.0;
                            }

                        }
                        break;

                    // Builds a tree from Snapshot, turns its nodes into XML with CreateXmlElement
                    // and returns the document text; any exception returns a fixed message string
                    // instead.
                    case "snapshot":
                        if (args.Length != 1) error = true;
                        else
                        {
                            try
                            {
                                Snapshot snap = new Snapshot(args[0].StrValue);
                                var computer = snap.GetSnapShot();
                                System.Windows.Forms.TreeView _tvcomputerhealth = new System.Windows.Forms.TreeView();
                                _tvcomputerhealth.Nodes.Add(computer);

                                XElement _root = new XElement("root", CreateXmlElement(_tvcomputerhealth.Nodes).ToString());
                                XDocument _doc = new XDocument(_root);
                                
                                str = _doc.ToString();
                            }
                            catch (Exception)
                            {
                                str = " OPC Expert was not able to ping the computer.";
                            }
                        }
                        break;

                    // User(list...) returns one of its arguments as text. A numeric first argument
                    // is a period in milliseconds and is left out of the list, which is then
                    // cycled in order; otherwise an entry is chosen at random.
                    case "user":
                        {
                            if (args.Length < 1)
                            {
                                error = true;
                                break;
                            }

                            string sList = "";

                            for (int k = (args[0].IsNumeric ? 1 : 0);
                                k < args.Count(); k++)
                            {
                                sList += args[k].StrValue;
                                if (k + 1 < args.Count())
                                    sList += ",";
                            }

                            string sListCount;
                            if (args[0].IsNumeric)
                            {
                                // Reuses the Ramp formula with start 0, end equal to the number of
                                // listed items and step 1. User(1000, "x", "y", "z") lists
                                // "x,y,z", yields MOD(n, 3) for whole seconds n, and so cycles x,
                                // y, z once a second.
                                sListCount = string.Format("{0} + ({3} * MOD(Quotient(time(\"total\"),{2}), ABS(Ceiling(({1} - {0}) / {3}))))",
                                    0,
                                    args.Count() - 1,
                                    (int)args[0].NumValue,
                                    1);
                            }
                            else
                            {
                                // Random(0, count) excludes count, so User("x", "y") picks index 0
                                // or 1.
                                sListCount = string.Format("Random({0},{1})",
                                    0,
                                    args.Count());
                            }

                            // Combines the comma-joined list and the index formula into one Array
                            // call.
                            string expr = string.Format("Array(\"{0}\", {1})",
                                sList,
                                sListCount);

                            ITokeniser tokeniser = new MathParser();
                            List<string> inputs = new List<string>();

                            var listoftoken = Parser.ParseExpression(tokeniser, expr, inputs);
                            RpnElement[] Arr = new RpnElement[listoftoken.Count];
                            listoftoken.CopyTo(Arr);
                            // As with Ramp, the generated expression is evaluated on its own.
                            var test = RpnEval(Arr.ToList(), null);
                            str = test.StrValue;

                            break;
                        }

                    case "sine":
                        if (args.Length < 4)
                            error = true;
                        else
                        {
                            int _datum = (int)args[0].NumValue;
                            int _min = (int)args[1].NumValue;
                            int _max = (int)args[2].NumValue;
                            int _interval = (int)args[3].NumValue;
                            int _startnum = (args.Length > 4) ? (int)args[4].NumValue : 0;


                            // Sine(step, min, max, period[, offset]) gives offset + (min + max) /
                            // 2 + ((max − min) / 2) × sin(phase), where the phase is the time
                            // within the period, floored to whole steps and scaled to a full turn.
                            // With step 250, min 0, max 10 and period 4000, at 1000 ms into the
                            // cycle the phase is a quarter turn and the value is 5 + 5 × 1 = 10.
                            string sine = string.Format("{4} + ({0} + {1}) / 2 + ((({1} - {0}) / 2) * sin((Floor((MOD(time(\"total\"), {3})) / {2}) * {2}) * 2 * pi() / {3}))",
                                _min,
                                _max,
                                _datum,
                                _interval,
                                _startnum);

                            ITokeniser tokeniser2 = new MathParser();
                            List<string> inputs2 = new List<string>();

                            var listoftoken2 = Parser.ParseExpression(tokeniser2, sine, inputs2);
                            RpnElement[] Arr2 = new RpnElement[listoftoken2.Count];
                            listoftoken2.CopyTo(Arr2);

                            // As with Ramp, the generated expression is evaluated on its own.
                            d = RpnEval(Arr2.ToList(), null).NumValue;
                        }

                        break;

                    case "cosine":
                        if (args.Length < 4)
                            error = true;
                        else
                        {
                            int _datum = (int)args[0].NumValue;
                            int _min = (int)args[1].NumValue;
                            int _max = (int)args[2].NumValue;
                            int _interval = (int)args[3].NumValue;
                            int _startnum = (args.Length > 4) ? (int)args[4].NumValue : 0;


                            // Same as Sine with cos, so the cycle starts at its peak: the same
                            // arguments give 10 at 0 ms and 5 at 1000 ms.
                            string cosine = string.Format("{4} + ({0} + {1}) / 2 + ((({1} - {0}) / 2) * cos((Floor((MOD(time(\"total\"), {3})) / {2}) * {2}) * 2 * pi() / {3}))",
                                _min,
                                _max,
                                _datum,
                                _interval,
                                _startnum);

                            ITokeniser tokeniser2 = new MathParser();
                            List<string> inputs2 = new List<string>();

                            var listoftoken2 = Parser.ParseExpression(tokeniser2, cosine, inputs2);
                            RpnElement[] Arr2 = new RpnElement[listoftoken2.Count];
                            listoftoken2.CopyTo(Arr2);

                            // As with Ramp, the generated expression is evaluated on its own.
                            d = RpnEval(Arr2.ToList(), null).NumValue;

                        }

                        break;

                    case "datetime":
                        if (args.Length < 2) error = true;
                        else
                        {

                            // Unit sizes in TimeSpan ticks of 100 ns: 10,000 per millisecond,
                            // 10,000,000 per second, 600,000,000 per minute, 36,000,000,000 per
                            // hour and 864,000,000,000 per day; an unknown unit falls back to
                            // seconds.
                            long timespanspecified = 0;

                            switch (args[0].StrValue.ToLower())
                            {
                                case "millisecond":
                                case "milliseconds":
                                    timespanspecified = 10000;
                                    break;
                                case "minute":
                                case "minutes":
                                    timespanspecified = 600000000;
                                    break;
                                case "hour":
                                case "hours":
                                    timespanspecified = 36000000000;
                                    break;
                                case "day":
                                case "days":
                                    timespanspecified = 864000000000;
                                    break;
                                case "second":
                                case "seconds":
                                default:
                                    timespanspecified = 10000000;
                                    break;

                            }

                            // The second argument becomes the Ramp period; a third that parses as
                            // a date sets the start in ticks, otherwise it multiplies the step.
                            // DateTime("minutes", 1000, 2) builds Ramp(1000, 0, long.MaxValue,
                            // 1200000000).
                            int time = (int)args[1].NumValue;
                            int ramp = 1;
                            long startpoint = 0;
                            if (args.Length > 2)
                            {
                                if ((args[2].IsString) && DateTime.TryParse(args[2].StrValue, out DateTime dts))
                                {
                                    startpoint = dts.Ticks;
                                }
                                else
                                {
                                    ramp = (int)args[2].NumValue;
                                }

                            }

                            string expr = string.Format("Ramp({0},{1},{2},{3})",
                                                        time,
                                                        startpoint,
                                                        long.MaxValue,
                                                        (timespanspecified * ramp));

                            ITokeniser tokeniser2 = new MathParser();
                            List<string> inputs2 = new List<string>();

                            var listoftoken2 = Parser.ParseExpression(tokeniser2, expr, inputs2);
                            RpnElement[] Arr2 = new RpnElement[listoftoken2.Count];
                            listoftoken2.CopyTo(Arr2);

                            // As with Ramp, the generated expression is evaluated on its own.
                            d = RpnEval(Arr2.ToList(), null).NumValue;
                        }
                        break;
                    case "calc":
                    case "item":
                    case "alias":

                        // One argument returns its text, two return the second as a number; zero
                        // or more than two is an error.
                        if (args.Length == 0 || args.Length > 2)
                        {
                            error = true;
                            break;
                        }

                        if (args.Length == 2)
                            d = args[1].NumValue;
                        else
                            str = args[0].StrValue;
                        break;
                    case "datetimeparse":
                        // Returns ticks. With a second argument, ParseExact uses it as the pattern
                        // under the current culture; otherwise Parse. Unparsable text throws
                        // FormatException rather than setting error.
                        if (args.Length == 0)
                        {
                            error = true;
                            break;
                        }

                        string sTime = args[0].StrValue;
                        string format = "";
                        DateTime outTime = new DateTime();

                        if (args.Length > 1)
                        {
                            format = args[1].StrValue;
                            outTime = DateTime.ParseExact(sTime, format, null);
                            d = outTime.Ticks;
                        }
                        else
                        {
                            outTime = DateTime.Parse(sTime);
                            d = outTime.Ticks;
                        }
                        break;
                    case "datetimetostring":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        // The number is read as ticks and formatted with the default pattern, so
                        // DateTimeToString(DateTimeParse(t)) turns a parsed time back into text.
                        DateTime outstring = new DateTime((long)args[0].NumValue);
                        str = outstring.ToString();

                        break;

                    // Average(value, samplePeriod, updatePeriod, rolling) keeps samplePeriod /
                    // updatePeriod samples, both in seconds. The fourth argument goes through
                    // bool.Parse, so only the texts true or false, in any case, are accepted.
                    case "average":

                        if (args.Length != 4)
                        {
                            error = true;
                            break;
                        }

                        if (_RawValues == null)
                            _RawValues = new Queue<double>();

                        // Read SampleDuration & UpdateDuration
                        var SamplePeriod = (int)args[1].NumValue;
                        var UpdatePeriod = (int)args[2].NumValue;
                        var isRolling = bool.Parse(args[3].StrValue);

                        // Calculate the number on items in the queue
                        var TimespanSamplePeriod = new TimeSpan(0, 0, SamplePeriod);
                        // Truncated to a whole count: 60 / 5 keeps 12 samples, 10 / 3 keeps 3.
                        var QueueCount = TimespanSamplePeriod.TotalSeconds / UpdatePeriod;
                        int intQueueCount = (int)QueueCount;

                        // Add the latest value to the queue(Removing all old ones)
                        _RawValues.Enqueue(args[0].NumValue);
                        // Only one old sample is dropped per call, so a queue holding more than
                        // the window shrinks by at most one each time.
                        if (_RawValues.Count() > intQueueCount)
                            _RawValues.Dequeue();

                        // Average from the observed
                        if (isRolling)
                        {
                            // Rolling mode returns the mean of whatever the queue holds,
                            // recomputed on every call.
                            str = _RawValues.Average().ToString();
                        }

                        // Average from the calculated and cached
                        else
                        {
                            // Non-rolling mode returns null text on the very first call; after
                            // that it recomputes only once the sample period has passed and
                            // returns the cached _LastValue in between.
                            if (_LastCalled == new DateTime())
                            {
                                _LastCalled = DateTime.Now;
                                str = null;
                            }

                            // Check Last called update and decide if need to re calculate
                            else if ((DateTime.Now - _LastCalled).TotalSeconds >= (int)args[1].NumValue)
                            {
                                // The recompute interval is args[1], the sample period in seconds.
                                _LastCalled = DateTime.Now;
                                str = _RawValues.Average().ToString();
                                _LastValue = str;
                            }
                            else
                            {
                                str = _LastValue;
                            }
                        }

                        break;
                    // Same windowing, caching and first-call null as Average, returning the
                    // smallest sample; Minimum(x, 60, 10, "true") keeps 6 samples.
                    case "minimum":
                        if (args.Length != 4)
                        {
                            error = true;
                            break;
                        }

                        if (_RawValues == null)
                            _RawValues = new Queue<double>();

                        // Read SampleDuration & UpdateDuration
                        var Duration = (int)args[1].NumValue;
                        var UpdateDuration = (int)args[2].NumValue;
                        var bRolling = bool.Parse(args[3].StrValue);

                        // Calculate the number on items in the queue
                        var TSDuration = new TimeSpan(0, 0, Duration);
                        var QueueCountDuration = TSDuration.TotalSeconds / UpdateDuration;
                        int intQDur = (int)QueueCountDuration;

                        // Add the latest value to the queue(Removing all old ones)
                        _RawValues.Enqueue(args[0].NumValue);
                        if (_RawValues.Count() > intQDur)
                            _RawValues.Dequeue();

                        // Minimum from the observed
                        if (bRolling)
                        {
                            str = _RawValues.Min().ToString();
                        }

                        // Minimum from the calculated and cached
                        else
                        {
                            if (_LastCalled == new DateTime())
                            {
                                _LastCalled = DateTime.Now;
                                str = null;
                            }

                            // Check Last called update and decide if need to re calculate
                            else if ((DateTime.Now - _LastCalled).TotalSeconds >= (int)args[1].NumValue)
                            {
                                _LastCalled = DateTime.Now;
                                str = _RawValues.Min().ToString();
                                _LastValue = str;
                            }
                            else
                            {
                                str = _LastValue;
                            }
                        }
                        break;
                    // Mirrors Minimum with the largest sample; the value is taken as a double
                    // before it is queued.
                    case "maximum":
                        if (args.Length != 4)
                        {
                            error = true;
                            break;
                        }

                        if (_RawValues == null)
                            _RawValues = new Queue<double>();

                        // Read SampleDuration & UpdateDuration
                        var Duration2 = (int)args[1].NumValue;
                        var UpdateDuration2 = (int)args[2].NumValue;
                        var bRolling2 = bool.Parse(args[3].StrValue);

                        // Calculate the number on items in the queue
                        var TSDuration2 = new TimeSpan(0, 0, Duration2);
                        var QueueCountDuration2 = TSDuration2.TotalSeconds / UpdateDuration2;
                        int intQC = (int)QueueCountDuration2;

                        // Add the latest value to the queue(Removing all old ones)
                        var value2 = (double)args[0].NumValue;

                        _RawValues.Enqueue(value2);
                        if (_RawValues.Count() > intQC)
                            _RawValues.Dequeue();

                        // Maximum from the observed
                        if (bRolling2)
                        {
                            str = _RawValues.Max().ToString();
                        }

                        // Maximum from the calculated and cached
                        else
                        {
                            if (_LastCalled == new DateTime())
                            {
                                _LastCalled = DateTime.Now;
                                str = null;
                            }

                            // Check Last called update and decide if need to re calculate
                            else if ((DateTime.Now - _LastCalled).TotalSeconds >= (int)args[1].NumValue)
                            {
                                _LastCalled = DateTime.Now;
                                str = _RawValues.Max().ToString();
                                _LastValue = str;
                            }
                            else
                            {
                                str = _LastValue;
                            }
                        }
                        break;
                    // Same window as Average, returning the population standard deviation, which
                    // divides by the sample count. For samples 2 and 4 the mean is 3, the squared
                    // deviations are 1 and 1, and the result is 1.
                    case "standarddeviation":

                        if (args.Length != 4)
                        {
                            error = true;
                            break;
                        }

                        if (_RawValues == null)
                            _RawValues = new Queue<double>();

                        // Read SampleDuration & UpdateDuration
                        var Duration3 = (int)args[1].NumValue;
                        var UpdateDuration3 = (int)args[2].NumValue;
                        var bRolling3 = bool.Parse(args[3].StrValue);
                        
                        // Calculate the number on items in the queue
                        var TSDuration3 = new TimeSpan(0, 0, Duration3);
                        var QueueCountDuration3 = TSDuration3.TotalSeconds / UpdateDuration3;
                        int intQC2 = (int)QueueCountDuration3;

                        // Add the latest value to the queue(Removing all old ones)
                        _RawValues.Enqueue(args[0].NumValue);
                        if (_RawValues.Count() > intQC2)
                            _RawValues.Dequeue();

                        // Standard deviation from the observed
                        if (bRolling3)
                        {
                            var avg = _RawValues.Average();
                            str =
                            Math.Sqrt(_RawValues.Average(v => Math.Pow(v - avg, 2))).ToString();
                        }

                        // Standard deviation from the calculated and cached
                        else
                        {
                            if (_LastCalled == new DateTime())
                            {
                                _LastCalled = DateTime.Now;
                                str = null;
                            }

                            // Check Last called update and decide if need to re calculate
                            else if ((DateTime.Now - _LastCalled).TotalSeconds >= (int)args[1].NumValue)
                            {
                                _LastCalled = DateTime.Now;
                                var avg = _RawValues.Average();
                                str = Math.Sqrt(_RawValues.Average(v => Math.Pow(v - avg, 2))).ToString();
                                _LastValue = str;
                            }
                            else
                            {
                                str = _LastValue;
                            }
                        }
                        break;
                    // IfNull(value, fallback) returns fallback when value is null, null text or
                    // NaN, otherwise value, keeping numbers numeric. A third argument is accepted
                    // but not read.
                    case "ifnull":
                        if (args.Length != 2 && args.Length != 3)
                        {
                            error = true;
                            break;
                        }

                        bool isNull = false;

                        // NaN is detected with Equals, which, unlike ==, returns true for NaN
                        // against NaN.
                        if (args[0].IsNull)
                            isNull = true;
                        else if (args[0].IsString && args[0].StrValue == null)
                            isNull = true;
                        else if (args[0].IsNumeric && (double.NaN).Equals(args[0].NumValue))
                            isNull = true;

                        if (isNull)
                            if (args[1].IsNumeric)
                                d = args[1].NumValue;
                            else
                                str = args[1].StrValue;
                        else
                            if (args[0].IsNumeric)
                            d = args[0].NumValue;
                        else
                            str = args[0].StrValue;

                        break;
                    // IfError(value, fallback) returns the first argument unless it failed, then
                    // the second; failed arguments get here because of the exemption above. A
                    // wrong count clears ignorecalcfailure so function_end throws instead of
                    // swallowing.
                    case "iferror":
                        if (args.Length != 2)
                        {
                            error = true;
                            ignorecalcfailure = false;
                            break;
                        }

                        // Check each argument incase both return failed;
                        if (args[0].Failed && args[1].Failed)
                        {
                            // When both arguments failed, this throws whatever the ignore setting.
                            error = true;
                            ignorecalcfailure = false;
                            throw new ApplicationException("Both arguments of the IfError function Failed: " +
                                                                   func.Name + " (" + args.Length.ToString() + ")");
                        }

                        if (args[0].Failed)
                        {
                            if (args[1].IsNumeric)
                                d = args[1].NumValue;
                            else
                                str = args[1].StrValue;
                        }
                        else
                        {
                            if (args[0].IsNumeric)
                                d = args[0].NumValue;
                            else
                                str = args[0].StrValue;
                        }

                        break;
                    case "iserr":
                    case "iserror":
                        // IsError(x) gives "True" when its argument failed; because of the
                        // exemption above, such a failure does not raise.
                        if (args.Length != 1)
                        {
                            error = true;
                            ignorecalcfailure = false;
                            break;
                        }

                        if (args.Length != 0 && args.Any<RpnOperand>(z => z.Failed))
                            str = "True";
                        else
                            str = "False";

                        break;
                    // Null, null text or NaN gives "True"; everything else "False".
                    case "isna":
                    case "isnull":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        bool isNav = false;

                        if (args[0].IsNull)
                            isNav = true;
                        else if (args[0].IsString && args[0].StrValue == null)
                            isNav = true;
                        else if (args[0].IsNumeric && (double.NaN).Equals(args[0].NumValue))
                            isNav = true;

                        if (isNav)
                            str = "True";
                        else
                            str = "False";

                        break;
                    // Like IsNull, except that empty or whitespace-only text also counts as blank.
                    case "isblank":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        bool isBlank = false;

                        if (args[0].IsNull)
                            isBlank = true;
                        else if (args[0].IsString && string.IsNullOrWhiteSpace(args[0].StrValue))
                            isBlank = true;
                        else if (args[0].IsNumeric && (double.NaN).Equals(args[0].NumValue))
                            isBlank = true;

                        if (isBlank)
                            str = "True";
                        else
                            str = "False";

                        break;
                    // Only non-blank text counts as text; numbers and whitespace give "False".
                    case "istext":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        bool isText = false;

                        if (args[0].IsString && !string.IsNullOrWhiteSpace(args[0].StrValue))
                            isText = true;

                        if (isText)
                            str = "True";
                        else
                            str = "False";

                        break;
                    // Gives the exact opposite of IsText.
                    case "isnontext":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        bool isNonText = true;

                        if (args[0].IsString && !string.IsNullOrWhiteSpace(args[0].StrValue))
                            isNonText = false;

                        if (isNonText)
                            str = "True";
                        else
                            str = "False";


                        break;
                    // Text counts if double.TryParse accepts it under the current culture, numbers
                    // count unless NaN: "3.5" and 7 give "True", "abc" gives "False".
                    case "isnumber":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        bool isNumber = false;

                        double num;
                        if (args[0].IsString && double.TryParse(args[0].StrValue, out num))
                            isNumber = true;

                        else if (args[0].IsNumeric && !(double.NaN).Equals(args[0].NumValue))
                            isNumber = true;


                        if (isNumber)
                            str = "True";
                        else
                            str = "False";

                        break;
                    // Text is parsed, unparsable text becoming 0, and NaN or infinity leave dnum
                    // at 0. Any non-zero remainder counts, so 3 and 2.5 both give "True" while
                    // "abc" gives "False".
                    case "isodd":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        double dnum = 0;

                        if (args[0].IsString)
                            double.TryParse(args[0].StrValue, out dnum);
                        else if (args[0].IsNumeric && !(double.NaN).Equals(args[0].NumValue) && !(double.IsInfinity(args[0].NumValue)))
                            dnum = args[0].NumValue;

                        if ((dnum % 2) != 0)
                            str = "True";
                        else
                            str = "False";

                        break;
                    // The default here is 1, so NaN, infinity and other non-text values give
                    // "False", while unparsable text is set to 0 by TryParse and gives "True"; 4
                    // gives "True" and 2.5 "False".
                    case "iseven":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        double dnum2 = 1;

                        if (args[0].IsString)
                            double.TryParse(args[0].StrValue, out dnum2);
                        else if (args[0].IsNumeric && !(double.NaN).Equals(args[0].NumValue) && !(double.IsInfinity(args[0].NumValue)))
                            dnum2 = args[0].NumValue;

                        if ((dnum2 % 2) == 0)
                            str = "True";
                        else
                            str = "False";

                        break;
                    case "islogical":
                        if (args.Length != 1)
                        {
                            error = true;
                            break;
                        }

                        bool isLog = false;

                        // Only the texts true and false, in any case, count; the number 1 gives
                        // "False".
                        if (args[0].IsString && (args[0].StrValue.ToLower() == "true" || args[0].StrValue.ToLower() == "false"))
                            isLog = true;
                        
                        if (isLog)
                            str = "True";
                        else
                            str = "False";

                        break;
                    default:
                        // An unknown name throws regardless of ignorecalcfailure.
                        throw new ApplicationException("Undefined function: " + func.Name);
                }
            // Errors from argument checks and failed arguments both arrive here: in IfError mode
            // the call yields an operand built from true, otherwise it throws with an
            // argument-count message even when the cause was a failed argument.
            function_end:
                if (error)
                {
                    if (ignorecalcfailure)
                        return new RpnOperand(true);
                    else
                        throw new ApplicationException("Incorrect number of arguments passed to function: " +
                                                       func.Name + " (" + args.Length.ToString() + ")");
                }
            }
            else
                return result;

            // An empty str means the function produced a number, so a text function whose result
            // is empty, such as Left("abc", 0), returns d, 0, instead of empty text; a null str is
            // kept as text.
            if (str == "")
                return new RpnOperand(d);
            else
                return new RpnOperand(str);
        }

        /// <summary>
        /// Evaluates a Math operator and returns the result
        /// </summary>
        /// <param name="op">The operator (e.g. +) to evaluate</param>
        /// <param name="lhs">The left hand side of the operator</param>
        /// <param name="rhs">The right hand side of the operator</param>
        /// <returns>The result of applying the operator</returns>
        private RpnOperand MathOperator(RpnOperator op, RpnOperand lhs, RpnOperand rhs)
        {
            // A NaN NumValue marks a non-numeric operand. Then only + is allowed, joining both
            // StrValue texts, and any other operator throws.
            bool stringOperation = false;
            string stringResult = "";
            double doubleResult = 0;

            double left = lhs.NumValue;
            double right = rhs.NumValue;

            if (Double.IsNaN(left) || Double.IsNaN(right))
            {
                if (op.OpType == OperatorType.Add)
                    stringOperation = true;
                else
                    throw new ApplicationException("Invalid string operation: " + ((RpnElement)op).StrValue);
            }

            switch (op.OpType)
            {
                case OperatorType.Add:
                    // Add: Could be a string add

                    if (stringOperation)
                        stringResult = lhs.StrValue + rhs.StrValue;
                    else
                        doubleResult = lhs.NumValue + rhs.NumValue;

                    break;

                case OperatorType.Sub:

                    doubleResult = lhs.NumValue - rhs.NumValue;

                    break;

                case OperatorType.Mult:

                    doubleResult = lhs.NumValue * rhs.NumValue;

                    break;

                case OperatorType.Mod:

                    doubleResult = lhs.NumValue % rhs.NumValue;

                    break;

                case OperatorType.Div:
                case OperatorType.IntDiv:

                    // Division by zero throws AggregateException for both division forms, while
                    // Mod by zero yields NaN instead.
                    if (rhs.NumValue == 0.0)
                        throw new AggregateException();

                    // Integer division truncates toward zero after dividing: 7 and 2 give 3, -7
                    // and 2 give -3.
                    doubleResult = lhs.NumValue / rhs.NumValue;

                    // Int division
                    if (op.OpType == OperatorType.IntDiv)
                        doubleResult = Math.Truncate(doubleResult);

                    break;

                case OperatorType.Power:
                    doubleResult = Math.Pow(lhs.NumValue, rhs.NumValue);
                    break;

                // Unknown math types return 0.
                default:
                    break;
            }

            RpnOperand ro;
            if (stringOperation)
                ro = new RpnOperand(stringResult);
            else
                ro = new RpnOperand(doubleResult);
            return ro;
        }

        /// <summary>
        /// Throws an application exception that there are
        /// insufficient operands on the stack
        /// </summary>
        /// <param name="token"></param>
        /// <param name="value"></param>
        private void StackError(string token, string value)
        {
            // Always throws an ExpertException with the CalculationFailed code, which ends the
            // evaluation; the token "result" selects the missing-operator message.
            string message;

            if (token.ToString() == "result")
                message = "There is a missing operator in the expression";
            else
                message = string.Format("Insufficient operands on stack for {0}: {1}", token, value);

            throw new ExpertException(VirtualItemErrorCode.CalculationFailed, message);
        }

        /// <summary>
        /// Assigns a calculated value to the <see cref="Variables"/> array
        /// </summary>
        /// <param name="oper">Math operator</param>
        /// <param name="lhs">Left hand side of the assigning equation</param>
        /// <param name="rhs">Right hand side of the assigning equation</param>
        /// <returns>The assigned value</returns>
        /// <example>If oper = "+=", lhs = x, rhs = 2, Calls var.Array("x") + 2 & Assigns</example>
        private RpnOperand AssignOperator(RpnOperator oper, RpnOperand lhs, RpnOperand rhs)
        {
            // lhs needs to be 'a..z'
            char varField = lhs.FieldName.ToLower()[0];

            // a..z = 0..25
            int index = varField - 'a';

            // rhs is assumed to be numerical
            double newValue = rhs.NumValue;
            // Compound forms combine the slot's current value with rhs, and the stored value is
            // also pushed: with slot a at 3, an add-assign of 2 stores and returns 5. Plain
            // assignment falls to the default case and stores rhs as is. A non-letter first
            // character gives an index outside 0 to 25 and the array access throws.
            double oldValue = assignTo[index];

            switch (oper.OpType)
            {
                case OperatorType.SubEq:
                    newValue = oldValue - newValue;
                    break;

                case OperatorType.AddEq:
                    newValue = oldValue + newValue;
                    break;

                case OperatorType.MultEq:
                    newValue = oldValue * newValue;
                    break;

                case OperatorType.DivEq:
                    newValue = oldValue / newValue;
                    break;

                case OperatorType.ModEq:
                    newValue = oldValue % newValue;
                    break;

                case OperatorType.IntDivEq:
                    // Only the divisor is truncated: 7 with 2.9 gives 7 / 2 = 3.5.
                    newValue = oldValue / (int)newValue;
                    break;

                case OperatorType.PowEq:
                    newValue = Math.Pow(oldValue, newValue);
                    break;

                default:
                    break;
            }
            assignTo[index] = newValue;

            return new RpnOperand(newValue);
        }

        /// <summary>
        /// Return the result of a bit wise operation
        /// </summary>
        /// <param name="op">Type of operator</param>
        /// <param name="lhs">Left hand side of the bitwise operator</param>
        /// <param name="rhs">Right hand side of the bitwise operator</param>
        /// <returns></returns>
        private RpnOperand BitWiseOperator(RpnOperator op, RpnOperand lhs, RpnOperand rhs)
        {
            // Text operands throw; both values are then floored before the bit operation.
            RpnOperand ro;
            double d1 = lhs.NumValue;
            double d2 = rhs.NumValue;

            if (Double.IsNaN(d1) || Double.IsNaN(d2))
            {
                throw new ApplicationException("Bitwise operation not defined for strings");
            }

            // Rounding and then subtracting one when rounding went up gives the floor for every
            // value, banker's rounding included: 2.7 gives 2, 2.5 gives 2 and -2.3 gives -3.
            double dRound = Math.Round(d1);
            if (dRound > d1)
                d1 = dRound - 1;
            else
                d1 = dRound;

            dRound = Math.Round(d2);
            if (dRound > d2)
                d2 = dRound - 1;
            else
                d2 = dRound;

            // Convert to integer
            long left = Convert.ToInt64(d1);
            // Convert.ToInt64 throws OverflowException for values outside the long range.
            long right = Convert.ToInt64(d2);
            long intResult = 0;

            // 6 and 3 are 110 and 011, so BitAnd gives 2, BitOr 7 and BitXor 5; unknown types give
            // 0.
            switch (op.OpType)
            {
                case OperatorType.BitAnd:
                    intResult = (left & right);
                    break;

                case OperatorType.BitOr:
                    intResult = (left | right);
                    break;

                case OperatorType.BitXor:
                    intResult = (left ^ right);
                    break;

                default:
                    break;
            }
            ro = new RpnOperand(Convert.ToDouble(intResult));
            return ro;
        }

        /// <summary>
        /// Creates XML elements from the tree nodes
        /// </summary>
        /// <param name="treeViewNodes">The node collection</param>
        /// <returns>The XML Elements</returns>
        private static List<XElement> CreateXmlElement(System.Windows.Forms.TreeNodeCollection treeViewNodes)
        {
            // Recursively turns each tree node into an element named after the node's Name. A node
            // named Computer also gets its text as a Name attribute; leaves keep the text as their
            // value, and inner nodes get the text followed by their children's elements. Any
            // exception shows a dialog and returns the elements built so far.
            List<XElement> nodes = new List<XElement>();

            try
            {
                foreach (System.Windows.Forms.TreeNode treeNode in treeViewNodes)
                {
                    XElement elements;

                    if (treeNode.Name == "Computer")
                        elements = new XElement(treeNode.Name, new XAttribute("Name", treeNode.Text));
                    else
                        elements = new XElement(treeNode.Name, treeNode.Text);

                    if (treeNode.Nodes.Count == 0)
                        // Leaf node
                        elements.Value = treeNode.Text;
                    else
                        // Node with children
                        elements.Add(CreateXmlElement(treeNode.Nodes));

                    nodes.Add(elements);

                }
            }
            catch (Exception exc)
            {
                CustomMessageBox.CustomShowDialog(exc.Message);
            }

            return nodes;
        }

        #endregion

    }
}
