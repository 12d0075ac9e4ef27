/*
 * Declares what a parent row exposes: whether its sub-rows are expanded, and which sub-rows.
 */
using System.Collections.Generic;

namespace OPC_Expert_Service_Assistant.Controls
{
    public interface IDetailsListViewParent
    {
        bool ExpandedRows { get; set; }

        List<DetailsListViewItem> SubRows { get; set; }
    }
}
