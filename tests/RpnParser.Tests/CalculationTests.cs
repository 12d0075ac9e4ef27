using System;
using System.Collections.Generic;
using System.Linq;
using Resources;
using Resources.InterProcess;
using Xunit;

namespace RpnParser.Tests
{
    /// <summary>
    /// Formulas go through 051's CalculationEngine and RPNCalculator the way the UA plug-in server
    /// (045) and the virtual items (EVirtualItem) call them; RpnParser turns each formula into the
    /// reverse Polish tokens that RPNCalculator evaluates.
    /// </summary>
    public class CalculationTests
    {
        private const uint Good = 0;
        private const uint Bad = 0x80000000;

        private static readonly Dictionary<string, ItemVQT> NoInputs = new Dictionary<string, ItemVQT>();

        private static ItemVQT Calculate(string formula, Type type, Dictionary<string, ItemVQT> inputs = null)
        {
            return new CalculationEngine().Calculate(inputs ?? NoInputs, formula, type, false);
        }

        [Theory]
        [InlineData("20 - 2 * 3 - (4 + 6) / 5", 12)]       // * and / before + and -, left to right, parentheses first
        [InlineData("7 \\ 2 + 7 % 4", 6)]                  // integer division and remainder bind like *
        [InlineData("1 + 1 == 2 && 3 > 2 || 0", 1)]        // arithmetic, then comparison, then && before ||
        [InlineData("12 & 25 | 2 ^ 3", 9)]                 // & before ^ before |: 8 | (2 ^ 3)
        [InlineData("2 < 1 ? 10 : 0 ? 20 : 30", 30)]       // conditional, nested on the right
        public void Arithmetic_FollowsPrecedenceAndParentheses(string formula, double expected)
        {
            ItemVQT result = Calculate(formula, typeof(double));

            Assert.Equal(Good, result.StatusCode);
            Assert.Equal(expected, result.Value);
        }

        [Theory]
        [InlineData("Max(Sqrt(16), 3) + Power(2, 3)", "12")]                 // nested calls, results used by an operator
        [InlineData("Concatenate(\"Line\", 1 + 1, \"A\")", "Line2A")]       // three arguments, one of them an expression
        [InlineData("Pi() > 3", "1")]                                       // no arguments
        public void Function_TakesItsArgumentsInOrder(string formula, string expected)
        {
            ItemVQT result = Calculate(formula, typeof(string));

            Assert.Equal(Good, result.StatusCode);
            Assert.Equal(expected, result.Value);
        }

        [Theory]
        [InlineData("-2 * -(3 + 1)", 8)]
        [InlineData("3 - -2", 5)]
        [InlineData("-Abs(-4) + !0 + !5", -3)]
        public void UnaryOperator_AppliesToTheFollowingOperand(string formula, double expected)
        {
            ItemVQT result = Calculate(formula, typeof(double));

            Assert.Equal(Good, result.StatusCode);
            Assert.Equal(expected, result.Value);
        }

        [Fact]
        public void Formula_OverNamedInputs_IsFiledUnderItsInputsAndUsesTheirValues()
        {
            CsvCalculationFile record = CsvCalculationFile.Create("Total", "Item(\"Line1.Flow\") * 2 + Item(\"Line1.Level\")", typeof(double));
            CalculationEngine engine = new CalculationEngine();
            engine.AddRecords(new List<CsvCalculationFile> { record });

            // An input change finds the formulas to recalculate by the input's item ID.
            Assert.Equal(new List<string> { record.Formula }, engine.ItemFormulasLookup["Line1.Flow"]);
            Assert.Equal(new List<string> { record.Formula }, engine.ItemFormulasLookup["Line1.Level"]);

            Dictionary<string, ItemVQT> inputs = new Dictionary<string, ItemVQT>
            {
                { "Line1.Flow", new ItemVQT(12.5, Good, DateTime.Now) },
                { "Line1.Level", new ItemVQT(2, 0x40000000, DateTime.Now) },
            };
            string formula = engine.ItemFormulasLookup[CsvCalculationFile.GetCalculationIdentifier(record)].First();
            ItemVQT result = engine.Calculate(inputs, formula, record.GetDatatype(), false);

            Assert.Equal(Good, result.StatusCode);
            Assert.Equal(27.0, result.Value);

            // A bare input name, and the quality of an input as the editor writes it.
            Assert.Equal(20.0, new CalculationEngine().Calculate(inputs, "Line1.Level * 10", typeof(double), false).Value);
            Assert.Equal((double)0x40000000, new CalculationEngine().Calculate(inputs, "Alias(\"Quality\", \"Line1.Level\")", typeof(double), false).Value);

            // A virtual item's calculator, called with its inputs keyed by alias.
            RPNCalculator calculator = new RPNCalculator("Flow / 5 > 2 ? \"High\" : \"Low\"", inputs.ToDictionary(i => i.Key.Substring(6), i => i.Value));
            Assert.True(calculator.TryCalculateRPN(new Dictionary<string, ItemVQT> { { "Flow", inputs["Line1.Flow"] } }, typeof(string), out ItemVQT value, out Exception error));
            Assert.Equal("High", value.Value);
        }

        [Fact]
        public void MalformedFormula_GivesTheErrorTheCallersHandle()
        {
            // A missing operator shows when the formula is evaluated: bad quality.
            Assert.Equal(Bad, Calculate("2 3", typeof(double)).StatusCode);
            Assert.Null(new RPNCalculator("Max(1)(2)", NoInputs).Calculate());

            // Unbalanced parentheses, and an end or ')' where an operand is due, are found when the formula is parsed: the
            // record is left out.
            CsvCalculationFile broken = CsvCalculationFile.Create("Broken", "Item(\"A\") * (2 + 3", typeof(double));
            CsvCalculationFile fine = CsvCalculationFile.Create("Fine", "Item(\"A\") * 2", typeof(double));
            CalculationEngine engine = new CalculationEngine();
            engine.AddRecords(new List<CsvCalculationFile> { broken, fine });

            Assert.False(engine.ItemFormulasLookup.ContainsKey(CsvCalculationFile.GetCalculationIdentifier(broken)));
            Assert.Equal(new List<string> { fine.Formula }, engine.ItemFormulasLookup["A"]);
            foreach (string formula in new[] { broken.Formula, "2 +", "Max(1, 2 *)", "(2 + -)" })
                Assert.Throws<FormatException>(() => new RPNCalculator(formula, NoInputs));
        }

        [Fact]
        public void GeneratorFormula_GivesTheSameResultOnEveryCalculation()
        {
            // One step past the end: Ramp stays on its start, 5. The engine keeps one calculator per formula.
            CalculationEngine engine = new CalculationEngine();
            Assert.Equal(105.0, engine.Calculate(NoInputs, "Ramp(1000, 5, 6, 10) + 100", typeof(double), false).Value);
            Assert.Equal(105.0, engine.Calculate(NoInputs, "Ramp(1000, 5, 6, 10) + 100", typeof(double), false).Value);
        }

        [Theory]
        [InlineData("Average(Item(\"Line1.Flow\"), 10)", true)]           // a rolling statistic is recalculated on a timer
        [InlineData("Ping(\"localhost\") + Item(\"Line1.Flow\")", true)]
        [InlineData("Sqrt(Item(\"Line1.Flow\"))", false)]                 // a plain function of one item waits for its changes
        public void Calculator_OverOneItem_RequiresATimerOnlyForATimedFunction(string formula, bool expected)
        {
            Assert.Equal(expected, new RPNCalculator(formula, new List<Resource>()).bRequiresTimer);
        }

        [Fact]
        public void RemovedRecord_LeavesTheFormulasThatShareItsInput()
        {
            CsvCalculationFile doubled = CsvCalculationFile.Create("Doubled", "Item(\"Line1.Flow\") * 2", typeof(double));
            CsvCalculationFile tripled = CsvCalculationFile.Create("Tripled", "Item(\"Line1.Flow\") * 3", typeof(double));
            CalculationEngine engine = new CalculationEngine();
            engine.AddRecords(new List<CsvCalculationFile> { doubled, tripled });

            engine.RemoveRecords(new List<CsvCalculationFile> { doubled });

            Assert.Equal(new List<string> { tripled.Formula }, engine.ItemFormulasLookup["Line1.Flow"]);
        }
    }
}
