using System;
using Opc;
using Opc.Da;


namespace ExpertComServer
{
	/// <summary>
	/// Browse position.
	/// </summary>
	[Serializable]
	internal class BrowsePosition : Opc.Da.BrowsePosition
	{
		#region Public Interface

		///<summary>
		///Gets or sets the current index
		///</summary>
		public int Index { get { return(m_index); } set { m_index = value; } }

		#endregion

		#region Private Members

		/// <summary>
		/// Browse position index.
		/// </summary>
		private int m_index = 0;

		#endregion

		#region Public Interface
		/// <summary>
		/// Initializes the browse position.
		/// </summary>
		/// <param name="itemID">The browse itemID.</param>
		/// <param name="filters">The browse Filters for the find operation</param>
		public BrowsePosition(ItemIdentifier itemID, BrowseFilters filters) : base(itemID, filters) { }

		#endregion
	
	}
}
