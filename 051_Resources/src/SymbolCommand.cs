/*
 * Classifies one command text for one stock symbol into a TMX command kind and a buy, sell or
 * trade event. The constructor stores both strings, builds the browse path from them, then derives
 * the event type by a substring test and the command kind by matching the text against a table of
 * anchored, case-insensitive regular expressions. Read answers every call with the reply "1" and
 * an empty property set.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Resources
{
    /// <summary>
    /// Both classifications are fixed when the item is constructed and are not recomputed if
    /// sCommand is later changed.
    /// </summary>
    [Serializable()]
    public class SymbolCommand : EItem
    {
        /// <summary>
        /// The List of TMX Commands Supported
        /// </summary>
        public enum TMXCommands
        {
            Bid,
            Bid_Size,
            Bid_Num,
            Bid_Num_Broker,
            Bid_Num_Size,
            Bid_Num_Order,
            Bid_Num_Time,
            Bid_Best,
            Bid_Best_Broker,
            Bid_Best_Size,
            Bid_Best_Order,
            Bid_Best_Time,
            Ask,
            Ask_Size,
            Ask_Num,
            Ask_Num_Broker,
            Ask_Num_Size,
            Ask_Num_Order,
            Ask_Num_Time,
            Ask_Best,
            Ask_Best_Broker,
            Ask_Best_Size,
            Ask_Best_Order,
            Ask_Best_Time,
            Last,
            Last_TimeStamp,
            Last_Broker_Number_Buy,
            Last_Broker_Number_Sell,
            Last_Volume,
            Last_Price,
            Last_Market,
            Last_Trade_Number,
            Volume,
            /// <summary>
            /// Returned by GetCommand when no pattern matches the command text.
            /// </summary>
            Unused
        };
        /// <summary>
        /// The List of Events Supported
        /// </summary>
        public enum EventType {
            Buy,
            Sell,
            Trade
        }

        public string sSymbol;
        public string sCommand;
        public int m_Index = 0;
        /// <summary>
        /// Starts empty and becomes "1" once Read has run.
        /// </summary>
        public string sReply = "";
        public TMXCommands TMXCommand;
        public EventType CommandType;
        /// <summary>
        /// Every pattern is anchored at both ends, so it must match the whole text; numbered forms
        /// need trailing digits, as in "Bid_Broker_3", and the Best_Order forms also accept digits
        /// with no underscore, as in "Ask_Best_Order2". The anchors keep the patterns from
        /// overlapping: "Ask_Best_2" fits only the Ask_Best entry, because ^Ask_ must be followed
        /// directly by digits.
        /// </summary>
        Dictionary<string, TMXCommands> CommandDictionary = new Dictionary<string, TMXCommands>
        {
            {"(^Ask$)" , TMXCommands.Ask},
            {"(^Ask Size$)", TMXCommands.Ask_Size},
            {"(^Ask_)(\\d+$)", TMXCommands.Ask_Num},
            {"(^Ask_Broker_)(\\d+$)", TMXCommands.Ask_Num_Broker},
            {"(^Ask_Size_)(\\d+$)", TMXCommands.Ask_Num_Size},
            {"(^Ask_Order_)(\\d+$)", TMXCommands.Ask_Num_Order},
            {"(^Ask_Time_)(\\d+$)", TMXCommands.Ask_Num_Time},
            {"(^Ask_Best_)(\\d+$)", TMXCommands.Ask_Best},
            {"(^Ask_Best_Broker_)(\\d+$)", TMXCommands.Ask_Best_Broker},
            {"(^Ask_Best_Size_)(\\d+$)", TMXCommands.Ask_Best_Size},
            {"(^Ask_Best_Order_?)(\\d+$)", TMXCommands.Ask_Best_Order},
            {"(^Ask_Best_Time_)(\\d+$)", TMXCommands.Ask_Best_Time},
            {"(^Bid$)" , TMXCommands.Bid},
            {"(^Bid Size$)", TMXCommands.Bid_Size},
            {"(^Bid_)(\\d+$)", TMXCommands.Bid_Num},
            {"(^Bid_Broker_)(\\d+$)", TMXCommands.Bid_Num_Broker},
            {"(^Bid_Size_)(\\d+$)", TMXCommands.Bid_Num_Size},
            {"(^Bid_Order_)(\\d+$)", TMXCommands.Bid_Num_Order},
            {"(^Bid_Time_)(\\d+$)", TMXCommands.Bid_Num_Time},
            {"(^Bid_Best_)(\\d+$)", TMXCommands.Bid_Best},
            {"(^Bid_Best_Broker_)(\\d+$)", TMXCommands.Bid_Best_Broker},
            {"(^Bid_Best_Size_)(\\d+$)", TMXCommands.Bid_Best_Size},
            {"(^Bid_Best_Order_?)(\\d+$)", TMXCommands.Bid_Best_Order},
            {"(^Bid_Best_Time_)(\\d+$)", TMXCommands.Bid_Best_Time},
            {"(^Last$)", TMXCommands.Last},
            {"(^Last_TimeStamp$)", TMXCommands.Last_TimeStamp},
            {"(^Last_Broker_Number_Buy$)", TMXCommands.Last_Broker_Number_Buy},
            {"(^Last_Broker_Number_Sell$)", TMXCommands.Last_Broker_Number_Sell},
            {"(^Last_Volume$)", TMXCommands.Last_Volume},
            {"(^Last_Price$)", TMXCommands.Last_Price},
            {"(^Last_Market$)", TMXCommands.Last_Market},
            {"(^Last_Trade_Number$)", TMXCommands.Last_Trade_Number},
            {"(^Volume$)", TMXCommands.Volume}
        };

        public SymbolCommand(string sSym, string sCommandText) : base(null, null)
        {
            sSymbol = sSym;
            sCommand = sCommandText;
            // The two parts are joined with no separator, so symbol "XYZ" and command "Bid" give
            // "XYZBid".
            BrowsePath = sSymbol + sCommand;
            SetCommandType(sCommand);
            // An unrecognised command leaves TMXCommand as Unused rather than throwing.
            TMXCommand = GetCommand(sCommandText);
        }

        /// <summary>
        /// Consults no data source: it only sets the reply to "1" and returns a new, empty
        /// ItemProperties.
        /// </summary>
        public override ItemProperties Read()
        {
            sReply = "1";
            return new ItemProperties();
        }

        private void SetCommandType(string sCommandText)
        {
            // Ask is tested before Bid with a case-sensitive substring check, so any text
            // containing "Ask" gives Sell, otherwise "Bid" gives Buy, and the rest, including
            // every Last and Volume command, gives Trade. A null command text throws here.
            if (sCommandText.Contains("Ask"))
                CommandType = EventType.Sell;
            else if (sCommandText.Contains("Bid"))
                CommandType = EventType.Buy;
            else
                CommandType = EventType.Trade;
        }

        /// <summary>
        /// Returns the kind of the first matching pattern; the digits captured by the second group
        /// are not returned.
        /// </summary>
        public TMXCommands GetCommand(string sCommand)
        {
            foreach (KeyValuePair<string, TMXCommands> kvp in CommandDictionary)
            {
                Regex rgx = new Regex(kvp.Key, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                var m = rgx.Match(sCommand);
                if (m.Success)
                    return kvp.Value;
            }
            // Reached for texts such as "Ask Best" or an empty string, which no anchored pattern
            // accepts.
            return TMXCommands.Unused;
        }
    }
}
