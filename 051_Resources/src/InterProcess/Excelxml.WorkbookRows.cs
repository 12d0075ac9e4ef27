/*
 * Converts items into spreadsheet XML rows and reads CSV import files back into record lists.
 * CreateItem walks a caller-chosen column list and emits one string-typed cell for each recognised
 * column. It takes source values from the item itself or, for a virtual item, from its first
 * input. It takes destination values from the virtual item's DestinationItem.
 * LoadCalculationCsvFile reads a calculation map file straight into CsvCalculationFile records and
 * reports failures through an error list and a message box. LoadCsvFile detects the delimiter,
 * parses CsvFile records while keeping their raw text, requires the item-identifying columns, and
 * then passes records, raw lines, columns and delimiter to CheckForCSVErrors for filtering.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Debugging;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Xi.Common.Support;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {
        /// <summary>
        /// Create a row in the xml file based on the names of the columns to be included
        /// </summary>
        /// <param name="cols"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <seealso cref="ItemController.WriteToCsv(object)" />
        private static XElement CreateItem(List<ExcelColumns.Column> cols, EItem item)
        {

            // Each call returns a new Row whose cells are appended in the same order as cols, so
            // the caller's column list fixes the column order in the output; AutoFitHeight is set
            // to 0 on the row.
            XElement row = new XElement(ns + "Row");
            row.SetAttributeValue(ss + "AutoFitHeight", 0);

            // cell and data are reassigned at the start of every case, so each column gets fresh
            // elements and nothing already added is reused. A column value with no matching case
            // below adds no cell at all, which leaves the row with fewer cells than cols has
            // entries.
            XElement cell = null;
            XElement data = null;

            foreach (ExcelColumns.Column col in cols)
            {
                // Every case marks its Data as Type "String", so numeric values such as AppID or
                // UpdateRate are stored as text. For a virtual item, Source columns read from
                // InputItems[0] and Destination columns read from DestinationItem; for any other
                // item, Source columns read from the item itself and most Destination columns
                // write "N/A".
                switch (col)
                {
                    case ExcelColumns.Column.SourceComputer:
                        cell = new XElement(ns + "Cell"); ;
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        // Checks for a virtual item run in this order: a first input that is an
                        // EItem gives its server's computer path, and a first input that is an
                        // EServer gives that server's computer path. No inputs gives "System", and
                        // any other first input gives "N/A". Example: a calculation with no inputs
                        // shows System in this column.
                        if (item is EVirtualItem)
                        {
                            if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EItem).Server.Computer.BrowsePath);
                            else if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EServer)
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EServer).Computer.BrowsePath);
                            else if ((item as EVirtualItem).InputItems.Count == 0)
                                SetxData(data, "System");
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, item.Server.Computer.BrowsePath);
                        cell.Add(data);
                        row.Add(cell);
                        break;


                    case ExcelColumns.Column.DestinationComputer:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            // The computer path is used when the destination item's server has a
                            // computer. A destination on a CSVBundleServer without a computer
                            // gives "CSV". A virtual item with no destination, and every
                            // non-virtual item, gives "N/A".
                            if ((item as EVirtualItem).DestinationItem != null && (item as EVirtualItem).DestinationItem.Server.Computer != null)
                                SetxData(data, (item as EVirtualItem).DestinationItem.Server.Computer.BrowsePath);
                            else if ((item as EVirtualItem).DestinationItem != null && (item as EVirtualItem).DestinationItem.Server is CSVBundleServer)
                                SetxData(data, "CSV");
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;


                    case ExcelColumns.Column.SourceServerAlias:
                        cell = new XElement(ns + "Cell"); ;
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        // Uses the same source selection as SourceComputer, but takes the server
                        // Description and writes "N/A" instead of "System" when there are no
                        // inputs.
                        if (item is EVirtualItem)
                        {
                            if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EItem).Server.Description);
                            else if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EServer)
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EServer).Description);
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, item.Server.Description);
                        cell.Add(data);
                        row.Add(cell);
                        break;
                    case ExcelColumns.Column.DestinationServerAlias:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            // The destination columns from here through DestinationAppID share one
                            // pattern: the value comes from DestinationItem's server when a
                            // destination exists, and is "N/A" otherwise and for every non-virtual
                            // item.
                            if ((item as EVirtualItem).DestinationItem != null)
                                SetxData(data, (item as EVirtualItem).DestinationItem.Server.Description);
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.SourceProgID:
                        cell = new XElement(ns + "Cell"); ;
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        // GetProgIDIdentifier is asked of the first input's server, or of the
                        // input itself when that input is an EServer; other first inputs or no
                        // inputs give "N/A".
                        if (item is EVirtualItem)
                        {
                            if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                            {
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EItem).Server.GetProgIDIdentifier());
                            }
                            else if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EServer)
                            {
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EServer).GetProgIDIdentifier());
                            }

                            else
                            {
                                SetxData(data, "N/A");
                            }
                        }

                        else
                        {
                            SetxData(data, item.Server.GetProgIDIdentifier());
                        }
                        cell.Add(data);
                        row.Add(cell);
                        break;
                    case ExcelColumns.Column.DestinationProgID:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            if ((item as EVirtualItem).DestinationItem != null)
                                SetxData(data, (item as EVirtualItem).DestinationItem.Server.GetProgIDIdentifier());
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.SourceAppID:
                        cell = new XElement(ns + "Cell"); ;
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            // AppID is written in its ToString form, so the cell holds text rather
                            // than a numeric value.
                            if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EItem).Server.AppID.ToString());
                            else if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EServer)
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EServer).AppID.ToString());
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, item.Server.AppID.ToString());
                        cell.Add(data);
                        row.Add(cell);
                        break;
                    case ExcelColumns.Column.DestinationAppID:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            if ((item as EVirtualItem).DestinationItem != null)
                                SetxData(data, (item as EVirtualItem).DestinationItem.Server.AppID.ToString());
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;


                    case ExcelColumns.Column.SourceItemLocation:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        // is_ collects the branch names along the source item's DirectoryPath;
                        // only OPCBranch, VirtualBranch and UABranch entries count, and every
                        // other entry is skipped. A virtual item with no inputs, or whose first
                        // input is not an EItem, gets "N/A".
                        string is_ = "";
                        if (item is EVirtualItem)
                        {
                            if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                            {
                                foreach (BrowseObject bo in ((item as EVirtualItem).InputItems[0] as EItem).DirectoryPath)
                                {
                                    if (bo.ResourceType == typeof(OPCBranch) || bo.ResourceType == typeof(VirtualBranch) || bo.ResourceType == typeof(UABranch))
                                        is_ += bo.Name + "->";
                                }
                                // Strips the trailing "->" left by the loop. Example: branches
                                // Area1 and Tank2 build "Area1->Tank2->", which becomes
                                // "Area1->Tank2". With no branches is_ stays empty. A single
                                // branch with an empty name leaves "->", because the check needs
                                // more than two characters.
                                if (is_.Length > 2)
                                    is_ = is_.Remove(is_.Length - 2, 2);
                            }
                            else
                                is_ = "N/A";
                        }
                        else
                        {
                            foreach (BrowseObject bo in item.DirectoryPath)
                            {
                                if (bo.ResourceType == typeof(OPCBranch) || bo.ResourceType == typeof(VirtualBranch) || bo.ResourceType == typeof(UABranch))
                                    is_ += bo.Name + "->";
                            }
                            if (is_.Length > 2)
                                is_ = is_.Remove(is_.Length - 2, 2);
                        }
                        SetxData(data, is_);
                        cell.Add(data);
                        row.Add(cell);
                        break;
                    case ExcelColumns.Column.DestinationItemLocation:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            if ((item as EVirtualItem).DestinationItem != null)
                            {
                                string ids = "";
                                foreach (BrowseObject bo in (item as EVirtualItem).DestinationItem.DirectoryPath)
                                {
                                    // Unlike the source location, only OPCBranch and UABranch
                                    // entries are joined here, so VirtualBranch entries in the
                                    // destination's path are left out; the trailing separator is
                                    // removed in the same way.
                                    if ((bo.ResourceType == typeof(OPCBranch)) || (bo.ResourceType == typeof(UABranch)))
                                        ids += bo.Name + "->";
                                }
                                if (ids.Length > 2)
                                    ids = ids.Remove(ids.Length - 2, 2);
                                SetxData(data, ids);
                            }
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.SourceItemName:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            // Any first input, whatever its type, supplies UserFriendlyName here,
                            // because this column makes no EItem or EServer check.
                            if (((item as EVirtualItem).InputItems).Count() > 0)
                                SetxData(data, (item as EVirtualItem).InputItems[0].UserFriendlyName);
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, item.UserFriendlyName);
                        cell.Add(data);
                        row.Add(cell);
                        break;
                    case ExcelColumns.Column.DestinationItemName:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            if ((item as EVirtualItem).DestinationItem != null)
                                SetxData(data, (item as EVirtualItem).DestinationItem.UserFriendlyName);
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.UpdateRate:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");                       
                        // Reads item.Properties even for a virtual item, so this column and the
                        // Value, Quality and Timestamp columns describe the exported item itself
                        // and not its inputs or destination.
                        SetxData(data, item.Properties.UpdateRate.ToString());
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.Value:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        SetxData(data, item.Properties.GetValueAsString());
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.Quality:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        data.SetValue(item.Properties.GetQuality());
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.Timestamp:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        // ToLongTimeString keeps only the time of day, formatted with the current
                        // culture's long time pattern, so the date part of SourceTimestamp is not
                        // exported.
                        SetxData(data, item.Properties.SourceTimestamp.ToLongTimeString());
                        cell.Add(data);
                        row.Add(cell);
                        break;


                    case ExcelColumns.Column.SourceServerType:
                        cell = new XElement(ns + "Cell"); ;
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            // A virtual item whose first input is an EItem writes that input's
                            // DataType.Name. An EServer first input or no inputs gives "N/A". A
                            // non-virtual item writes its own DataType through ToString.
                            if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EItem).Properties.DataType.Name);
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, item.Properties.DataType.ToString());

                        cell.Add(data);
                        row.Add(cell);
                        break;
                    case ExcelColumns.Column.DestinationServerType:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            // The destination type of a virtual item is taken from its own
                            // Properties, not from DestinationItem, so it is written even when
                            // DestinationItem is null.
                            SetxData(data, (item as EVirtualItem).Properties.DataType.Name);
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;


                    case ExcelColumns.Column.Expression:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        string equation = "";
                        if (item is EVirtualItem)
                        {
                            // The stored OriginalExpression of a virtual item is written
                            // unchanged; non-virtual items get "N/A".
                            equation = (item as EVirtualItem).OriginalExpression;
                        }
                        else
                            equation = "N/A";
                        SetxData(data, equation);
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.SourceItemID:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                            {
                                // A UAItem is identified by its NodeId text and any other item by
                                // its BrowsePath. The same rule applies to a non-virtual item
                                // below and to the destination in DestinationItemID.
                                if ((item as EVirtualItem).InputItems[0] is UAItem)
                                    SetxData(data, ((item as EVirtualItem).InputItems[0] as UAItem).Item.NodeId.ToString());
                                else
                                    SetxData(data, ((item as EVirtualItem).InputItems[0] as EItem).BrowsePath);

                            }
                            else
                                SetxData(data, "N/A");
                        }
                        else if (item is UAItem)
                            SetxData(data, (item as UAItem).Item.NodeId.ToString());
                        else
                            SetxData(data, item.BrowsePath);
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.DestinationItemID:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        // Unlike the other destination columns, a non-virtual item does not get
                        // "N/A" here; its identifier comes from
                        // ResourceTransformations.GetItemIdentifier.
                        if (item is EVirtualItem)
                        {
                            if ((item as EVirtualItem).DestinationItem != null)
                            {
                                if ((item as EVirtualItem).DestinationItem is UAItem)
                                    SetxData(data, ((item as EVirtualItem).DestinationItem as UAItem).Item.NodeId.ToString());
                                else
                                    SetxData(data, (item as EVirtualItem).DestinationItem.BrowsePath);
                            }
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, ResourceTransformations.GetItemIdentifier(item));
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.SourceItemAlias:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            if (((item as EVirtualItem).InputItems).Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                                SetxData(data, ((item as EVirtualItem).InputItems[0] as EItem).Alias);
                            else
                                SetxData(data, "N/A");
                        }
                        else
                        {
                            // Only this non-virtual branch maps a null Alias to "N/A"; the virtual
                            // branches here and in DestinationItemAlias pass the input's or
                            // destination's Alias through as it is.
                            if (item.Alias == null)
                                SetxData(data, "N/A");
                            else
                                SetxData(data, item.Alias);
                        }
                        cell.Add(data);
                        row.Add(cell);
                        break;
                    case ExcelColumns.Column.DestinationItemAlias:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            if ((item as EVirtualItem).DestinationItem != null)
                                SetxData(data, (item as EVirtualItem).DestinationItem.Alias);
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.SourceDataType:
                        cell = new XElement(ns + "Cell"); ;
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            // Writes an empty cell when the virtual item's OriginalExpression
                            // equals "" or it has no inputs. Otherwise it writes the full runtime
                            // type name of the first input. A non-virtual item writes its own
                            // runtime type name.
                            if ((item as EVirtualItem).OriginalExpression == "" || (item as EVirtualItem).InputItems.Count == 0)
                                SetxData(data, "");
                            else
                                SetxData(data, (item as EVirtualItem).InputItems[0].GetType().ToString());
                        }
                        else
                            SetxData(data, item.GetType().ToString());
                        cell.Add(data);
                        row.Add(cell);
                        break;
                    case ExcelColumns.Column.DestinationDataType:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            if ((item as EVirtualItem).DestinationItem != null)
                                SetxData(data, (item as EVirtualItem).DestinationItem.GetType().ToString());
                            else
                                SetxData(data, "N/A");
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    //this column was introduced to make it easier to import calculations from one portable instance 
                    //ie OPC X with existing calculations to a new instance that has no predefined calculations
                    case ExcelColumns.Column.CalculationName:
                        cell = new XElement(ns + "Cell");
                        data = new XElement(ns + "Data");
                        data.SetAttributeValue(ss + "Type", "String");
                        if (item is EVirtualItem)
                        {
                            // A virtual item writes its own UserFriendlyName; every other item
                            // writes "N/A".
                            SetxData(data, (item as EVirtualItem).UserFriendlyName);
                        }
                        else
                            SetxData(data, "N/A");
                        cell.Add(data);
                        row.Add(cell);
                        break;

                    case ExcelColumns.Column.InputItem:
                        {
                            cell = new XElement(ns + "Cell");
                            data = new XElement(ns + "Data");
                            data.SetAttributeValue(ss + "Type", "String");
                            if (item is EVirtualItem)
                            {
                                // "true" only for a virtual item with at least one input; a
                                // calculation without inputs and every non-virtual item write
                                // "false".
                                if ((item as EVirtualItem).InputItems.Count > 0)
                                    SetxData(data, "true");
                                else
                                {
                                    SetxData(data, "false");
                                }
                            }
                            else
                                SetxData(data, "false");
                            cell.Add(data);
                            row.Add(cell);
                            break;

                        }

                    case ExcelColumns.Column.EnableOnAdd:
                        {
                            cell = new XElement(ns + "Cell");
                            data = new XElement(ns + "Data");
                            data.SetAttributeValue(ss + "Type", "String");
                            // The flag is written as lowercase "true"/"false" literals instead of
                            // bool.ToString(), which would give "True"/"False".
                            if (item.EnableOnAdd)
                            {
                                SetxData(data, "true");
                            }
                            else
                                SetxData(data, "false");
                            cell.Add(data);
                            row.Add(cell);
                            break;
                        }
                }
            }
            return row;
        }

        /// <summary>
        /// Load the map file containing all the calculation config
        /// </summary>
        /// <param name="path"></param>
        /// <param name="errorMessages">(output) All the errors found</param>
        /// <param name="warningMessages">(output) All the warnings found</param>
        /// <returns>List of CSVCalculationFiles</returns>
        /// <seealso cref="LoadCsvFile(string, out List{ResourceInfo}, out List{ResourceInfo})" />
        public static List<CsvCalculationFile> LoadCalculationCsvFile(string path, out List<ResourceInfo> errorMessages,
            out List<ResourceInfo> warningMessages)
        {
            // All three lists are created before any check, so callers always receive non-null
            // lists; this method never adds anything to warningMessages.
            List<CsvCalculationFile> returncalculations = new List<CsvCalculationFile>();
            errorMessages = new List<ResourceInfo>();
            warningMessages = new List<ResourceInfo>();

            // A missing file is not an error here: the method returns an empty list with empty
            // message lists and logs nothing.
            if (File.Exists(path))
                try
                {
                    // FileShare.ReadWrite lets the file be read while another process still has it
                    // open for writing. The StreamReader takes its encoding from a byte order mark
                    // when one is present and otherwise uses UTF-8.
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true))
                    using (CsvReader csv = new CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture,
                        false))
                    {
                        // GetRecords yields records lazily, so the actual parsing and mapping
                        // happen during AddRange, inside the using blocks and the try, with
                        // CsvHelper's default header handling.
                        returncalculations.AddRange(csv.GetRecords<CsvCalculationFile>());
                    }
                }
                catch (Exception e)
                {
                    // Any failure (file access, bad data or mapping) is logged with its full text,
                    // added to errorMessages with the exception message, and shown in a modal
                    // message box. It is not rethrown, so the caller learns of it only through
                    // errorMessages.
                    LogTrace.WriteError(e.ToString());
                    errorMessages.Add(new ResourceInfo
                    {
                        MessageLevel = ResourceInfo.Level.Error,
                        Description = e.Message
                    });
                    MessageBox.Show(("An error ocurred loading the item map file: " + Environment.NewLine +
                                     Environment.NewLine + e.Message));
                }

            return returncalculations;
        }

        /// <summary>
        /// Load a CSV file and parse the rows against columns
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="errorMessages"></param>
        /// <param name="warningMessages"></param>
        /// <returns></returns>
        /// <seealso cref="LoadCalculationCsvFile(string, out List{ResourceInfo}, out List{ResourceInfo})" />
        public static List<CsvFile> LoadCsvFile(string filename, out List<ResourceInfo> errorMessages,
            out List<ResourceInfo> warningMessages)
        {
            // errorMessages and warningMessages start empty and are filled only by
            // CheckForCSVErrors, which receives them by ref near the end.
            errorMessages = new List<ResourceInfo>();
            warningMessages = new List<ResourceInfo>();

            // headerRecords and lines are filled during parsing. The headers later decide which
            // columns exist, and the raw lines go to CheckForCSVErrors alongside the parsed
            // records.
            var headerRecords = new List<string>();
            var lines = new List<string>();

            List<CsvFile> records = new List<CsvFile>();
            Excelxml t = new Excelxml();

            // The detected delimiter is used both in the parser configuration and as an argument
            // to CheckForCSVErrors, so both see the same separator.
            string delimiter = null;
            string truncatedFilename = Path.GetFileName(filename);

            try
            {
                // The whole file is copied into a MemoryStream and parsed from there; because the
                // usings are nested, the FileStream stays open until parsing has finished.
                using (var memory = new MemoryStream())
                {
                    using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        stream.CopyTo(memory);

                        using (var reader = new StreamReader(memory, System.Text.Encoding.UTF8, true))
                        {
                            // DetectDelimiter is given the same reader that the CsvReader later
                            // parses, and it runs before the configuration is built, since the
                            // configuration needs its result.
                            delimiter = DetectDelimiter(reader);

                            // Peek makes the reader look at the start of the data, so
                            // CurrentEncoding reflects any byte order mark it found.
                            reader.Peek();
                            Encoding enc = reader.CurrentEncoding;
                            // Header names are lowercased and stripped of surrounding double
                            // quotes before matching, so a header "\"SourceItemID\"" is compared
                            // as sourceitemid. MissingFieldFound = null stops CsvHelper from
                            // raising an error when a row lacks a field. TrimOptions.InsideQuotes
                            // trims whitespace inside quoted fields, and records are split on
                            // "\r\n".
                            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                            {
                                PrepareHeaderForMatch = args => args.Header.ToLower().Trim('"'),
                                Delimiter = delimiter,
                                TrimOptions = TrimOptions.InsideQuotes,
                                NewLine = "\r\n",
                                MissingFieldFound = null,
                                HasHeaderRecord = true
                            };

                            using (CsvReader csv = new CsvReader(reader, config))
                            {
                                // On the first iteration the raw record is added to lines both
                                // before and after GetRecord, so after a non-empty file lines
                                // holds one more entry than records.
                                var firstRecord = false;
                                while (csv.Read())
                                {
                                    if (!firstRecord)
                                    {
                                        lines.Add(csv.Parser.RawRecord.Trim('\r', '\n', ' '));
                                        firstRecord = true;
                                    }

                                    // Each row is mapped to a CsvFile, and its raw text, trimmed
                                    // of CR, LF and spaces at both ends, is appended to lines.
                                    records.Add(csv.GetRecord<CsvFile>());

                                    lines.Add(csv.Parser.RawRecord.Trim('\r', '\n', ' '));
                                }

                                // HeaderRecord is read only after the loop has finished, once the
                                // header has been consumed by the reads above.
                                headerRecords = csv.HeaderRecord.ToList();
                            }
                        }
                    }
                }

                LogTrace.WriteInfo("Read line data from " + Path.GetFileName(filename) +
                                   " and found " + records.Count() + " rows");
            }
            catch (IOException ioex)
            {
                // File access errors are logged with the file name and the full exception text,
                // then passed on to the caller.
                LogTrace.WriteError("An error occurred processing the " + filename + " file:" +
                                    System.Environment.NewLine + ioex.ToString());
                throw ioex;
            }
            catch (CsvHelper.BadDataException)
            {
                // A BadDataException from CsvHelper is reported as an unsupported encoding and
                // replaced by an ArgumentException whose text tells the user to save the file as
                // UTF-8; the original exception is not attached.
                LogTrace.WriteError("An error occurred processing the " + filename +
                                    " file using CSVHelper, unsuported encoder");
                throw new ArgumentException("Problem: OPC Expert is unable to process file " + filename +
                                            System.Environment.NewLine + "Cause: OPC Expert does not support encoding type for file " + filename +
                                            System.Environment.NewLine + "Suggested Action: Save above file using \"UTF-8\" encoding");
            }
            catch (Exception gex)
            {
                // Any other exception is logged and rethrown. No catch block here returns, so the
                // column checks below run only after a successful parse.
                LogTrace.WriteError("An error occurred processing the " + filename + " file:" +
                                    System.Environment.NewLine + gex.ToString());
                throw gex;
            }

            // GetColumns maps the header names to known column values, and the checks below use
            // only this list.
            List<ExcelColumns.Column> foundColumns = GetColumns(headerRecords);

            string test = "";
            var inputError = false;
            // An item needs a server, given by either SourceServerIdentifier or SourceProgID, plus
            // a SourceItemID. Only the first missing field is named. Example: headers
            // SourceProgID,Value pass the server test but fail the second one, so test becomes
            // "SourceItemID"; with neither server column present, only SourceServerIdentifier is
            // named.
            if (!foundColumns.Contains(ExcelColumns.Column.SourceServerIdentifier) &&
                !foundColumns.Contains(ExcelColumns.Column.SourceProgID))
            {
                test = ExcelColumns.Column.SourceServerIdentifier.ToString();
                inputError = true;
            }
            else if (!foundColumns.Contains(ExcelColumns.Column.SourceItemID))
            {
                test = ExcelColumns.Column.SourceItemID.ToString();
                inputError = true;
            }

            if (inputError)
            {
                string message =
                    "Problem: Import file \"" + truncatedFilename + "\" does not contain mandatory field \"" + test +
                    "\"" + Environment.NewLine + Environment.NewLine +
                    "Cause: Field \"" + test + "\" is necessary to uniquely identify an item" + Environment.NewLine +
                    Environment.NewLine +
                    "Recomended action: Ensure file \"" + truncatedFilename + "\" includes field \"" + test + "\"" +
                    Environment.NewLine;

                // The message is logged and thrown as System.MissingFieldException, so no records
                // are returned for a file lacking a mandatory field.
                LogTrace.WriteError(message);
                throw new System.MissingFieldException(message);
            }

            // CheckForCSVErrors returns the filtered record list and fills the message lists by
            // ref. If it throws, the exception is only logged and records keeps the unfiltered
            // parsed rows, which are still returned.
            try
            {
                //filter records
                records = CheckForCSVErrors(foundColumns, records, lines, delimiter, truncatedFilename,
                    ref errorMessages, ref warningMessages);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("Unable to catch CSV errors from file " + filename + Environment.NewLine +
                                    ex.ToString());
            }

            return records;
        }
    }
}
