using System.Collections.Generic;

namespace Utils.Core.GUI.Trending.Utils.Buffer
{
    /// <summary>
    /// Thread-safe buffer of the latest items: beyond its capacity the oldest item is dropped.
    /// </summary>
    public class SafeBuffer<T>
    {
        private readonly LinkedList<T> items = new LinkedList<T>();
        private readonly int capacity;

        public SafeBuffer(int capacity)
        {
            this.capacity = capacity;
        }

        public int Count
        {
            get { lock (items) { return items.Count; } }
        }

        public void AddLast(T item)
        {
            lock (items)
            {
                items.AddLast(item);
                if (items.Count > capacity)
                    items.RemoveFirst();
            }
        }

        public List<T> ToList()
        {
            lock (items)
            {
                return new List<T>(items);
            }
        }

        public void Clear()
        {
            lock (items)
            {
                items.Clear();
            }
        }
    }
}
