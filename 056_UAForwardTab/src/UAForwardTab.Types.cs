using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Net.Sockets;
using System.Security.Cryptography;

using Expert_Server_Configuration;
using Resources;
using Resources.InterProcess;

namespace UAForwardTab
{
  public partial class UAForwardTab : UserControl, ServerTab
  {
    /// <summary>
    /// Each value is the row index of a line in the summary list, so the rows must be added in
    /// exactly this order and renumbering a value moves its figures onto another row.
    /// </summary>
    private enum SummaryListViewItems
    {
      /// <summary>
      /// The values run from 0 to 19 with no gaps; a new row goes at the end so the existing
      /// indexes keep their rows.
      /// </summary>
      ConnectionState = 0,
      SourceTotalNumOfItems = 1,
      SourceBadItemCount = 2,
      DestinationBadItemCount = 3,
      SourceGoodQualityCount = 4,
      DestinationGoodQualityCount = 5,
      SourceBadQualityCount = 6,
      DestinationBadQualityCount = 7,
      SourceUncertainItemCount = 8,
      DestinationUncertainItemCount = 9,
      NumberOfUpdates = 10,
      SourceGoodQualityPercentage = 11,
      DestinationGoodQualityPercentage = 12,
      DestinationTotalNumOfItems = 13,
      TotalNumOfItems = 14,
      TotalBadItemCount = 15,
      TotalGoodQualityCount = 16,
      TotalBadQualityCount = 17,
      TotalUncertainItemCount = 18,
      TotalGoodQualityPercentage = 19
    }

    /// <summary>
    /// Each value is a subitem index in the bridge list; columns must be created in this order, and
    /// SortColumn takes these same numbers.
    /// </summary>
    private enum BridgeListViewColumns
    {
      /// <summary>
      /// The values run from 0 to 26 with no gaps; a new column goes at the end so the existing
      /// indexes keep their columns.
      /// </summary>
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
  }

  #region ListViewColumnSorter Auxiliary Class for listview header column sorting

  /// <summary>
  /// This class is an implementation of the 'IComparer' interface.
  /// Its purpose is to allow the .NET Frameworks default list sorting algorithm to work. The class also
  /// provides a pluggable way for us to extend our sorting.
  /// We may wish to sort by various columns. For us to sort on a column whos type or contents does not conform
  /// to a string type, we need some way of providing the sorting algorithm with the information it needs.
  /// </summary>
  public class ListViewColumnSorter : IComparer
  {

    /// <summary>
    /// Specifies the column to be sorted
    /// </summary>
    private int ColumnToSort;
    /// <summary>
    /// Specifies the order in which to sort (i.e. 'Ascending').
    /// </summary>
    private SortOrder OrderOfSort;
    /// <summary>
    /// Case insensitive comparer object
    /// </summary>
    private CaseInsensitiveComparer ObjectCompare;

    /// <summary>
    /// Class constructor.  Initializes various elements
    /// </summary>
    public ListViewColumnSorter()
    {
      // Initialize the column to '0'
      ColumnToSort = 0;

      // Initialize the sort order to 'none'
      OrderOfSort = SortOrder.None;

      // Initialize the CaseInsensitiveComparer object
      ObjectCompare = new CaseInsensitiveComparer();
    }

    /// <summary>
    /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
    /// </summary>
    /// <param name="x">First object to be compared</param>
    /// <param name="y">Second object to be compared</param>
    /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
    public int Compare(object x, object y)
    {

      // Result is 0 whenever Order is None, so a sort run before a column header sets Ascending or
      // Descending leaves the item order as it is.
      int compareResult;
      ListViewItem listviewX, listviewY;

      // Cast the objects to be compared to ListViewItem objects
      listviewX = (ListViewItem)x;
      // Both arguments must be ListViewItem; any other object throws InvalidCastException, and a
      // null argument makes the SubItems access below throw.
      listviewY = (ListViewItem)y;

      // Compare the two items
      compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);

      // Calculate correct return value based on object comparison
      if (OrderOfSort == SortOrder.Ascending)
      {
        // Ascending sort is selected, return normal result of compare operation
        return compareResult;
      }
      else if (OrderOfSort == SortOrder.Descending)
      {
        // Descending sort is selected, return negative result of compare operation
        return (-compareResult);
      }
      else
      {
        // Return '0' to indicate they are equal
        return 0;
      }
    }

    /// <summary>
    /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
    /// </summary>  
    public int SortColumn
    {
      set
      {
        // No range check is made here; an index past the last subitem of any compared item throws
        // ArgumentOutOfRangeException during the sort.
        ColumnToSort = value;
      }
      get
      {
        return ColumnToSort;
      }
    }

    /// <summary>
    /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
    /// </summary>
    public SortOrder Order
    {
      set
      {
        // Changing the order alone does not reorder a ListView; its Sort method has to run again
        // to apply the new direction.
        OrderOfSort = value;
      }
      get
      {
        return OrderOfSort;
      }
    }

  }

  #endregion
}
