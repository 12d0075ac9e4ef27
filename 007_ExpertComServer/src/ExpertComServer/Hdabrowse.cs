using ComServer;
using ExpertComServer;
using OpcRcw.Da;
using System;

namespace ExpertComServer
{
    /// <summary>
    /// Serves history browsing by reading the live-data address space, so history clients see the
    /// same branches and items as live-data clients. Only the single-call Browse is supported.
    /// </summary>
    internal class Hdabrowse: Opc.Hda.IBrowser, IDisposable
    {
		private readonly Cache  cache;
		private Server theserver;


		/// <summary>
		/// Creates a new browser with the specified filters.
		/// </summary>
		/// <param name="filters">The filters.</param>
		public Hdabrowse(Opc.Hda.BrowseFilterCollection filters,Server theserver,Cache cache)
        {
			Filters = filters;
			this.theserver = theserver;
			this.cache = cache;
        }


		/// <summary>
		/// The filters used by the browser.
		/// </summary>
		public Opc.Hda.BrowseFilterCollection Filters { get; set; }

		/// <summary>
		/// Returns child elements of the specified browse position.
		/// </summary>
		/// <param name="itemID">The item ID.</param>
		/// <returns>The set of elements that meet the filter criteria.</returns>
		public Opc.Hda.BrowseElement[] Browse(Opc.ItemIdentifier itemID)
		{
			Opc.Da.BrowseFilters filters = new  Opc.Da.BrowseFilters();
			// Asks for all elements so both branches and items come back.
			filters.BrowseFilter = Opc.Da.browseFilter.all;
			Opc.Da.BrowseElement[] daelements;
			Opc.Da.BrowsePosition daBrowsePosition = new Opc.Da.BrowsePosition(itemID, filters);
			daelements = theserver.Browse( itemID, filters, out daBrowsePosition);	
			// One history element per live-data element, in the same order; an empty result gives
			// an empty array. Only the names, path and item flag are copied.
			Opc.Hda.BrowseElement[] elements = new Opc.Hda.BrowseElement[daelements.Length];
			for (int i = 0; i < daelements.Length; i++)
			{
				Opc.Hda.BrowseElement element = new Opc.Hda.BrowseElement();
				element.ItemName = daelements[i].ItemName;
				element.Name = daelements[i].Name;
				element.ItemPath = daelements[i].ItemPath;
				element.IsItem = daelements[i].IsItem;				
				elements[i] = element;
			}
			return elements;
		}

		/// <summary>
		/// Browsing with a continuation position is not supported.
		/// </summary>
		public Opc.Hda.BrowseElement[] Browse(Opc.ItemIdentifier itemID, int maxElements, out Opc.IBrowsePosition position)
		{
			// Callers that need paging or a continuation position get NotSupportedException.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Browsing with a continuation position is not supported.
		/// </summary>
		public Opc.Hda.BrowseElement[] BrowseNext(int maxElements, ref Opc.IBrowsePosition position)
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
		}
	}
		

}
