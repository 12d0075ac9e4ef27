/*
 * Wraps a List<T> so each single operation runs under a private lock, and implements IList<T> so
 * it can be used wherever a list is expected. Add and AddRange raise CollectionChanged while still
 * holding the lock, so handlers run on the writing thread and must not wait on another thread that
 * uses this list; Remove, RemoveAt, Insert, Clear and the indexer setter raise no event. Union,
 * Except and ToList return new lists built under the lock, which a caller can enumerate without
 * further locking.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Resources.InterProcess
{
    [Serializable]
    public class SafeList<T> : IEnumerable<T>, IList<T>, INotifyCollectionChanged
    {
        private readonly object _padlock = new object();
        private readonly List<T> _list = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Returns the inner list itself, so changes made through it bypass the lock and raise no
        /// CollectionChanged.
        /// </summary>
        public List<T> List
        {
            get
            {
                lock (_padlock)
                {
                    return _list;
                }
            }
            private set
            {
                return;
            }
        }

        public int Count
        {
            get
            {
                lock (_list)
                {
                    return _list.Count;
                }
            }
        }

        public SafeList(IEnumerable<T> list)
        {
            lock (_padlock)
            {
                // ToList copies the source, so later changes to the passed collection do not reach
                // this list; a null argument throws ArgumentNullException.
                _list = list.ToList();
            }

        }
        public SafeList()
        {

        }

        public T this[int index]
        {
            get
            {
                lock (_padlock)
                {
                    return _list[index];
                }
            }
            set
            {
                lock (_padlock)
                {
                    _list[index] = value;
                }
            }
        }

        /// <summary>
        /// The lock covers only obtaining the enumerator; List&lt;T&gt;'s enumerator throws
        /// InvalidOperationException if the list is changed while a caller is still iterating.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            lock (_padlock)
            {
                return _list.GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (_padlock)
            {
                return _list.GetEnumerator();
            }
        }

        public bool Remove(T value)
        {
            lock (_padlock)
            {
                return _list.Remove(value);
            }
        }

        public void Add(T value)
        {
            lock (_padlock)
            {
                _list.Add(value);
                // The event names the single added item, so a handler can apply the change without
                // rereading the whole list.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value));
            }
        }

        public List<T> Union(IEnumerable<T> second)
        {
            lock (_padlock)
            {
                // Union and Except are LINQ set operations, so duplicates are dropped, e.g. a list
                // of 1, 1, 2 united with 2, 3 gives 1, 2, 3; ToList materializes the result while
                // the lock is held.
                return _list.Union(second).ToList();
            }
        }

        public bool Exists(Predicate<T> match)
        {
            lock (_padlock)
            {
                return _list.Exists(match);
            }
        }

        public T Find(Predicate<T> match)
        {
            lock (_padlock)
            {
                return _list.Find(match);
            }
        }

        public List<T> Except(IEnumerable<T> second)
        {
            lock (_padlock)
            {
                return _list.Except(second).ToList();
            }
        }

        public void AddRange(IEnumerable<T> collection)
        {
            lock (_padlock)
            {
                // The collection is enumerated once, so a lazy one (items.Except(list)) still lists what it added.
                List<T> added = collection.ToList();
                _list.AddRange(added);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
            }
        }

        public void Clear()
        {
            lock (_padlock)
            {
                _list.Clear();
            }
        }

        public void ForEach(Action<T> action)
        {
            lock (_padlock)
            {
                // The action runs under the lock, so it must not wait on another thread that uses
                // this list; an action that adds or removes items makes List.ForEach throw
                // InvalidOperationException.
                _list.ForEach(action);
            }
        }

        public int IndexOf(T item)
        {
            lock (_padlock)
            {
                return _list.IndexOf(item);
            }
        }

        public void Insert(int index, T item)
        {
            lock (_padlock)
            {
                _list.Insert(index, item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (_padlock)
            {
                _list.RemoveAt(index);
            }
        }

        public bool Contains(T item)
        {

            lock (_padlock)
            {
                return _list.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {

            lock (_padlock)
            {
                _list.CopyTo(array, arrayIndex);
            }
        }

        public bool IsReadOnly => false;

        public List<T> ToList()
        {
            lock (_padlock)
            {
                return _list.ToList();
            }
        }
    }
}
