/*
 * Wraps a Dictionary so each single read or write runs under one private lock object, and exposes
 * that lock through Lock so a caller can hold it across several calls, such as a ContainsKey check
 * followed by Add. The enumerators and the Keys and Values collections are obtained inside the
 * lock but read the live dictionary afterwards, so iteration is covered only while the caller
 * holds Lock.
 */
using System;
using System.Collections.Generic;

namespace Resources.InterProcess
{
    [Serializable]
    public class SafeDictionary<TKey, TValue>
        : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly object _padlock = new object();
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Monitor locks are re-entrant, so a thread holding Lock can still call the members of
        /// this class, which lock the same object.
        /// </summary>
        public object Lock
        {
            get
            {
                return _padlock;
            }
        }

        public Dictionary<TKey, TValue>.KeyCollection Keys
        {
            get
            {
                lock (_padlock)
                {
                    return _dictionary.Keys;
                }
            }
        }

        public Dictionary<TKey, TValue>.ValueCollection Values
        {
            get
            {
                lock (_padlock)
                {
                    return _dictionary.Values;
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
                    // Throws KeyNotFoundException for a missing key; TryGetValue avoids the
                    // exception.
                    return _dictionary[key];
                }
            }
            set
            {
                lock (_padlock)
                {
                    // Adds the key or overwrites its value, whereas Add throws ArgumentException
                    // on a duplicate key.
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
            // The Dictionary enumerator may throw InvalidOperationException when another thread
            // adds keys during the iteration, unless the iterating caller holds Lock.
            lock (_padlock)
            {
                return _dictionary.GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (_padlock)
            {
                return _dictionary.GetEnumerator();
            }
        }
    }
}
