/*
 * Turns configured list columns into cell values and orders list view rows. A Column reads its
 * value by reflection in one of two ways. It can parse an ItemID shaped "Name[Property]" and read
 * that property from the matching attribute's Properties object. It can also treat ItemID as a
 * property name of ItemInformation. Calculation items get their own source-side mapping in both
 * paths, and timestamps and quality codes are turned into display text. ListViewColumnSorter
 * compares two rows by the text of one chosen column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace UAServerTab
{
    using System.Collections;
    using Expert_Server_Configuration;
    using Resources;

    public partial class UAServerTab : UserControl
    {
        #region NESTED TYPES

        /// <summary>
        /// One displayed column: its header text, its width, and an ItemID that says where the cell
        /// value is read from.
        /// </summary>
        public class Column
        {
            public string ColumnName { get; set; }
            public string ItemID { get; set; }
            public int ColumnWidth { get; set; }

            /// <summary>
            /// Used with the attribute list of one item; the ItemID here must have the
            /// "Name[Property]" form.
            /// </summary>
            internal object GetColumnValue(UAItem bridgeitem, List<UAItem> attributelist)
            {
                Object value = GetValue(bridgeitem, attributelist);
                return value;
            }

            private object GetValue(UAItem bridgeitem, List<UAItem> attributelist)
            {
                var prop = GetProperty(ItemID);
                var itemname = GetItem(ItemID);
                object value = null;

                // The attribute named "Item Type" decides the branch, so the list must contain it;
                // its value "Calculation" selects the calculation mapping.
                var typeitem = attributelist.FirstOrDefault(att => att?.UserFriendlyName == "Item Type");

                //IOI/Treeview Calculations
                if (typeitem.Properties.Value?.ToString() == "Calculation")
                {

                    switch (itemname)
                    {
                        // For a calculation there is no real source item, so the source ID column
                        // shows the stored Expression attribute instead.
                        case "Source Item ID":
                            {
                                //Source item is the Expession to be Calculated 
                                value = attributelist.FirstOrDefault(att => att?.UserFriendlyName == "Expression")?.Properties.Value;
                                break;
                            }
                        case "Source Name":
                            {
                                value = bridgeitem.GetOriginalName;
                                break;
                            }
                        // Reads the property from the item's own Properties rather than from one
                        // of its attributes.
                        case "Source Item":
                            {
                                value = bridgeitem?.Properties.GetType().GetProperty(prop).GetValue(bridgeitem.Properties, null);
                                break;
                            }
                        default:
                            {
                                // Any other name is looked up among the attributes; if none
                                // matches, the null-conditional chain leaves value null.
                                var calcitem = attributelist.FirstOrDefault(att => att?.UserFriendlyName == itemname);
                                value = calcitem?.Properties.GetType().GetProperty(prop).GetValue(calcitem.Properties, null);
                                break;
                            }

                    }

                    // The cast needs a boxed DateTime; the value is shown as a local time-of-day
                    // string from ToLongTimeString.
                    if (prop.ToLower() == "sourcetimestamp")
                    {
                        var temp = (DateTime)value;
                        temp = temp.ToLocalTime();
                        value = temp.ToLongTimeString();
                    }
                    else if (prop.ToLower() == "quality")
                    {
                        // Numeric quality text such as "192" becomes the UAServer.GetQualityCode
                        // result followed by " (192)". Text that does not parse is shown twice, as
                        // "x (x)".
                        Int16 qualval;
                        if (Int16.TryParse(value?.ToString(), out qualval))
                            value = UAServer.GetQualityCode(qualval).ToString() + " (" + value + ")";
                        else value = value?.ToString() + " (" + value + ")";
                    }
                }
                else
                {
                    // Non-calculation items take every column from the attribute whose friendly
                    // name equals the Name part of ItemID.
                    var obj = attributelist.FirstOrDefault(att => att?.UserFriendlyName == itemname);
                    value = obj?.Properties.GetType().GetProperty(prop).GetValue(obj.Properties, null);
                    if (prop.ToLower() == "sourcetimestamp")
                    {
                        var temp = (DateTime)value;
                        temp = temp.ToLocalTime();
                        value = temp.ToLongTimeString();
                    }
                    else if (prop.ToLower() == "quality")
                    {
                        Int16 qualval;
                        if (Int16.TryParse(value.ToString(),out qualval))
                            value = UAServer.GetQualityCode(qualval).ToString() + " (" + value + ")";
                        else value = value.ToString() + " (" + value + ")";
                    }
                }
                return value;
            }

            /// <summary>
            /// Returns the part of ItemID before '['. For "Source Item[Quality]" that is "Source
            /// Item". Without a '[' IndexOf gives -1 and Substring throws.
            /// </summary>
            private string GetItem(string itemID)
            {
                var item = ItemID.Substring(0, ItemID.IndexOf('['));
                return item;
            }
            /// <summary>
            /// Returns the text between '[' and ']'. For "Source Item[Quality]", '[' is at 11, so
            /// startpos is 12 and ']' is at 19, giving length 7 and the result "Quality".
            /// </summary>
            private string GetProperty(string itemID)
            {
                int startpos = ItemID.IndexOf('[') + 1;
                var item = ItemID.Substring(startpos, ItemID.IndexOf(']') - (startpos));
                return item;
            }

            internal string GetItemName()
            {
                return GetItem(ItemID);
            }

            /// <summary>
            /// In this overload ItemID is a plain property name of ItemInformation, such as
            /// "SourceValue", with no brackets.
            /// </summary>
            internal object GetColumnValue(ItemInformation iteminfo)
            {
                object value = null;

                switch (iteminfo.ItemType)
                {
                    case "Calculation":
                        {
                            // This reflective read runs for every calculation column before the
                            // switch. The ItemID must therefore name an existing property, or
                            // GetProperty returns null and the call fails.
                            value = iteminfo.GetType().GetProperty(ItemID).GetValue(iteminfo, null);
                            // The six source-side names are replaced by the calculation's own
                            // expression, name, value, data type, quality and timestamp. Other
                            // names keep the value read by reflection.
                            switch (ItemID)
                            {
                                case "SourceItemID":
                                    {
                                        //Source item is the Expession to be Calculated 
                                        value = iteminfo.Expression;
                                        break;
                                    }
                                case "SourceName":
                                    {
                                        value = iteminfo.SourceName;
                                        break;
                                    }
                                case "SourceValue":
                                    {
                                        value = iteminfo.CalculationValue;
                                        break;
                                    }
                                case "SourceDatatype":
                                    {
                                        value =iteminfo.CalculationDataType;
                                        break;
                                    }
                                case "SourceQuality":
                                    {
                                        value = iteminfo.CalculationQuality;
                                        break;
                                    }
                                case "SourceTimeStamp":
                                    {
                                        value = iteminfo.CalculationTimeStamp;
                                        break;
                                    }
                                default:
                                    {
                                        value = iteminfo.GetType().GetProperty(ItemID).GetValue(iteminfo, null);
                                        break;
                                    }
                            }
                           break;
                        }
                    // Any other item type reads the named property directly.
                    default:
                        {
                            value = iteminfo.GetType().GetProperty(ItemID).GetValue(iteminfo, null);
                            break;
                        }
                }

                return value;
            }
        }

        /// <summary>
        /// Gives list view columns their position numbers so code can reach cells by index.
        /// </summary>
        private enum BridgeListViewColumns
        {
            BridgeState = 0,
            BridgeStatus = 1,
            Alarm = 2,
            SourceComputer = 3,
            DestinationComputer = 4,
            SourceServer = 5,
            DestinationServer = 6,
            SourceItemID = 7,
            DestinationItemID = 8,
            SourceItemName = 9,
            DestinationItemName = 10,
            SourceItemValue = 11,
            DestinationItemValue = 12,
            SourceItemTimestamp = 13,
            DestinationItemTimestamp = 14,
            SourceItemQuality = 15,
            DestinationItemQuality = 16,
            UpdateRate = 17,
            SourceItemDatatype = 18,
            DestinationItemDatatype = 19,
            Enabled = 20,
            MarkForDeletion = 21,
            Paused = 22,
            Expression = 23,
            SourceItemAlias = 24,
            DestinationItemAlias = 25,
            ItemType = 26
        }

        /// <summary>
        /// Kinds of change that can be reported about a bridge: name, server, closing, or an
        /// incoming message.
        /// </summary>
        public enum BridgePropertyChangedEvents
        {
            NameChange = 0,
            ServerChange = 1,
            Closed = 2,
            MessageRecieved = 3
        }
        #endregion
    }


    /// <summary>
    /// Orders list view rows by the text of the subitem at SortColumn. It is meant to be assigned
    /// as a list view's item sorter.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        private int ColumnToSort;
        private SortOrder OrderOfSort;
        private CaseInsensitiveComparer ObjectCompare;

        public ListViewColumnSorter()
        {
            // By default it uses the first column with no ordering, so every comparison returns 0
            // until Order is set.
            ColumnToSort = 0;

            OrderOfSort = SortOrder.None;

            ObjectCompare = new CaseInsensitiveComparer();
        }
        public int Compare(object x, object y)
        {
            int compareResult;
            ListViewItem listviewX, listviewY;
            listviewX = (ListViewItem)x;
            listviewY = (ListViewItem)y;
            // Both rows must have a subitem at ColumnToSort, or the indexer throws. Texts are
            // compared ignoring case, so "abc" and "ABC" give 0.
            compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);

            if (OrderOfSort == SortOrder.Ascending)
            {
                return (compareResult);
            }
            else if (OrderOfSort == SortOrder.Descending)
            {
                // Descending reverses the ascending result: if "a" compares to "b" as negative, it
                // is returned as positive.
                return (-compareResult);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Changing the column does not reset Order; callers set both before the list re-sorts.
        /// </summary>
        public int SortColumn
        {
            set
            {
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        public SortOrder Order
        {
            set
            {
                OrderOfSort = value;
            }
            get
            {
                return OrderOfSort;
            }
        }

    }


}
