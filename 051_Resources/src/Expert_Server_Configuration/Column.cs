/*
 * Works out the value, and whether it is enabled, for one column of an item, chosen by the
 * column's ItemID. One GetColumnValue overload reads from a list of UAItem attributes. There
 * ItemID has the form "Name[Property]", the named attribute's Properties object is read by
 * reflection, and timestamps and quality are turned into text. The other overload and
 * ColumnEnabled read an ItemInformation, where ItemID is a plain property name. For calculation
 * items, those two redirect the Source* columns to the expression and calculation fields. Nothing
 * is cached, so each call parses ItemID and repeats the reflection lookup again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resources;

#pragma warning disable IDE0041 
#pragma warning disable IDE1006 
#pragma warning disable IDE0060 

namespace Expert_Server_Configuration
{
    public class Column
    {
        public string ColumnName { get; set; }
        /// <summary>
        /// Two forms are used: the UAItem overload expects "Name[Property]", such as "Source
        /// Value[Value]", while the ItemInformation overload and ColumnEnabled use it directly as a
        /// property name such as "SourceName".
        /// </summary>
        public string ItemID { get; set; }
        public int ColumnWidth { get; set; }

        public object GetColumnValue(UAItem bridgeitem, List<UAItem> attributelist)
        {  
            object columnvalue = GetValue(bridgeitem, attributelist);
            return columnvalue;
        }

        private object GetValue(UAItem bridgeitem, List<UAItem> attributelist)
        {

            string property = GetProperty(ItemID); //Source Value[Value]
            string itemname = GetItem(ItemID); //Source Value


            object value = null;
            // An attribute named "Item Type" must be present, or expressionitem is null and
            // reading its Properties throws; a null Value sends the item to the non-calculation
            // branch.
            UAItem expressionitem = attributelist.FirstOrDefault(att => att?.UserFriendlyName == "Item Type");
            if (expressionitem.Properties.Value?.ToString() == "Calculation")
            {
                //Calculation
                switch (itemname)
                {
                    case "Source Item ID":
                        // For calculation items the Source Item ID column shows the "Expression"
                        // attribute's value instead, or null if that attribute is missing.
                        value = attributelist.FirstOrDefault(att => att?.UserFriendlyName == "Expression")?.Properties.Value;
                        break;
                    case "Source Name":
                        value = bridgeitem.GetOriginalName;
                        break;
                    case "Source Item":
                        // GetProperty returns null when the Properties type has no property with
                        // the bracketed name, and the GetValue call on it then throws.
                        value = bridgeitem?.Properties.GetType().GetProperty(property).GetValue(bridgeitem.Properties, null);
                        break;                    
                    default:
                        // Any other name is matched against UserFriendlyName; because the
                        // null-conditional stops the whole chain, a missing attribute gives null
                        // rather than an exception.
                        var item = attributelist.FirstOrDefault(att => att?.UserFriendlyName == itemname);
                        value = item?.Properties.GetType().GetProperty(property).GetValue(item.Properties, null);
                        break;
                }

                //the datatype returned does not match with the original Data Type
                if (property.ToLower() == "sourcetimestamp" && value != null)                 
                {
                    // Timestamps are shown as local long time text. The cast throws if the value
                    // is not a DateTime.
                    DateTime ts = (DateTime)value;
                    ts = ts.ToLocalTime();
                    value = ts.ToLongTimeString();

                }
                else if (property.ToLower() == "quality" && value != null)
                {
                    // Quality is shown as the code from GetQualityCode followed by the raw number
                    // in parentheses. A value that does not parse as Int16 is shown as the raw text twice.
                    if (Int16.TryParse(value.ToString(), out short calcvalue))
                        value = (UAServer.GetQualityCode(calcvalue).ToString()) + " (" + value?.ToString() + ")";
                    else
                        value = value.ToString() + " (" + value?.ToString() + ")";
                }
            }
            else
            {
                // Non-calculation items read every column from the matching attribute; if none
                // matches, the value is null and both conversions below are skipped.
                UAItem item = attributelist.FirstOrDefault(att => att?.UserFriendlyName == itemname);
                value = item != null ? item.Properties.GetType().GetProperty(property).GetValue(item.Properties, null) : null;

                //the datatype returned does not match with the original Data Type
                if (property.ToLower() == "sourcetimestamp" && value != null)
                {
                    // Same local long-time conversion as the calculation branch, with the same
                    // requirement that the value is a DateTime.
                    DateTime ts = (DateTime)value;
                    ts = ts.ToLocalTime();
                    value = ts.ToLongTimeString();

                }
                else if (property.ToLower() == "quality" && value != null)
                {
                    if (Int16.TryParse(value.ToString(), out short intvalue))
                        value = (UAServer.GetQualityCode(intvalue).ToString()) + " (" + value?.ToString() + ")";
                    else
                        value = value.ToString() + " (" + value?.ToString() + ")";
                        
                }
            }
            return value;
        }


        private string GetItem(string itemID)
        {
            string item = ItemID.Substring(0, ItemID.IndexOf('['));
            return item;
        }

        private string GetProperty(string itemID)
        {
            // Takes the text between the first '[' and the first ']': for "Source Value[Value]"
            // the '[' is at 12 and the ']' at 18, giving Substring(13, 5) = "Value". A missing ']'
            // gives a negative length and Substring throws.
            string property = ItemID.Substring(ItemID.IndexOf('[') + 1, ItemID.IndexOf(']') - (ItemID.IndexOf('[') + 1));
            return property;

        }

        internal string GetItemName()
        {
            return GetItem(ItemID);
        }

        public object GetColumnValue(ItemInformation iteminfo)
        {
            object value = null;

            string itemType = iteminfo.ItemType;

            // For calculation items, SourceItemID shows the expression, SourceName shows the
            // source name, and SourceValue, SourceDatatype, SourceQuality and SourceTimeStamp show
            // the calculated results.
            if (itemType == "Calculation")
            {
                switch (ItemID)
                {
                    case "SourceItemID":
                        value = iteminfo.Expression;
                        break;
                    case "SourceName":
                        value = iteminfo.SourceName;
                        break;
                    case "SourceValue":
                        value = iteminfo.CalculationValue;
                        break;
                    case "SourceDatatype":
                        value = iteminfo.CalculationDataType;
                        break;
                    case "SourceQuality":
                        value = iteminfo.CalculationQuality;
                        break;
                    case "SourceTimeStamp":
                        value = iteminfo.CalculationTimeStamp;
                        break;
                    default: 
                        // Other columns use ItemID as a property name on ItemInformation; a name
                        // with no such public property makes GetProperty return null and the call
                        // throw.
                        value = iteminfo.GetType().GetProperty(ItemID).GetValue(iteminfo, null);
                        break;
                }               
            }
            else
            {
                // UpdateCount is answered with 0 before any reflection, so it needs no matching
                // property.
                if (ItemID == "UpdateCount")
                    return 0;

                value = iteminfo.GetType().GetProperty(ItemID).GetValue(iteminfo, null);

                // PropertyInfo.ToString() gives type and name, such as "System.String
                // SourceDatatype", so this matches when the name or the type contains "datatype";
                // the value text is then cut to its last dot-separated part, so "System.Int32"
                // becomes "Int32".
                if (value != null && iteminfo.GetType().GetProperty(ItemID).ToString().ToLower().Contains("datatype"))
                {                      
                    var typeparts = value.ToString().Split('.');
                    if (typeparts.Count() > 0)
                        value = typeparts[typeparts.Count() - 1];
                }
                
            }
            return value;
        }

        public bool ColumnEnabled(ItemInformation iteminfo)
        {
            bool value = true;

            string itemType = iteminfo.ItemType;
            if (itemType == "Calculation")
            {
                // Uses the same column mapping as GetColumnValue but reads the EnabledMembers
                // flags; an ItemID not listed here leaves the column enabled.
                switch (ItemID)
                {
                    case "SourceItemID":
                        value = iteminfo.EnabledMembers.Expression;
                        break;
                    case "SourceName":
                        value = iteminfo.EnabledMembers.SourceName;
                        break;
                    case "SourceValue":
                        value = iteminfo.EnabledMembers.CalculationValue;
                        break;
                    case "SourceDatatype":
                        value = iteminfo.EnabledMembers.CalculationDataType;
                        break;
                    case "SourceQuality":
                        value = iteminfo.EnabledMembers.CalculationQuality;
                        break;
                    case "SourceTimeStamp":
                        value = iteminfo.EnabledMembers.CalculationTimeStamp;
                        break;
                }
            }
            else
            {
                // Always enabled, in line with the constant 0 that GetColumnValue returns for this
                // column.
                if (ItemID == "UpdateCount")
                    return true;

                // The cast needs the reflected property to hold a bool; a missing property or a
                // null value throws.
                value = (bool)iteminfo.EnabledMembers.GetType().GetProperty(ItemID).GetValue(iteminfo.EnabledMembers, null);
            
            }
            return value;
        }

    }
}




#pragma warning restore IDE1006 
#pragma warning restore IDE0060 
#pragma warning restore IDE0041
