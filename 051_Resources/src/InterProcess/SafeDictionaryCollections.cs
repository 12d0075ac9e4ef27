/*
 * Provides two key-value collections: DynamicDictionary, a Dictionary keyed by object that can
 * also be read and written by position, and DynamicCollection, an OrderedDictionary whose keyed
 * and positional members each run under a private lock. DynamicCollection adds value searches and
 * TryGetValue forms that convert a stored value to a requested type. Its hidden members apply only
 * through a DynamicCollection reference; calls through an OrderedDictionary or IDictionary
 * reference reach the base class without the lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Resources.InterProcess
{
    internal class DynamicDictionary<TValue> : Dictionary<object, TValue>
    {
        public new TValue this[object key]
        {
            get => base[key];
            set => base[key] = value;
        }
        public new TValue this[int index]
        {
            // ElementAt walks the dictionary in its enumeration order to reach the position, so
            // each access costs time in proportion to the index, and an index at or beyond Count
            // throws ArgumentOutOfRangeException.
            get { return this.ElementAt(index).Value; }
            set
            {
                var item = this.ElementAt(index);
                var itemKey = item.Key;
                // Writes through the key found at that position, so the entry keeps its key and
                // only its value changes.
                this[itemKey] = value;
            }
        }
    }

    public class DynamicCollection : OrderedDictionary
    {
        private readonly object m_lock = new object();

        public new object this[object key]
        {
            get
            {
                lock (m_lock)
                {
                    return base[key];
                }
            }
            set
            {
                lock (m_lock)
                {
                    base[key] = value;
                }
            }
        }
        public new object this[int index]
        {
            get
            {
                lock (m_lock)
                {
                    return base[index];
                }
            }
            set
            {
                lock (m_lock)
                {
                    base[index] = value;
                }
            }
        }

        public new void Add(object key, object value)
        {
            lock (m_lock)
            {
                base.Add(key, value);
            }
        }
        public new void Insert(int index, object key, object value)
        {
            lock (m_lock)
            {
                base.Insert(index, key, value);
            }
        }
        public new void Clear()
        {
            lock (m_lock)
            {
                base.Clear();
            }
        }
        public new void Remove(object key)
        {
            lock (m_lock)
            {
                base.Remove(key);
            }
        }
        public new void RemoveAt(int index)
        {
            lock (m_lock)
            {
                base.RemoveAt(index);
            }
        }
        public new bool Contains(object key)
        {
            lock (m_lock)
            {
                return base.Contains(key);
            }
        }
        /// <summary>
        /// As an override rather than a hidden member, this also applies to callers holding an
        /// OrderedDictionary reference; the lock covers only obtaining the enumerator.
        /// </summary>
        public override IDictionaryEnumerator GetEnumerator()
        {
            lock (m_lock)
            {
                return base.GetEnumerator();
            }
        }

        public bool Exists(object value)
        {
            lock (m_lock)
            {
                foreach (var x in Values)
                {
                    // Compares by value equality, so boxed values that are equal match.
                    if (object.Equals(x, value))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public bool Exists<T>(System.Predicate<T> match)
        {
            lock (m_lock)
            {
                // Tests only the values of type T; a value of another type is skipped.
                foreach (T x in Values.OfType<T>())
                {
                    if (match(x))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public bool TryGetValue(object key, out object value)
        {
            value = null;
            lock (m_lock)
            {
                // Contains takes m_lock again on the same thread, which Monitor allows; holding
                // the lock across both calls keeps the key from being removed between the check
                // and the read.
                if (Contains(key))
                {
                    value = this[key];
                    return true;
                }
            }
            return false;
        }
        public bool TryGetValue<T>(object key, out T value)
        {
            value = default(T);
            if (TryGetValue(key, out object rtnValue))
            {
                try
                {
                    // Example: a stored string "5" with T int is not an int, so Convert.ChangeType
                    // yields 5; a stored 2 with T an enum is parsed from "2" into that enum's
                    // value 2. A value that cannot be converted throws, the catch swallows it, and
                    // the method returns false with value left at default(T).
                    if (rtnValue is T t)
                    {
                        value = t;
                    }
                    else
                    {
                        if (typeof(T).IsEnum)
                        {
                            value = (T)System.Enum.Parse(typeof(T), rtnValue.ToString());
                        }
                        else
                        {
                            value = (T)System.Convert.ChangeType(rtnValue, typeof(T));
                        }
                    }
                    return true;
                }
                catch (System.Exception)
                {

                }
            }
            return false;
        }
        public bool ContainsKey(object key)
        {
            lock (m_lock)
            {
                return Contains(key);
            }
        }
    }
}
