/*
 * Pairs an item snapshot with its historical updates. The EItem constructor starts with an empty
 * list, while the HistoricalValues constructor converts every update except those whose status
 * code is BadNoData.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using System.Xml.Serialization;

using Opc.Ua;

namespace Resources
{
	public struct JHistoricalValues
	{
		public JItem Item { get; set; }
		public List<JItemContainer> Updates { get; set; }

		public JHistoricalValues(EItem item)
		{
			Item = new JItem(item);
			Updates = new List<JItemContainer>();
		}

		public JHistoricalValues(HistoricalValues historical)
		{
			Item = new JItem(historical.Item);
			Updates = new List<JItemContainer>();
			foreach (var update in historical.Updates)
			{
				if (update.StatusCode.Code == StatusCodes.BadNoData)
					continue;
				else
					Updates.Add(new JItemContainer(update));
			}
		}
	}
}
