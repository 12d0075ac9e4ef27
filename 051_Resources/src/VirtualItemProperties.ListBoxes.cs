/*
 * Builds expressions in a dialog. Clicking a category in listBox1 fills listBox2 with function
 * labels. Selecting a label shows its explanation and example text, and double-clicking it writes
 * a call template into tb_Expression. The three listBox handlers share nothing but the label
 * strings, so a label added to a category needs matching cases in both switch statements, or it
 * shows no help and inserts nothing. Rows of dgv_Items carry either a string or a Resource in
 * their Tag, and both the item-output double-click cases and the Enter key handler read that Tag
 * to build an identifier for the chosen item.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Management;
using Resources.InterProcess;
using System.ServiceProcess;
using System.ServiceModel;
using System.Collections.Concurrent;
using MySqlConnector;
using RpnParser;
using CommonInterfaces;

namespace Resources
{
    public partial class VirtualItemProperties : Form
    {
        /// <summary>
        /// Repopulates listBox2 on every click, not only when the selection changes, so clicking
        /// the same category again clears any function the user had highlighted. Each comparison is
        /// exact and case-sensitive against the category labels. A label matching none of the
        /// branches leaves listBox2 holding its previous contents.
        /// </summary>
        private void listBox1_Click(object sender, EventArgs e)
        {
            // Guards the case of no selected category; calling ToString on a null SelectedItem
            // would throw.
            if (listBox1.SelectedItem != null)
            {
                if (listBox1.SelectedItem.ToString() == "Math & Trig")
                {
                    // Each branch clears before adding, so lists from different categories never
                    // mix, and the order of the Add calls is the order the user sees. These labels
                    // are also case keys in both other handlers, so renaming one here means
                    // renaming it in three places.
                    listBox2.Items.Clear();

                    listBox2.Items.Add("Sin");                   
                    listBox2.Items.Add("Cos");
                    listBox2.Items.Add("Tan");
                    listBox2.Items.Add("Trunc");
                    listBox2.Items.Add("Quotient");
                    listBox2.Items.Add("MOD");
                    listBox2.Items.Add("Log");
                    listBox2.Items.Add("Log10");
                    listBox2.Items.Add("PI");
                    listBox2.Items.Add("Ceiling");
                    listBox2.Items.Add("Floor");
                    listBox2.Items.Add("RoundUp");
                    listBox2.Items.Add("RoundDown");
                    listBox2.Items.Add("ABS");
                    listBox2.Items.Add("Power");
                    listBox2.Items.Add("Degrees");
                    listBox2.Items.Add("Radians");
                    listBox2.Items.Add("Exp");
                    listBox2.Items.Add("Int");
                    listBox2.Items.Add("Ln");
                    listBox2.Items.Add("Sign");
                    listBox2.Items.Add("Sqrt");

                }
                else if (listBox1.SelectedItem.ToString() == "Comparison")
                {
                    // The operator labels in this branch and the next two are inserted verbatim,
                    // without parentheses, by the double-click handler, so they sit between
                    // operands the user types.
                    listBox2.Items.Clear();
                    listBox2.Items.Add("==");
                    listBox2.Items.Add("!=");
                    listBox2.Items.Add(">");
                    listBox2.Items.Add("<");
                    listBox2.Items.Add(">=");
                    listBox2.Items.Add("<=");

                }
                else if (listBox1.SelectedItem.ToString() == "Logical")
                {
                    // If also appears under Miscellaneous. Both entries reach the same case in the
                    // help switch and the insert switch, so they behave identically.
                    listBox2.Items.Clear();
                    listBox2.Items.Add("&&");
                    listBox2.Items.Add("||");
                    listBox2.Items.Add("If");
                }
                else if (listBox1.SelectedItem.ToString() == "Bitwise")
                {
                    // Worked bit values for the help examples: 12 is 01100 and 25 is 11001, so &
                    // keeps only the shared bit 01000 (8) and | keeps every set bit, 11101 (29).
                    listBox2.Items.Clear();
                    listBox2.Items.Add("&");
                    listBox2.Items.Add("|");

                }
                else if (listBox1.SelectedItem.ToString() == "State Check")
                {
                    // These labels are matched by exact string in both other handlers. IsNa is
                    // listed in mixed case, and the insert handler writes it as IsNA().
                    listBox2.Items.Clear();
                    listBox2.Items.Add("IfNull");
                    listBox2.Items.Add("IfError");
                    listBox2.Items.Add("IsErr");
                    listBox2.Items.Add("IsError");
                    listBox2.Items.Add("IsNa");
                    listBox2.Items.Add("IsNull");
                    listBox2.Items.Add("IsBlank");
                    listBox2.Items.Add("IsText");
                    listBox2.Items.Add("IsNonText");
                    listBox2.Items.Add("IsNumber");
                    listBox2.Items.Add("IsOdd");
                    listBox2.Items.Add("IsEven");
                    listBox2.Items.Add("IsLogical");
                }
                else if (listBox1.SelectedItem.ToString() == "Miscellaneous")
                {
                    // Miscellaneous mixes several kinds of function: windowed statistics (Average,
                    // StandardDeviation, Maximum, Minimum), text helpers, time helpers, and
                    // remote-computer lookups (Ping, Snapshot). The help for the windowed ones
                    // documents four arguments: the input, the period in seconds, the sample rate
                    // in seconds and an update flag.
                    listBox2.Items.Clear();
                    listBox2.Items.Add("Array");
                    listBox2.Items.Add("Average");
                    listBox2.Items.Add("Char");
                    listBox2.Items.Add("If");
                    listBox2.Items.Add("Max");
                    listBox2.Items.Add("Maximum");
                    listBox2.Items.Add("Min");
                    listBox2.Items.Add("Minimum");
                    listBox2.Items.Add("Ping");
                    listBox2.Items.Add("RandomDB");
                    listBox2.Items.Add("Snapshot");
                    listBox2.Items.Add("StandardDeviation");
                    listBox2.Items.Add("Random");
                    listBox2.Items.Add("Time");
                    listBox2.Items.Add("TimeUTC");
                    listBox2.Items.Add("TimeLocal");
                    listBox2.Items.Add("TimeAdjust");
                    listBox2.Items.Add("Mid");
                    listBox2.Items.Add("Left");
                    listBox2.Items.Add("Right");
                    listBox2.Items.Add("Concatenate");
                    listBox2.Items.Add("Lower");
                    listBox2.Items.Add("Upper");
                    listBox2.Items.Add("Switch");
                }
                else if (listBox1.SelectedItem.ToString() == "Item Output")
                {
                    // Item Output labels differ from the rest. Double-clicking one needs a
                    // Resource on the grid's current row and builds text from its alias, rather
                    // than inserting a fixed template.
                    listBox2.Items.Clear();
                    listBox2.Items.Add("ItemValue");
                    listBox2.Items.Add("Quality");
                    listBox2.Items.Add("Timestamp");
                    listBox2.Items.Add("SecondsSinceChange");

                }

            }
        }

        /// <summary>
        /// Fills the two help labels for the chosen function. lb_Explanation is reset to empty and
        /// then appended to, while lb_Example is assigned directly. So a label with no case leaves
        /// the explanation blank and the example showing whatever the previous selection wrote.
        /// </summary>
        private void listBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Guards the event firing with no selected item; calling ToString on a null
            // SelectedItem would throw.
            if (listBox2.SelectedItem != null)
            {
                // Reset here so the += below always starts from empty and text never piles up
                // across selections.
                lb_Explanation.Text = "";
                // Case labels must match the listBox2 entries exactly. The example strings are
                // fixed text shown to the user, and nothing here evaluates them.
                switch (listBox2.SelectedItem.ToString())
                {
                    case "Array":
                        lb_Explanation.Text += "Returns the value of a specific index of an array.";
                        // Index 0 picks the first element of the comma-separated list, so the
                        // example yields 1.
                        lb_Example.Text = "Array(\"1,2,3,4\", 0) returns 1";
                        break;
                    case "Average":
                        lb_Explanation.Text += "Creates a running array and returns the average of the numbers.";
                        // Environment.NewLine splits the example onto two lines: the call on the
                        // first, and the meaning of its numeric and flag arguments on the second.
                        lb_Example.Text = "Average(\"item input\", 60, 1, \"false\") returns average of array." + Environment.NewLine + "60 period time(s), 1 sample rate(s), false updates on period time";
                        break;
                    case "StandardDeviation":
                        lb_Explanation.Text += "Creates a running array and returns the Standard Deviation of the numbers.";
                        lb_Example.Text = "StandardDeviation(\"item input\", 60, 1, \"false\") returns Standard Deviation of array." + Environment.NewLine + "60 period time(s), 1 sample rate(s), false updates on period time";
                        break;
                    case "Char":
                        lb_Explanation.Text += "Returns the character code for a number passed in.";
                        // 65 is the character code of A in ASCII and Unicode, which is the
                        // conversion this help describes.
                        lb_Example.Text = "Char(65) returns A";
                        break;
                    case "If":
                        lb_Explanation.Text += "An if statement identifies which statement to run based on the value of a Boolean expression.";
                        lb_Example.Text = "if(\"true\", \"1\", \"0\")  -  returns \"1\"";
                        break;
                    case "Max":
                        lb_Explanation.Text += "Returns the larger of the two specified numbers.";
                        // Max and Min take exactly two values. Maximum and Minimum instead track a
                        // running window over one item input.
                        lb_Example.Text = "Max(10,50) returns 50";
                        break;
                    case "Maximum":
                        lb_Explanation.Text += "Creates a running array and returns the largest of the numbers.";
                        lb_Example.Text = "Maximum(\"item input\", 60, 1, \"false\") returns max number found in array." + Environment.NewLine + "60 period time(s), 1 sample rate(s), false updates on period time";
                        break;
                    case "Min":
                        lb_Explanation.Text += "Returns the smaller of the two specified numbers.";
                        lb_Example.Text = "Min(10,50) returns 10";
                        break;
                    case "Minimum":
                        lb_Explanation.Text += "Creates a running array and returns the smallest of the numbers.";
                        lb_Example.Text = "Minimum(\"item input\", 60, 1, \"false\") returns min number found in array." + Environment.NewLine + "60 period time(s), 1 sample rate(s), false updates on period time";
                        break;
                    case "Ping":
                        lb_Explanation.Text += "Returns the ping round trip time of a remote computer";
                        lb_Example.Text = "Ping(<remote computer name>)";
                        break;
                    case "RandomDB":
                        lb_Explanation.Text += "Returns a random double between 0 and 1";
                        lb_Example.Text = "RandomDB()";
                        break;
                    case "Snapshot":
                        lb_Explanation.Text += "Returns the snapshot of a computers settings.";
                        lb_Example.Text = "Snapshot(<remote computer name>)";
                        break;
                    case "Mid":
                        lb_Explanation.Text += "Returns the characters from the middle of a text string, given a starting position and length.";

                        lb_Example.Text = "Mid(\"hello my name is\", 6, 8) returns \"my name\".";
                        break;
                    case "Left":
                        lb_Explanation.Text += "Returns the specified number of characters from the start of a text string.";
                        lb_Example.Text = "Left(\"hello my name is\", 6) returns \"hello\".";
                        break;
                    case "Right":
                        lb_Explanation.Text += "Returns the specified number of characters from the end of a text string.";
                        lb_Example.Text = "Right(\"hello my name is\", 7) returns \"name is\".";
                        break;
                    case "Concatenate":
                        lb_Explanation.Text += "Joins several text strings into one text string.";
                        lb_Example.Text = "Concatenate(\"hello \", \"my \", \"name \", \" is \") returns \"hello my name is\".";
                        break;
                    case "Lower":
                        lb_Explanation.Text += "Converts all lowercase letters in a text string to lowercase.";
                        lb_Example.Text = "Lower(\"HELLO\") returns \"hello\".";
                        break;
                    case "Upper":
                        lb_Explanation.Text += "Converts all lowercase letters in a text string to uppercase.";
                        lb_Example.Text = "Upper(\"hello\") returns \"HELLO\".";
                        break;
                    case "ItemValue":
                        lb_Explanation.Text += "Returns the item's current value.";
                        // The Item Output examples show the text shapes the double-click handler
                        // builds from an item's alias.
                        lb_Example.Text = "Alias(\"Alias\")";
                        break;
                    case "Quality":
                        lb_Explanation.Text += "Returns the item's current quality.";
                        lb_Example.Text = "Alias(\"Quality\",\"Alias\")";
                        break;
                    case "ValueChanged":
                        lb_Explanation.Text += "Returns true if the item's value has changed within the update rate time";
                        lb_Example.Text = "\"Alias\"(\"ValueChanged\")" ;
                        break;
                    case "SecondsSinceChange":
                        lb_Explanation.Text += "Returns the total amount of seconds since the last update for the item.";
                        lb_Example.Text = "\"Alias\"(\"SecondsSinceChange\")" ;
                        break;
                    case "Timestamp":
                        lb_Explanation.Text += "Returns the item's current timestamp.";
                        lb_Example.Text = "Alias(\"Timestamp\",\"Alias\")";
                        break;
                    case "Random":
                        lb_Explanation.Text += "Returns a random number between the minimum and maximum inputs.";
                        lb_Example.Text = "Random(1, 100)";
                        break;
                    case "Time":
                        lb_Explanation.Text += "Returns the current date time.";
                        lb_Example.Text = "Time()";
                        break;
                    case "TimeUTC":
                        lb_Explanation.Text += "Returns the current date time in Coordinated Universal Time.";
                        lb_Example.Text = "TimeUTC()";
                        break;
                    case "TimeLocal":
                        lb_Explanation.Text += "Returns the current date time in localtime.";
                        lb_Example.Text = "TimeLocal()";
                        break;
                    case "TimeAdjust":
                        // Both strings embed \r\n directly, so the label shows the two signature
                        // forms and the two worked adjustments on separate lines. In the second
                        // example the sign sits on the hours argument only, and the text presents
                        // "-3","15" as subtracting 3.25 hours.
                        lb_Explanation.Text += "TimeAdjust function enables users to adjust (modify/change) a time by adding or subtracting time.\r\nTimeAdjust(OriginalTime, TimeAdjustment)\r\nTimeAdjust (Time, \"Hours\", \"Minutes\", \"Seconds\")";
                        lb_Example.Text = "Add 2.5 hours to current time: TimeAdjust(Time(),\"2\",\"30\",\"00\")\r\nSubtract 3.25 hours to current time: TimeAdjust(Time(),\"-3\",\"15\",\"00\")";
                        break;
                    case "Trunc":
                        lb_Explanation.Text += "Truncates a number to an integer by removing the decimal, or fractional, part of the number.";
                        lb_Example.Text = "Trunc(6.9) returns 6";
                        break;
                    // Quotient(13,5) is 2 because 5 fits twice into 13, and Mod(13,5) is the 3
                    // left over, since 13 = 2 × 5 + 3.
                    case "Quotient":
                        lb_Explanation.Text += "Returns the integer portion of a division.";
                        lb_Example.Text = "Quotient(13,5) returns 2";
                        break;
                    case "MOD":
                        lb_Explanation.Text += "Returns the remainder after a number is divided by a divisor.";
                        lb_Example.Text = "Mod(13,5) returns 3";
                        break;
                    case "Log":
                        lb_Explanation.Text += "Returns the logarithm of a number to the base you specify.";
                        lb_Example.Text = "Log(10)";
                        break;
                    case "Log10":
                        lb_Explanation.Text += "Returns the base-10 logarithm of a number.";
                        lb_Example.Text = "Log10(100)";
                        break;
                    case "Sin":
                        lb_Explanation.Text += "Returns the sine of an angle.";
                        lb_Example.Text = "Sin(90)";
                        break;
                    case "Cos":
                        lb_Explanation.Text += "Returns the cosine of an angle.";
                        lb_Example.Text = "Cos(90)";
                        break;
                    case "Tan":
                        lb_Explanation.Text += "Returns the tangent of an angle.";
                        lb_Example.Text = "Tan(90)";
                        break;
                    case "PI":
                        lb_Explanation.Text += "Returns the value of Pi.";
                        lb_Example.Text = "PI()";
                        break;
                    case "Ceiling":
                        lb_Explanation.Text += "Rounds a number up.";
                        lb_Example.Text = "Ceiling(5.1) returns 6";
                        break;
                    case "Floor":
                        lb_Explanation.Text += "Rounds a number down.";
                        lb_Example.Text = "Floor(5.9) returns 5";
                        break;
                    case "RoundUp":
                        // RoundUp and RoundDown reuse the Ceiling and Floor wording. Their
                        // examples and inserted text use a space, as Round Up and Round Down.
                        lb_Explanation.Text += "Rounds a number up.";
                        lb_Example.Text = "Round Up(5.1) returns 6";
                        break;
                    case "RoundDown":
                        lb_Explanation.Text += "Rounds a number down.";
                        lb_Example.Text = "Round Down(5.9) returns 5";
                        break;
                    case "ABS":
                        lb_Explanation.Text += "Returns the absolute value of a number, a number without its sign.";
                        lb_Example.Text = "ABS(-5) returns 5";
                        break;
                    case "Power":
                        lb_Explanation.Text += "Returns the result of a number raised to a power.";
                        lb_Example.Text = "Power(5, 2) returns 25";
                        break;
                    case "Degrees":
                        lb_Explanation.Text += "Converts radians to degrees.";
                        lb_Example.Text = "Power(5, 2) returns 25";
                        break;
                    // 180 degrees is π radians, which the example shows to 15 significant digits.
                    case "Radians":
                        lb_Explanation.Text += "Converts degrees to radians.";
                        lb_Example.Text = "Radians(180) returns 3.14159265358979";
                        break;
                    case "Exp":
                        lb_Explanation.Text += "Returns e raised to the power of a given number.";
                        lb_Example.Text = "Exp(10)";
                        break;
                    case "Int":
                        lb_Explanation.Text += "Rounds a number down to the nearest integer.";
                        lb_Example.Text = "Int(5.9) returns 5";
                        break;
                    case "Ln":
                        lb_Explanation.Text += "Returns the natural logarithm of a number.";
                        lb_Example.Text = "Ln(10)";
                        break;
                    case "Sign":
                        lb_Explanation.Text += "Returns the sign of a number: 1 if the number is positive, zero if the number is zero, or -1 if the number is negative.";
                        lb_Example.Text = "Sign(-23) returns -1";
                        break;
                    case "Sqrt":
                        lb_Explanation.Text += "Returns the sqaure root of a number.";
                        lb_Example.Text = "Sqrt(25) returns 5";
                        break;
                    // The comparison and logical examples show their results as 1 or 0, the
                    // numeric form of true and false used throughout this help text.
                    case "==":
                        lb_Explanation.Text += "Equals - Returns true if the comparison is equal, false otherwise.";
                        lb_Example.Text = "1 == 3 returns 0 because its false";
                        break;
                    case "!=":
                        lb_Explanation.Text += "Not equal - Returns true if the comparison is not equal, false otherwise.";
                        lb_Example.Text = "1 != 3 returns 1 because its true";
                        break;
                    case ">":
                        lb_Explanation.Text += "Greater than - Returns true if the left side is greater than the right.";
                        lb_Example.Text = "3 > 1 returns 1 because its true";
                        break;
                    case "<":
                        lb_Explanation.Text += "Less than - Returns true if the left side is less than the right.";
                        lb_Example.Text = "1 < 3 returns 1 because its true";
                        break;
                    case ">=":
                        lb_Explanation.Text += "Greater than or equal to - Returns true if the left side is greater than or equal to the right.";
                        lb_Example.Text = "1 >= 1 returns 1 because its true";
                        break;
                    case "<=":
                        lb_Explanation.Text += "Less than or equal to - Returns true if the left side is less than or equal to the right.";
                        lb_Example.Text = "1 <= 1 returns 1 because its true";
                        break;
                    case "&&":
                        // && and || act on whole values as true or false. The bitwise & and |
                        // further down work bit by bit instead.
                        lb_Explanation.Text += "AND - Logical conjunction. Returns true if all inputs are true.";
                        lb_Example.Text = "1 && 1 returns 1 because its true";
                        break;
                    case "||":
                        lb_Explanation.Text += "OR - Logical disjunction. Returns true if at least one input is true.";
                        lb_Example.Text = "1 || 0 returns 1 because its true";
                        break;
                    case "&":
                        lb_Explanation.Text += "Bitwise AND - If both bits are 1, the corresponding result bit is set to 1. Otherwise, the corresponding result bit is set to 0.";
                        lb_Example.Text = "12 & 25 returns 8";
                        break;
                    case "|":
                        lb_Explanation.Text += "Bitwise OR - If either bit is 1, the corresponding result bit is set to 1. Otherwise, the corresponding result bit is set to 0.";
                        lb_Example.Text = "12 | 25 returns 29";
                        break;
                    case "Switch":
                        lb_Explanation.Text += "Replaces multiple if checks";
                        // The Switch example pairs value:result strings and ends with a bare
                        // default. An item Num of 2 matches "2:B" and yields B, and any value
                        // other than 1 or 2 falls through to C.
                        lb_Example.Text = "Switch(Alias(\"Num\"),\"1:A\",\"2:B\",\"C\")\r\nReturns \"A\" if item \"Num\" is 1, \"B\" if 2, and \"C\" otherwise";
                        break;
                    case "IfNull":
                        lb_Explanation.Text += "Uses the alternative value provided when the first field returns null";
                        // IfNull reacts only to a null first argument, while IfError reacts to any
                        // error. Both let an expression fall back to a second value.
                        lb_Example.Text = "IfNull(\"A\", \"B\") Returns \"B\" if \"A\" is a null value";
                        break;
                    case "IfError":
                        lb_Explanation.Text += "Uses the alternative value provided when the first field returns error";
                        lb_Example.Text = "IfError(\"A\", \"B\") Returns \"B\" if \"A\" results in any kind of error";
                        break;
                    case "IsErr":
                        // Per their help, IsErr and IsError differ only in NULL handling: IsErr
                        // leaves NULL out of the errors it reports, and IsError does not.
                        lb_Explanation.Text += "Checks whether a value is an error other than NULL, and returns TRUE or FALSE";
                        lb_Example.Text = "IsErr(\"A\") Returns TRUE if \"A\" results in any kind of error,\r\n otherwise returns FALSE";
                        break;
                    case "IsError":
                        lb_Explanation.Text += "Checks whether a value is an error, and returns TRUE or FALSE";
                        lb_Example.Text = "IsError(\"A\") Returns TRUE if \"A\" results in any kind of error,\r\n otherwise returns FALSE";
                        break;
                    case "IsNa":
                        lb_Explanation.Text += "Checks whether a values is NULL and, returns TRUE or FALSE";
                        lb_Example.Text = "IsNA(\"A\") Returns TRUE if \"A\" is a NULL value,\r\n otherwise returns FALSE";
                        break;
                    case "IsNull":
                        lb_Explanation.Text += "Checks whether a values is NULL and, returns TRUE or FALSE";
                        lb_Example.Text = "IsNull(\"A\") Returns TRUE if \"A\" is a NULL value,\r\notherwise returns FALSE";
                        break;
                    case "IsBlank":
                        // IsBlank is the wider test: it is true for NULL and for an empty value,
                        // whereas IsNull and IsNa are true for NULL only.
                        lb_Explanation.Text += "Checks whether a reference is to an empty item (blank or NULL), and returns TRUE or FALSE";
                        lb_Example.Text = "IsBlank(\"A\") Returns TRUE if \"A\" is a NULL or empty value,\r\n otherwise returns FALSE";
                        break;
                    case "IsText":
                        lb_Explanation.Text += "Checks whether a value is text, and returns TRUE or FALSE";
                        lb_Example.Text = "IsText(\"A\") Returns TRUE if \"A\" is a string, otherwise returns FALSE";
                        break;
                    case "IsNonText":
                        lb_Explanation.Text += "Checks whether a value is not text (blank values are not text), and returns TRUE or FALSE";
                        lb_Example.Text = "IsNonText(\"A\") Returns TRUE if \"A\" is empty or not a string,\r\n otherwise returns FALSE";
                        break;
                    case "IsNumber":
                        // Per its example, IsNumber also counts a numeric string as a number, so
                        // "5" and 5 both report TRUE.
                        lb_Explanation.Text += "Checks whether a value is a number (integer, float, single, or double), and returns TRUE or FALSE";
                        lb_Example.Text = "IsNumber(\"A\") Returns TRUE if \"A\" is a number or a string of a number";
                        break;
                    case "IsOdd":
                        // IsOdd and IsEven have bare examples with no stated result; 5 is odd and
                        // 4 is even, so both would read TRUE.
                        lb_Explanation.Text += "TRUE if the number is odd";
                        lb_Example.Text = "isOdd(5)";
                        break;
                    case "IsEven":
                        lb_Explanation.Text += "TRUE if the number is even";
                        lb_Example.Text = "isEven(4)";
                        break;
                    case "IsLogical":
                        lb_Explanation.Text += "Checks whether a value is a logical value (TRUE or FALSE), and returns TRUE or FALSE)";
                        lb_Example.Text = "isLogical(\"A\") Returns TRUE if \"A\" is a logical value,\r\n otherwise returns FALSE\"";
                        break;
                }
            }
        }


        /// <summary>
        /// Appends a call template for the chosen label to the end of tb_Expression, whatever the
        /// caret position, and the user fills in the arguments afterwards. Most functions get an
        /// empty pair of parentheses and operators are appended bare. A label with no case appends
        /// nothing.
        /// </summary>
        private void listBox2_DoubleClick(object sender, EventArgs e)
        {
            if (listBox2.SelectedItem != null)
            {
                // Inserted text can differ from the label: If becomes IF(), IsNa becomes IsNA(),
                // and RoundUp and RoundDown gain a space.
                switch (listBox2.SelectedItem.ToString())
                {
                    case "Array":
                        tb_Expression.Text += "Array()";
                        break;
                    case "Char":
                        tb_Expression.Text += "Char()";
                        break;
                    case "If":
                        tb_Expression.Text += "IF()";
                        break;
                    case "Average":
                        tb_Expression.Text += "Average()";
                        break;
                    case "StandardDeviation":
                        tb_Expression.Text += "StandardDeviation()";
                        break;

                    case "Maximum":
                        tb_Expression.Text += "Maximum()";
                        break;
                    case "Minimum":
                        tb_Expression.Text += "Minimum()";
                        break;
                    case "Max":
                        tb_Expression.Text += "Max()";
                        break;
                    case "Min":
                        tb_Expression.Text += "Min()";
                        break;
                    case "Ping":
                        tb_Expression.Text += "Ping()";
                        break;
                    case "RandomDB":
                        tb_Expression.Text += "RandomDB()";
                        break;
                    case "Snapshot":
                        tb_Expression.Text += "Snapshot()";
                        break;
                    case "Mid":
                        tb_Expression.Text += "Mid()";
                        break;
                    case "Left":
                        tb_Expression.Text += "Left()";
                        break;
                    case "Right":
                        tb_Expression.Text += "Right()";
                        break;
                    case "Concatenate":
                        tb_Expression.Text += "Concatenate()";
                        break;
                    case "Lower":
                        tb_Expression.Text += "Lower()";
                        break;
                    case "Upper":
                        tb_Expression.Text += "Upper()";
                        break;
                    case "ItemValue":
                        // CurrentRow is the row holding the current cell. The null-conditional
                        // access and the as cast yield null when there is no current row or its
                        // Tag is not a Resource, such as a row tagged with a string.
                        Resource resource = dgv_Items.CurrentRow?.Tag as Resource;
                        if (resource == null)
                        {
                            // With no Resource, the expression is left unchanged and the user is
                            // asked to pick a row first.
                            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please make sure an item is selected above to use the item value output.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                        }
                        else if (resource is HDAItem)
                        {
                            // An HDAItem is referenced by its alias followed by its aggregate and
                            // two millisecond totals. For alias Tank1, an aggregate whose string
                            // is Average, a one-minute CalculatedTimespan and a zero
                            // CalculatedEndAt, this appends "Tank1"("Average",60000,0).
                            tb_Expression.Text += "\"" + resource.Alias + "\"(\"" + (resource as HDAItem).CalculatedAggregate.ToString() + "\"," +
                            (resource as HDAItem).CalculatedTimespan.TotalMilliseconds.ToString() + "," + (resource as HDAItem).CalculatedEndAt.TotalMilliseconds.ToString() + ")";
                        }
                        else
                        {
                            // Other resources append just the quoted alias, for example "Tank1".
                            tb_Expression.Text += "\"" + resource.Alias + "\"";

                        }
                        break;
                    case "Timestamp":
                        Resource resource2 = dgv_Items.CurrentRow?.Tag as Resource;
                        if (resource2 == null)
                        {
                            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please make sure an item is selected above to use the item value output.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                        }
                        else if (resource2 is HDAItem)
                        {
                            // For an HDAItem the text is identical to the ItemValue case; the
                            // Timestamp form below applies only to other resources.
                            tb_Expression.Text += "\"" + resource2.Alias + "\"(\"" + (resource2 as HDAItem).CalculatedAggregate.ToString() + "\"," +
                            (resource2 as HDAItem).CalculatedTimespan.TotalMilliseconds.ToString() + "," + (resource2 as HDAItem).CalculatedEndAt.TotalMilliseconds.ToString() + ")";
                        }
                        else
                        {
                            // For alias Tank1 this appends Alias("Timestamp","Tank1"), the same
                            // shape as the help example.
                            tb_Expression.Text += "Alias(\"Timestamp\",\"" + resource2.Alias + "\")";

                        }
                        break;
                    case "Quality":
                        // Each item-output case repeats the same row lookup and null guard, so a
                        // change to the lookup or the message has to be made in all four.
                        Resource resource3 = dgv_Items.CurrentRow?.Tag as Resource;
                        if (resource3 == null)
                        {
                            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please make sure an item is selected above to use the item value output.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                        }
                        else if (resource3 is HDAItem)
                        {
                            tb_Expression.Text += "\"" + resource3.Alias + "\"(\"" + (resource3 as HDAItem).CalculatedAggregate.ToString() + "\"," +
                            (resource3 as HDAItem).CalculatedTimespan.TotalMilliseconds.ToString() + "," + (resource3 as HDAItem).CalculatedEndAt.TotalMilliseconds.ToString() + ")";
                        }
                        else
                        {
                            // For alias Tank1 this appends Alias("Quality","Tank1").
                            tb_Expression.Text += "Alias(\"Quality\",\"" + resource3.Alias + "\")";

                        }
                        break;
                    case "ValueChanged":
                        Resource resource4 = dgv_Items.CurrentRow?.Tag as Resource;
                        if (resource4 == null)
                        {
                            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please make sure an item is selected above to use the item value output.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                        }
                        else if (resource4 is HDAItem)
                        {
                            tb_Expression.Text += "\"" + resource4.Alias + "\"(\"" + (resource4 as HDAItem).CalculatedAggregate.ToString() + "\"," +
                            (resource4 as HDAItem).CalculatedTimespan.TotalMilliseconds.ToString() + "," + (resource4 as HDAItem).CalculatedEndAt.TotalMilliseconds.ToString() + ")";
                        }
                        else
                        {
                            // For alias Tank1 this appends "Tank1"("ValueChanged"), using the
                            // quoted alias itself as the call name.
                            tb_Expression.Text += "\"" + resource4.Alias + "\"(\"ValueChanged\")";

                        }
                        break;
                    case "Random":
                        // Random is the only function inserted with arguments: a default range of
                        // 1 to 100, matching its help example.
                        tb_Expression.Text += "Random(1,100)";
                        break;
                    case "Time":
                        tb_Expression.Text += "Time()";
                        break;
                    case "Trunc":
                        tb_Expression.Text += "Trunc()";
                        break;
                    case "Quotient":
                        tb_Expression.Text += "Quotient()";
                        break;
                    case "MOD":
                        tb_Expression.Text += "MOD()";
                        break;
                    case "Log":
                        tb_Expression.Text += "Log()";
                        break;
                    case "Log10":
                        tb_Expression.Text += "Log10()";
                        break;
                    case "Sin":
                        tb_Expression.Text += "Sin()";
                        break;
                    case "Cos":
                        tb_Expression.Text += "Cos()";
                        break;
                    case "Tan":
                        tb_Expression.Text += "Tan()";
                        break;
                    case "PI":
                        tb_Expression.Text += "PI()";
                        break;
                    case "Ceiling":
                        tb_Expression.Text += "Ceiling()";
                        break;
                    case "Floor":
                        tb_Expression.Text += "Floor()";
                        break;
                    case "RoundUp":
                        tb_Expression.Text += "Round Up()";
                        break;
                    case "RoundDown":
                        tb_Expression.Text += "Round Down()";
                        break;
                    case "ABS":
                        tb_Expression.Text += "ABS()";
                        break;
                    case "Power":
                        tb_Expression.Text += "Power()";
                        break;
                    case "Degrees":
                        tb_Expression.Text += "Degrees()";
                        break;
                    case "Radians":
                        tb_Expression.Text += "Radians()";
                        break;
                    case "Exp":
                        tb_Expression.Text += "Exp()";
                        break;
                    case "Int":
                        tb_Expression.Text += "Int()";
                        break;
                    case "Ln":
                        tb_Expression.Text += "Ln()";
                        break;
                    case "Sign":
                        tb_Expression.Text += "Sign()";
                        break;
                    case "Sqrt":
                        tb_Expression.Text += "Sqrt()";
                        break;
                    // Operators carry no parentheses and no spaces; the user supplies the operands
                    // and any spacing around them.
                    case "==":
                        tb_Expression.Text += "==";
                        break;
                    case "!=":
                        tb_Expression.Text += "!=";
                        break;
                    case ">":
                        tb_Expression.Text += ">";
                        break;
                    case "<":
                        tb_Expression.Text += "<";
                        break;
                    case ">=":
                        tb_Expression.Text += ">=";
                        break;
                    case "<=":
                        tb_Expression.Text += "<=";
                        break;
                    case "&&":
                        tb_Expression.Text += "&&";
                        break;
                    case "||":
                        tb_Expression.Text += "||";
                        break;
                    case "&":
                        tb_Expression.Text += "&";
                        break;
                    case "|":
                        tb_Expression.Text += "|";
                        break;
                    case "Switch":
                        tb_Expression.Text += "Switch()";
                        break;
                    case "IfNull":
                        tb_Expression.Text += "IfNull()";
                        break;
                    case "IfError":
                        tb_Expression.Text += "IfError()";
                        break;
                    case "IsErr":
                        tb_Expression.Text += "IsErr()";
                        break;
                    case "IsError":
                        tb_Expression.Text += "IsError()";
                        break;
                    case "IsNa":
                        tb_Expression.Text += "IsNA()";
                        break;
                    case "IsNull":
                        tb_Expression.Text += "IsNull()";
                        break;
                    case "IsBlank":
                        tb_Expression.Text += "IsBlank()";
                        break;
                    case "IsText":
                        tb_Expression.Text += "IsText()";
                        break;
                    case "IsNonText":
                        tb_Expression.Text += "IsNonText()";
                        break;
                    case "IsNumber":
                        tb_Expression.Text += "IsNumber()";
                        break;
                    case "IsOdd":
                        tb_Expression.Text += "IsOdd()";
                        break;
                    case "IsEven":
                        tb_Expression.Text += "IsEven()";
                        break;
                    case "IsLogical":
                        tb_Expression.Text += "IsLogical()";
                        break;
                }
            }
        }

        /// <summary>
        /// KeyData holds the key together with its modifier flags, so only a plain Escape matches.
        /// Escape pressed with Shift, Ctrl or Alt leaves the form open.
        /// </summary>
        private void VirtualItemProperties_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// On Enter, inserts an identifier for the grid's first selected row. The form of the
        /// identifier depends on the Tag's type: a string, an HDAItem, an EItem, or any other
        /// Resource. Like the Escape handler it compares KeyData, so Enter with a modifier does
        /// nothing here. It reads SelectedRows[0], which can differ from the CurrentRow that the
        /// double-click handler reads.
        /// </summary>
        private void dgv_Items_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {

                // With no selected row Enter is ignored; the index 0 below needs at least one row.
                if (dgv_Items.SelectedRows.Count > 0)
                {
                    // The as cast yields null for a Resource Tag, so the is test that follows acts
                    // as a null check.
                    string dummyItem = dgv_Items.SelectedRows[0].Tag as string;
                    if (dummyItem is string)
                    {
                        // String Tags are passed with false as the second argument, unlike EItems,
                        // which pass their alias flag.
                        InsertIdentifier(dummyItem, false);
                    }
                    else
                    {
                        // A Tag that is neither a string nor a Resource, including null, falls
                        // through every branch and inserts nothing.
                        Resource resource = dgv_Items.SelectedRows[0].Tag as Resource;
                        if (resource != null)
                        {
                            // HDAItem is tested before EItem and the plain case, so an HDAItem
                            // always gets the aggregate call form.
                            HDAItem hdaItem = resource as HDAItem;
                            if (hdaItem != null)
                            {
                                // Unlike the fallback below, this appends at the end of the text
                                // rather than at the caret. For alias Tank1, aggregate Average, a
                                // one-minute span and a zero end, it produces "Tank1"("Average",
                                // 60000,0), with a space after the first comma that the
                                // double-click form lacks.
                                tb_Expression.Text = tb_Expression.Text + String.Format("\"{0}\"(\"{1}\", {2},{3})", resource.Alias, hdaItem.CalculatedAggregate, hdaItem.CalculatedTimespan.TotalMilliseconds, hdaItem.CalculatedEndAt.TotalMilliseconds);
                            }
                            else
                            {
                                EItem eItem = resource as EItem;
                                if (eItem != null)
                                {
                                    // The identifier text comes from CsvCalculationFile. The flag
                                    // is true only when ReferToAlias is set and the alias is
                                    // non-empty, so an empty alias forces false even with
                                    // ReferToAlias on.
                                    InsertIdentifier(CsvCalculationFile.GetCalculationIdentifier(eItem), eItem.ReferToAlias && !string.IsNullOrEmpty(eItem.Alias));
                                }
                                else
                                {

                                    // Chooses the call name by the same flag rule, but the
                                    // argument is the alias in both cases. With alias Flow,
                                    // ReferToAlias true gives Alias("Flow") and false gives
                                    // Item("Flow"); an empty alias gives Item("").
                                    string aItem = (resource.ReferToAlias && !string.IsNullOrEmpty(resource.Alias) ? "Alias" : "Item") + "(\"" + resource.Alias + "\")";
                                    // Insert at SelectionStart places the text at the caret, or
                                    // before any selected text without replacing it. With the
                                    // caret at 0 the identifier lands at the very start.
                                    tb_Expression.Text = tb_Expression.Text.Insert(tb_Expression.SelectionStart, aItem);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
