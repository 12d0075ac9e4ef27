using System;
using System.Collections.Generic;
using System.Linq;

namespace PlugIn.Helpers
{
    /// <summary>
    /// A list whose members each lock around the single call on the inner list; enumeration
    /// walks a snapshot.
    /// </summary>
    [Serializable]
    public class SafeList<T> : IEnumerable<T>
    {
        private readonly object _padlock = new object();
        private readonly List<T> _list = new List<T>();

        public void Add(T value)
        {
            lock (_padlock)
            {
                _list.Add(value);
            }
        }

        public void AddRange(IEnumerable<T> collection)
        {
            lock (_padlock)
            {
                _list.AddRange(collection);
            }
        }

        public bool Contains(T item)
        {
            lock (_padlock)
            {
                return _list.Contains(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_padlock)
            {
                return _list.ToList().GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
