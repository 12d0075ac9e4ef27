using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;  // for ListView, ColumnHeader and SortOrder

namespace OPC_Expert_Service_Assistant
{
    /**
      <summary>This class is an implementation of the 'IComparer' interface and is designed
        to sort items in a ListView component. It compares the two ListViewItem's using the column
        set through the SortColumn property.
      </summary>

      <remarks>
      You can change the sorting parameters by editing the Order and the SortColumn properties exposed
      by the AssistantListViewColumnSorter object.</remarks>

<example>
<code>
<br>
<br>(LISTVIEW1 is an instance of a ListView control. In this example the ListViewItemSorter
<br>is set to an AssistantListViewColumnSorter object. The column to sort with is set to column 0 and the sorting
<br>order is set to descending sort order. Column 0 is the column that sorts by item text... that is: the first
<br>column of each row)
<br> AssistantListViewColumnSorter sorter = new AssistantListViewColumnSorter(LISTVIEW1);
<br> sorter.SortColumn = 0;
<br> sorter.Order = SortOrder.Descending;
<br> LISTVIEW1.ListViewItemSorter = sorter;
<br>
</code>
</example>
*/
    public class AssistantListViewColumnSorter : System.Collections.IComparer
    {

        /// <summary>
        /// The sorter keeps this reference but reads only the column headers, once, in the
        /// constructor.
        /// </summary>
        public ListView ListView;

        // the column to sort with:
        private int ColumnToSort;

        // the sort order of the column to sort with (ascending/descending)
        private System.Windows.Forms.SortOrder OrderOfSort;

        //Compares two ListViewItem's by the values of the two entries that are in the ith column of each ListViewItem'.
        private System.Collections.CaseInsensitiveComparer ObjectCompare;

        // Indices of the columns that are compared by their Tag
        private HashSet<int> m_indecies = new HashSet<int>();

        /**
          <summary>
          Class constructor.  Initializes the class, sets the sort column, sort order and initializes comparer.
          </summary>

        <param name="listview">The ListView whose items are sorted. Its "PID" and "Port" columns are compared by Tag.</param>

        <seealso cref="System.Windows.Forms.SortOrder">Ascending, Descending</seealso>

        */
        public AssistantListViewColumnSorter(ListView listview)
        {
            ListView = listview;

            // Initialize the column to '0'
            ColumnToSort = 0;

            // Initialize the sort order to 'none'
            OrderOfSort = System.Windows.Forms.SortOrder.None;

            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new System.Collections.CaseInsensitiveComparer();

            // The set of Tag-compared columns is built once from the header captions present now,
            // so columns added or renamed later keep whatever treatment they had at construction.
            foreach (ColumnHeader column in listview.Columns)
            {
                // "PID" must match the caption exactly (case-sensitive), while any caption
                // containing "Port" qualifies, e.g. "Local Port" and "Remote Port".
                if ((column.Text == "PID") || (column.Text.Contains("Port")))
                {
                    m_indecies.Add(column.Index);
                }
            }
        }

        /**
          <summary>
          This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
          </summary>

          <param name="x">First object to be compared</param>
          <param name="y">Second object to be compared</param>

          <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        */
        public int Compare(object x, object y)
        {
            // Stays 0 on the early returns below, which report the two rows as equal.
            int compareResult = 0;
            System.Windows.Forms.ListViewItem listviewX, listviewY;

            // Cast the objects to be compared to ListViewItem objects
            listviewX = (System.Windows.Forms.ListViewItem)x;
            listviewY = (System.Windows.Forms.ListViewItem)y;

            // A row with fewer sub-items than the sort column counts as equal to every other row,
            // so such rows keep no defined place in the sort.
            if (ColumnToSort >= listviewX.SubItems.Count)
            {
                return compareResult;
            }

            if (ColumnToSort >= listviewY.SubItems.Count)
            {
                return compareResult;
            }

            System.Windows.Forms.ListViewItem.ListViewSubItem item0 = listviewX.SubItems[ColumnToSort];
            System.Windows.Forms.ListViewItem.ListViewSubItem item1 = listviewY.SubItems[ColumnToSort];

            string itemText0 = listviewX.SubItems[ColumnToSort].Text;
            string itemText1 = listviewY.SubItems[ColumnToSort].Text;

            if (this.m_indecies.Contains(ColumnToSort))
            {
                // Tags are compared instead of text so numbers order by value: as text "80" sorts
                // after "443", as stored integers it sorts before. Both Tags must be comparable
                // with each other; CaseInsensitiveComparer throws if they are not, and a null Tag
                // sorts before any value.
                compareResult = ObjectCompare.Compare(item0.Tag, item1.Tag);
            }
            else
            {
                // Compare the two items
                compareResult = ObjectCompare.Compare(itemText0, itemText1);
            }

            // Calculate correct return value based on object comparison
            if (OrderOfSort == System.Windows.Forms.SortOrder.Ascending)
            {
                // Ascending returns the raw comparison; only this and Descending produce an
                // ordering.
                return compareResult;
            }
            else if (OrderOfSort == System.Windows.Forms.SortOrder.Descending)
            {
                // Descending sort is selected, return negative result of compare operation
                return (-compareResult);
            }
            else
            {
                // With SortOrder.None every pair compares equal, so sorting does not reorder by
                // value.
                return 0;
            }
        }

        /**
          <summary>
          Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
          </summary>
        */
        public int SortColumn
        {
            // No range check here; an index beyond a row's sub-items is handled in Compare by
            // treating rows as equal.
            set { ColumnToSort = value; }
            get { return ColumnToSort; }
        }

        /**
          <summary>
          Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
          </summary>
        */
        public System.Windows.Forms.SortOrder Order
        {
            // Changing the order takes effect only when the ListView sorts again.
            set { OrderOfSort = value; }
            get { return OrderOfSort; }
        }

    }
}
