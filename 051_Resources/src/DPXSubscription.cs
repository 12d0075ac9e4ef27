/*
 * Holds items for a server and re-raises incoming change lists, narrowed to this subscription's
 * active items. Subscribers are kept in a non-serialized delegate field behind a custom event.
 * EnableItems only flips each item's Active flag, which decides whether OnDataChange passes it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resources
{
	[Serializable]
	public class DPXSubscription : ISubscription
	   {
		  /// <summary>
		  /// Kept out of serialization, so after deserializing the field is null and no handlers
		  /// remain.
		  /// </summary>
		  [NonSerialized]
		  private DataChange datachange;

      public Int32 UpdateRate { get; set; }
      public List<EItem> Items { get; set; }
      public EServer Server { get; set; }
      public String Name { get; set; }
      public Boolean Enabled { get; private set; }
      public Object Clienthandle { get; set; }
      public DPXSubscription(string name)
      {
         Name = name;
         Items = new List<EItem>();
      }

		public event DataChange DataChanged
		{
			add { datachange = (DataChange)Delegate.Combine(datachange, value); }
			remove { datachange = (DataChange)Delegate.Remove(datachange, value); }
		}

		public void OnDataChange(object sender, List<EItem> ItemsChanged)
		{
			// Held {A,B} and incoming {B,C} leave {B}; if B is inactive the handlers still get an
			// empty list.
			ItemsChanged = Items.Intersect(ItemsChanged).ToList();
			ItemsChanged = ItemsChanged.Where(i => i.Active).ToList();
			if (datachange != null)
				datachange(this, ItemsChanged);
		}

		public bool AddItems(System.Collections.Generic.List<EItem> items)
		{
         Items.AddRange(items);
         items.ForEach(i => i.Subscription = this);
			return true;
		}

		public bool AddItem(EItem item, object clienthandle)
		{
			throw new NotImplementedException();
		}

		public bool RemoveItems(System.Collections.Generic.List<EItem> items)
		{
			// Builds a new list; the back reference is cleared on every passed item, held or not.
			Items = Items.Except(items).ToList();
         items.ForEach(i => i.Subscription = null);
			return true;
		}

		public List<EItem> ReadItems(List<EItem> items, bool async)
		{
			throw new NotImplementedException(this.GetType().Name + ": ReadItems");
		}

		public void Refresh()
		{
			throw new NotImplementedException();
		}

		public List<EItem> EnableItems(List<EItem> items, bool enabled)
		{
			items.ForEach(i => i.Active = enabled);
			return items;
		}

		/// <summary>
		/// Only stores the flag; items' Active values are left unchanged.
		/// </summary>
		public void Enable(bool enable)
		{
				Enabled = enable;
		}
	   }
}
