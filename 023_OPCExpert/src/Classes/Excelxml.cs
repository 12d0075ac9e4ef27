/*
 * Turns a list of items into an Excel XML Spreadsheet (SpreadsheetML) document, and can also print
 * such a file to the console. ExcelColumns is a fixed set of twenty column descriptors, each
 * pairing a header text with an index. BuildFile nests a workbook, one worksheet named ExpertSheet
 * and a table, then adds a header row and one data row per item. CreateColumnRow and CreateItem
 * walk the same ExcelColumns.Columns list, so header and data cells line up by position, while
 * CreateItem picks each cell's content by the column's index. The ns and ss fields supply the
 * namespaces for all element and attribute names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Resources;

namespace OPCExpert.Classes
{
    public class Excelxml
    {

        /// <summary>
        /// The constructor is private, so the twenty static instances, plus the throwaway one in
        /// Size, are the only ones that exist. Their Index values 0 to 19 are exactly the cases
        /// CreateItem handles.
        /// </summary>
        public sealed class ExcelColumns
        {
            private readonly string name;
            /// <summary>
            /// This is the lookup key CreateItem switches on; it is independent of the column's
            /// position in Columns and in the sheet.
            /// </summary>
            private readonly int value;

            /// <summary>
            /// Each instance's index must stay unique and within 0 to 19, because CreateItem has
            /// one case per index and adds no cell for any other value.
            /// </summary>
            public static readonly ExcelColumns SourceComputer
                 = new ExcelColumns(0, "Source Computer*");
            public static readonly ExcelColumns DestinationComputer
                 = new ExcelColumns(1, "Destination Computer*");
            public static readonly ExcelColumns SourceServer
                 = new ExcelColumns(2, "Source Server");
            public static readonly ExcelColumns DestinationServer
                 = new ExcelColumns(3, "Destination Server");
            public static readonly ExcelColumns SourceProgID
                 = new ExcelColumns(4, "Source ProgID");
            public static readonly ExcelColumns DestinationProgID
                 = new ExcelColumns(5, "Destination ProgID");
            public static readonly ExcelColumns SourceAppID
                 = new ExcelColumns(6, "Source AppID*");
            public static readonly ExcelColumns DestinationAppID
                 = new ExcelColumns(7, "Destination AppID*");
            public static readonly ExcelColumns SourceItemLocation
                 = new ExcelColumns(8, "Source Item Location*");
            public static readonly ExcelColumns DestinationItemLocation
                 = new ExcelColumns(9, "Destination Item Location*");
            public static readonly ExcelColumns SourceItem
                 = new ExcelColumns(10, "Source Item*");
            public static readonly ExcelColumns DestinationItem
                 = new ExcelColumns(11, "Destination Item*");
            public static readonly ExcelColumns SourceSeparator
                 = new ExcelColumns(12, "Source Separator*");
            public static readonly ExcelColumns UpdateRate
                 = new ExcelColumns(13, "Update Rate*");
            public static readonly ExcelColumns Value
                 = new ExcelColumns(14, "Value");
            public static readonly ExcelColumns Quality
                 = new ExcelColumns(15, "Quality");
            public static readonly ExcelColumns TimeStamp
                 = new ExcelColumns(16, "Time Stamp");
            public static readonly ExcelColumns SourceDataType
                 = new ExcelColumns(17, "Source DataType");
            public static readonly ExcelColumns DestinationDataType
                 = new ExcelColumns(18, "Destination DataType");
            public static readonly ExcelColumns DestinationSeparator
                 = new ExcelColumns(19, "Destination Separator*");

            public static List<ExcelColumns> Columns
            {
                get
                {
                    // A new list is built on each read, so a caller that changes it doesn't affect
                    // later reads. The order differs from the index order: separators follow the
                    // AppIDs, and Value, Quality and Time Stamp come last, e.g. position 8 holds
                    // SourceSeparator (index 12) and position 17 holds Value (index 14).
                    // Reordering this list moves header and data cells together.
                    return new List<ExcelColumns> { SourceComputer,
					DestinationComputer, SourceServer, DestinationServer,
					SourceProgID, DestinationProgID, SourceAppID, DestinationAppID,
					SourceSeparator, DestinationSeparator, SourceItemLocation,
					DestinationItemLocation, SourceItem,	DestinationItem, UpdateRate, 
					SourceDataType, DestinationDataType, Value, Quality, TimeStamp };
        }
        private set { }
    }

    public int Index
    {
        get { return value; }
    }

    public string Name
    {
        get { return name; }
    }

    private ExcelColumns(int value, string name)
    {
        this.name = name;
        this.value = value;
    }

    public static int Size
    {
        // Counts the type's public fields by reflection. The twenty public static instances count;
        // the private name and value fields and the Columns property don't, so the result is 20.
        // The -1 instance is built only to call GetType, and any added public field changes the
        // count.
        get { return new ExcelColumns(-1, "Size indicator").GetType().GetFields().Length; }
    }

    /// <summary>
    /// Returns the header text, which CreateColumnRow writes into the header row.
    /// </summary>
    public override string ToString()
    {
        return name;
    }
}

/// <summary>
/// ns and ss hold the same URI: ns names elements and ss names attributes. CreateWorkBook declares
/// that URI both as the default namespace and under the ss prefix.
/// </summary>
XNamespace ns = XNamespace.Get("urn:schemas-microsoft-com:office:spreadsheet");
XNamespace ss = XNamespace.Get("urn:schemas-microsoft-com:office:spreadsheet");
/// <summary>
/// This namespace is only declared as the x prefix on the workbook; no element or attribute here is
/// created in it.
/// </summary>
XNamespace x = XNamespace.Get("urn:schemas-microsoft-com:office:excel");

/// <summary>
/// Reads Dxml.xml relative to the current working directory. It prints each worksheet's name, then
/// one line per row with cell texts separated by tabs, then a blank line after each sheet. Each
/// worksheet needs a Name attribute and a Table child, or the member access throws
/// NullReferenceException.
/// </summary>
public void OpenFromFile()
{
    XDocument xDoc = XDocument.Load("Dxml.xml");
    foreach (XElement worksheet in xDoc.Root.Elements(ss + "Worksheet"))
    {
        Console.WriteLine("Worksheet: {0}", worksheet.Attribute(ss + "Name").Value);
        foreach (XElement row in worksheet.Element(ss + "Table").Elements(ss + "Row"))
        {
            foreach (XElement ce in row.Elements(ss + "Cell"))
            {
                Console.Write("{0}\t", ce.Value);
            }
            Console.WriteLine();
        }
        Console.WriteLine();
    }
}

/// <summary>
/// Children are filled before their parents are attached: rows go into the table, the table into
/// the sheet, the sheet into the workbook. An empty list still yields a sheet holding only the
/// header row.
/// </summary>
public XDocument BuildFile(List<EItem> Items)
{
    List<string> sEItems = new List<string>();
    foreach (EItem e in Items)
    {
        EItem Item = e;
        sEItems.Add(Item.UserFriendlyName);
    }
    XDocument xdoc = new XDocument();

    XElement Workbook = CreateWorkBook();
    XElement ExpertSheet = CreateWorkSheet();

    XElement Table = CreateTable();

    xdoc.Declaration = CreateDeclaration();
    // The header is added first so it becomes the sheet's first row. Both this call and CreateItem
    // read ExcelColumns.Columns, which keeps header and data cells in the same order.
    Table.Add(CreateColumnRow(ExcelColumns.Columns));
    foreach (EItem eItem in Items)
    {
        EItem Item = eItem;
        Table.Add(CreateItem(ExcelColumns.Columns, Item));
    }
    ExpertSheet.Add(Table);
    Workbook.Add(ExpertSheet);
    xdoc.Add(Workbook);
    return xdoc;
}
private XDeclaration CreateDeclaration()
{
    XDeclaration declaration = new XDeclaration("1.0", string.Empty, string.Empty);
    return declaration;
}



private XElement CreateWorkBook()
{
    // The explicit xmlns:x, xmlns:ss and default xmlns attributes set the prefixes used on output.
    // Because ns and ss share one URI, attributes such as ss:Name serialize with the ss prefix
    // rather than a prefix LINQ to XML would otherwise generate.
    XElement workbook = new XElement(ns + "Workbook",
        new XAttribute(XNamespace.Xmlns + "x", x.NamespaceName),
        new XAttribute(XNamespace.Xmlns + "ss", ss.NamespaceName),
        new XAttribute(XName.Get("xmlns", ""), ns.NamespaceName));

    return workbook;
}
private XElement CreateNamesTag(List<EItem> Items)
{
    int col = 2;
    int row = 1;
    XElement Names = new XElement(ns + "Names");

    foreach (ExcelColumns name in ExcelColumns.Columns)
    {
        string strName = name.ToString().Replace(" ", "");
        XElement range = new XElement(ns + "NamedRange");
        range.SetAttributeValue(ss + "Name", strName);
        range.SetAttributeValue(ss + "RefersTo", "ExpertSheet!R1C" + row);
        Names.Add(range);
        row++;
    }

    foreach (EItem eItem in Items)
    {
        if (eItem is Resources.EVirtualItem || eItem is Resources.XMLItem) continue;

        string strName = "_" + eItem.Server.Computer.BrowsePath + "." + eItem.Server.ProgID + "." + eItem.Properties.ItemLocation + "." + eItem.UserFriendlyName;
        strName = strName.Replace(' ', '_');
        strName = strName.Replace('-', '—');
        XElement range = new XElement(ns + "NamedRange");
        range.SetAttributeValue(ss + "Name", strName);
        range.SetAttributeValue(ss + "RefersTo", "ExpertSheet!R" + col + "C1");
        Names.Add(range);
        col++;
    }
    return Names;
}

private XElement CreateWorkSheet()
{
    XElement workSheet = new XElement(ns + "Worksheet");
    workSheet.SetAttributeValue(ss + "Name", "ExpertSheet");
    return workSheet;
}

private XElement CreateTable()
{
    XElement Table = new XElement(ns + "Table");
    return Table;
}

/// <summary>
/// Builds the header row as one String cell per column, holding the column's header text in the
/// order of the list passed in.
/// </summary>
private XElement CreateColumnRow(List<ExcelColumns> sCells)
{
    List<string> cols = new List<string>();
    sCells.ForEach(t => cols.Add(t.ToString()));


    XElement Row = new XElement(ns + "Row");
    foreach (string s in cols)
    {
        XElement Cell = new XElement(ns + "Cell");
        XElement Data = new XElement(ns + "Data");
        Data.SetAttributeValue(ss + "Type", "String");
        Data.SetValue(s);
        Cell.Add(Data);
        Row.Add(Cell);
    }
    return Row;
}

/// <summary>
/// Builds one data row for an item, one String cell per column in list order, choosing the content
/// by the column's Index. A bridged item fills source columns from its Source and destination
/// columns from its Destination. Any other item fills source columns from itself and writes N/A in
/// destination columns. Update rate, value, quality and timestamp always come from the item's own
/// Properties.
/// </summary>
private XElement CreateItem(List<ExcelColumns> cols, EItem item)
{
    XElement Row = new XElement(ns + "Row");
    // AutoFitHeight 0 tells Excel not to auto-size this row's height.
    Row.SetAttributeValue(ss + "AutoFitHeight", 0);
    XElement Cell = null;
    XElement Data = null;
    foreach (ExcelColumns col in cols)
    {
        // Every index from 0 to 19 has a case. A column with any other index would add no cell and
        // shift the following cells under the wrong headers.
        switch (col.Index)
        {
            case 0:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Source.Server.Computer.UserFriendlyName : item.Server.Computer.UserFriendlyName);
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 1:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Destination.Server.Computer.UserFriendlyName : "N/A");
                Cell.Add(Data);
                Row.Add(Cell);

                break;

            case 2:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                // Virtual items are checked before bridged ones, so in columns 2 to 7 a virtual
                // item always shows Virtual. The computer, location, item, separator and data type
                // columns have no such check.
                if (item is EVirtualItem)
                    Data.SetValue("Virtual");
                else
                    Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Source.Server.UserFriendlyName : item.Server.UserFriendlyName);
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 3:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                if (item is EVirtualItem)
                    Data.SetValue("Virtual");
                else
                    Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Destination.Server.UserFriendlyName : "N/A");
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 4:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                if (item is EVirtualItem)
                    Data.SetValue("Virtual");
                else
                    Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Source.Server.ProgID : item.Server.ProgID);
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 5:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                if (item is EVirtualItem)
                    Data.SetValue("Virtual");
                else
                    Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Destination.Server.ProgID : "N/A");
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 6:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                if (item is EVirtualItem)
                    Data.SetValue("Virtual");
                else
                    Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Source.Server.AppID.ToString() : item.Server.AppID.ToString());
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 7:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                if (item is EVirtualItem)
                    Data.SetValue("Virtual");
                else
                    Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Destination.Server.AppID.ToString() : "N/A");
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 8:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                // The location is the browse path with the separator plus the item name removed.
                // For example, path "Plant.Line1.Temp", separator "." and name "Temp" give
                // "Plant.Line1". Replace removes every occurrence of that text, not only a
                // trailing one.
                string i = (item is EBridgedItem ? (item as EBridgedItem).Source.BrowsePath.Replace((item as EBridgedItem).Source.Server.DirectoryPathSeparator + (item as EBridgedItem).Source.UserFriendlyName, "") : item.BrowsePath.Replace(item.Server.DirectoryPathSeparator + item.UserFriendlyName, ""));
                Data.SetValue(i);
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 9:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Destination.BrowsePath.Replace((item as EBridgedItem).Destination.Server.DirectoryPathSeparator + (item as EBridgedItem).Destination.UserFriendlyName, "") : "N/A");
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 10:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Source.UserFriendlyName : item.UserFriendlyName);
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 11:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Destination.UserFriendlyName : "N/A");
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 12:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                // The separator comes from the same server whose separator was removed in the
                // location column, so the two stay consistent.
                string s = (item is EBridgedItem ? (item as EBridgedItem).Source.Server.DirectoryPathSeparator : item.Server.DirectoryPathSeparator);
                Data.SetValue(s);
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 13:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                // If UpdateRate is not a string, SetValue writes its XML text form; the cell is
                // still typed String.
                Data.SetValue(item.Properties.UpdateRate);
                Cell.Add(Data);
                Row.Add(Cell);

                break;
            case 14:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item.Properties.Value);
                Cell.Add(Data);
                Row.Add(Cell);

                break;
            case 15:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item.Properties.Quality);
                Cell.Add(Data);
                Row.Add(Cell);

                break;
            case 16:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                // Only the time of day is written, in the current culture's long time format, so
                // the date part is not kept.
                Data.SetValue(item.Properties.Timestamp.ToLongTimeString());
                Cell.Add(Data);
                Row.Add(Cell);

                break;
            case 17:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Source.Properties.DataType.ToString() : item.Properties.DataType.ToString());
                Cell.Add(Data);
                Row.Add(Cell);

                break;
            case 18:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                Data.SetValue(item is EBridgedItem ? (item as EBridgedItem).Destination.Properties.DataType.ToString() : "N/A");
                Cell.Add(Data);
                Row.Add(Cell);
                break;
            case 19:
                Cell = new XElement(ns + "Cell");
                Data = new XElement(ns + "Data");
                Data.SetAttributeValue(ss + "Type", "String");
                // This pairs with column 12; a destination separator appears only for bridged
                // items.
                string d = (item is EBridgedItem ? (item as EBridgedItem).Destination.Server.DirectoryPathSeparator : "N/A"); ;
                Data.SetValue(d);
                Cell.Add(Data);
                Row.Add(Cell);
                break;

        }
    }

    return Row;
}
}
}
