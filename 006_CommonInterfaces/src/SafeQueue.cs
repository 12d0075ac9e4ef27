namespace CommonInterfaces
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A queue that several threads may use at once. With a MaxSize above zero, the oldest
    /// entries are dropped so that no more than MaxSize stay queued.
    /// </summary>
    [Serializable]
    public class SafeQueue<T> : IEnumerable<T>
    {
        private readonly Queue<T> m_queue = new Queue<T>();
        private readonly object m_lock = new object();

        public int MaxSize { get; set; }

        public SafeQueue()
        {
        }

        public SafeQueue(int capacity)
        {
            MaxSize = capacity;
        }

        public int Count { get { lock (m_lock) return m_queue.Count; } }

        public void Enqueue(T item)
        {
            lock (m_lock)
            {
                m_queue.Enqueue(item);
                while (MaxSize > 0 && m_queue.Count > MaxSize)
                    m_queue.Dequeue();
            }
        }

        public T Dequeue() { lock (m_lock) return m_queue.Dequeue(); }

        public T Peek() { lock (m_lock) return m_queue.Count > 0 ? m_queue.Peek() : default(T); }

        public bool Contains(T item) { lock (m_lock) return m_queue.Contains(item); }

        public void Clear() { lock (m_lock) m_queue.Clear(); }

        public void CopyTo(T[] array, int index) { lock (m_lock) m_queue.CopyTo(array, index); }

        public T[] ToArray() { lock (m_lock) return m_queue.ToArray(); }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
