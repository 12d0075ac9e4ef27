/*
 * Builds expression strings for virtual items in two formats, one nested struct each. Integer
 * overloads convert their arguments with ToString and forward to string overloads that fill a
 * format template. Arguments are inserted exactly as given, with no checking of ranges or order.
 * The delegate types that follow declare callback shapes for checking exceptions, adding and
 * subscribing items, creating virtual items and managing calculations; they carry no behaviour
 * here.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using Debugging;

namespace Resources
{
    public partial class VirtualItemProperties : System.Windows.Forms.Form
    {
        private struct FenvovoExpression
        {
            /// <summary>
            /// Joins the arguments with commas and drops the trailing one: (1, 2, 3) gives
            /// User("1,2,3",mod(time("total"))). At least one argument is needed, since with none
            /// Remove gets index -1 and throws ArgumentOutOfRangeException.
            /// </summary>
            public static string WriteUserExpression(params object[] args)
            {
                string str = "";
                foreach (var arg in args)
                {
                    str += arg.ToString() + ",";
                }
                str = str.Remove(str.Length - 1, 1);
                return string.Format("User(\"{0}\",mod(time(\"total\")))", str);
            }
            public static string WriteRandomExpression(int scan_rate, int minimum, int maximum)
            {
                return WriteRandomExpression(scan_rate.ToString(), minimum.ToString(), maximum.ToString());
            }
            /// <summary>
            /// Scan rate comes first in the output: ("500", "0", "10") gives Random(500,0,10).
            /// </summary>
            public static string WriteRandomExpression(string scan_rate, string minimum, string maximum)
            {
                return string.Format("Random({0},{1},{2})",scan_rate,minimum,maximum);
            }
            public static string WriteRampExpressionChangeAmount(int minimum, int maximum, int increment, int scan_rate)
            {
                return WriteRampExpressionChangeAmount(minimum.ToString(), maximum.ToString(), increment.ToString(), scan_rate.ToString());
            }
            /// <summary>
            /// The output order differs from the parameter order: min 0, max 10, increment 1 and
            /// scan 500 give Ramp(500,0,10,1).
            /// </summary>
            public static string WriteRampExpressionChangeAmount(string minimum, string maximum, string increment, string scan_rate)
            {
                return string.Format("Ramp({0},{1},{2},{3})",scan_rate,minimum,maximum,increment);
            }
            public static string WriteSineExpression(int minimum, int maximum, int period, int scan_rate)
            {
                return WriteSineExpression(minimum.ToString(), maximum.ToString(), period.ToString(), scan_rate.ToString());
            }
            public static string WriteSineExpression(string minimum, string maximum, string period, string scan_rate)
            {
                // Keeps the parameter order, with scan rate last; Cosine below moves scan rate to
                // the front instead.
                return string.Format("Sine({0},{1},{2},{3})", minimum, maximum, period, scan_rate);
            }
            public static string WriteCosineExpression(int minimum, int maximum, int frequency, int scan_rate)
            {
                return WriteCosineExpression(minimum.ToString(), maximum.ToString(), frequency.ToString(), scan_rate.ToString());
            }
            public static string WriteCosineExpression(string minimum, string maximum, string frequency, string scan_rate)
            {
                // Min 0, max 10, frequency 2 and scan 500 give Cosine(500,0,10,2).
                return string.Format("Cosine({0},{1},{2},{3})",scan_rate,minimum,maximum,frequency);
            }

        }
        private struct ExpertExpression
        {
            public static string WriteArrayExpression(params object[] args)
            {
                string str = "";
                foreach(var arg in args)
                {
                    str += arg.ToString() + ",";
                }
                str = str.Remove(str.Length - 1, 1);
                // Also passes the argument count as the modulus: (4, 5, 6) gives
                // Array("4,5,6",mod(time("total"),3)). It needs at least one argument, for the
                // same reason as WriteUserExpression.
                return string.Format("Array(\"{0}\",mod(time(\"total\"),{1}))", str, args.Count());
            }
            public static string WriteRandomExpression(int minimum, int maximum)
            {
                return WriteRandomExpression(minimum.ToString(), maximum.ToString());
            }
            public static string WriteRandomExpression(string minimum, string maximum)
            {
                // Only minimum and maximum are written; there is no scan rate in this format.
                return string.Format("Random({0},{1})", minimum, maximum);
            }
            public static string WriteRampExpressionPeriod(int minimum, int maximum, int period, int scan_rate)
            {
                return WriteRampExpressionPeriod(minimum.ToString(), maximum.ToString(), period.ToString(), scan_rate.ToString());
            }
            public static string WriteRampExpressionPeriod(string minimum, string maximum, string period, string scan_rate)
            {
                // Total time is wrapped into the period and floored to a multiple of scan_rate
                // before scaling across the range. With min 0, max 100, period 10 and scan 2, read
                // as ordinary arithmetic, time 7 gives Floor(7/2)*2 = 6, so 0 + 100*6/10 = 60.
                return string.Format("{0} + ({1} - {0}) * (Floor(MOD(time(\"total\"), {2}) /{3})*{3})/{2}", minimum, maximum, period, scan_rate);
            }
            public static string WriteRampExpressionChangeAmount(int minimum, int maximum, int change_amount, int scan_rate)
            {
                return WriteRampExpressionChangeAmount(minimum.ToString(), maximum.ToString(), change_amount.ToString(), scan_rate.ToString());
            }
            public static string WriteRampExpressionChangeAmount(string minimum, string maximum, string change_amount, string scan_rate)
            {
                // Steps by change_amount once per scan_rate and wraps after Ceiling(range/change)
                // steps. With min 0, max 10, change 3 and scan 1, Ceiling(10/3) is 4, so the
                // values cycle 0, 3, 6, 9.
                return string.Format("{0} + ({2} * MOD(Quotient(time(\"total\"),{3}), ABS(Ceiling(({1} - {0}) / {2}))))", minimum, maximum, change_amount, scan_rate);
            }
            public static string WriteSineExpression(int minimum, int maximum, int period, int scan_rate)
            {
                return WriteSineExpression(minimum.ToString(), maximum.ToString(), period.ToString(), scan_rate.ToString());
            }
            public static string WriteSineExpression(string minimum, string maximum, string period, string scan_rate)
            {
                // Centres on the midpoint with half the range as amplitude: min 0 and max 10 give
                // 5 + 5*sin(...). Time is floored to scan_rate steps within the period before the
                // angle is computed.
                return string.Format("({0} + {1}) / 2 + ((({1} - {0}) / 2) * sin((Floor((MOD(time(\"total\"),{2}))/{3})*{3}) * 2 * pi() / {2}))", minimum, maximum, period, scan_rate);
            }
            public static string WriteCosineExpression(int minimum, int maximum, int period, int scan_rate)
            {
                return WriteCosineExpression(minimum.ToString(), maximum.ToString(), period.ToString(), scan_rate.ToString());
            }
            public static string WriteCosineExpression(string minimum, string maximum, string period, string scan_rate)
            {
                // Same construction as the Sine expression but with cos, so at time 0 it starts at
                // the maximum rather than the midpoint.
                return string.Format("({0} + {1}) / 2 + ((({1} - {0}) / 2) * cos((Floor((MOD(time(\"total\"),{2}))/{3})*{3}) * 2 * pi() / {2}))", minimum, maximum, period, scan_rate);
            }
        }



        #region delegates

        public delegate void delVoidCheckWindowsException(Exception e, String UserFriendlyMessage, bool StartTread);
        public delegate void dItemAdded(EItem item);
        /// <summary>
        /// The list is passed by ref so the callee can add items from the tree node into the
        /// caller's list.
        /// </summary>
        public delegate void delVoidGrabAllTreeChildItems(TreeNode tn, ref List<EItem> items);

        /// <summary>
        /// Carries the full set of virtual item settings, from the target server, item type,
        /// destination and input resources to expression, output value, update rate and the
        /// quality, disconnection and last-written-value flags.
        /// </summary>
        public delegate EVirtualItem delVirtualItemCreateVirtualItem(EVirtualServer server, bool bSubscribe, Type _VItemType, EItem DestinationItem, List<Resource> Items, string sVirtualName, string sExpression, string _sOutputValue, int iUpdateRate, bool _bCheckQuality, bool _bBridgeServerDisconnection, bool bCheckLastWrittenValue);
        public delegate void delVoidSubscribeItem(EItem item);
        public delegate void delVoidVirtualItem(EVirtualItem item);
        public delegate void AddCalculationDelegate(List<Resource> inputs, Resources.InterProcess.CsvCalculationFile item);
        /// <summary>
        /// bJustCheckName lets the callee test only the name instead of the whole calculation
        /// definition.
        /// </summary>
        public delegate bool delboolisCalculationAlreadyInListView(EVirtualServer serv, string sname, List<Resource> _inputitems, EItem _DestinationItem, string _Expression, bool bJustCheckName);
        public delegate void ApplyCalculationEditDelegate();
        public delegate bool CheckExistingCalculationDelegate(string name);
        #endregion
    }
}
