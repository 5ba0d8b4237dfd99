using System.Collections.Generic;

namespace Utils.Core.GUI.Trending.Utils.Buffer
{
    /// <summary>
    /// Thread-safe first-in first-out queue, one side of a TDoubleBuffer.
    /// </summary>
    public class TBuffer<T>
    {
        private readonly Queue<T> items = new Queue<T>();

        public int Count
        {
            get { lock (items) { return items.Count; } }
        }

        public bool Add(T item)
        {
            lock (items)
            {
                items.Enqueue(item);
                return true;
            }
        }

        public T Next()
        {
            lock (items)
            {
                return items.Count > 0 ? items.Dequeue() : default(T);
            }
        }

        internal void AddRange(IEnumerable<T> range)
        {
            lock (items)
            {
                foreach (T item in range)
                    items.Enqueue(item);
            }
        }

        internal List<T> TakeAll()
        {
            lock (items)
            {
                List<T> all = new List<T>(items);
                items.Clear();
                return all;
            }
        }
    }
}
