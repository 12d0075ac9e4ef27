using System;
using System.Collections.Generic;

namespace PlugIn.Helpers
{
	/// <summary>
	/// A dictionary whose members each lock around the single call on the inner dictionary.
	/// </summary>
	[Serializable]
	public class SafeDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private readonly object _padlock = new object();
		private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

		public Dictionary<TKey, TValue>.KeyCollection Keys
		{
			get
			{
				lock (_padlock)
				{
					return new Dictionary<TKey, TValue>(_dictionary).Keys;
				}
			}
		}

		public Dictionary<TKey, TValue>.ValueCollection Values
		{
			get
			{
				lock (_padlock)
				{
					return new Dictionary<TKey, TValue>(_dictionary).Values;
				}
			}
		}

		public int Count
		{
			get
			{
				lock (_padlock)
				{
					return _dictionary.Count;
				}
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				lock (_padlock)
				{
					return _dictionary[key];
				}
			}
			set
			{
				lock (_padlock)
				{
					_dictionary[key] = value;
				}
			}
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			lock (_padlock)
			{
				return _dictionary.TryGetValue(key, out value);
			}
		}

		public bool ContainsValue(TValue value)
		{
			lock (_padlock)
			{
				return _dictionary.ContainsValue(value);
			}
		}

		public bool ContainsKey(TKey key)
		{
			lock (_padlock)
			{
				return _dictionary.ContainsKey(key);
			}
		}

		public void Add(TKey key, TValue value)
		{
			lock (_padlock)
			{
				_dictionary.Add(key, value);
			}
		}

		public bool Remove(TKey key)
		{
			lock (_padlock)
			{
				return _dictionary.Remove(key);
			}
		}

		public void Clear()
		{
			lock (_padlock)
			{
				_dictionary.Clear();
			}
		}

		IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
		{
			lock (_padlock)
			{
				return new List<KeyValuePair<TKey, TValue>>(_dictionary).GetEnumerator();
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			lock (_padlock)
			{
				return new List<KeyValuePair<TKey, TValue>>(_dictionary).GetEnumerator();
			}
		}
	}
}
