using System.Collections;

namespace Mboot
{
    /// <summary>
    /// A queue shared by the port callback and the worker threads; Dequeue gives null when empty.
    /// </summary>
    public class FrameQueue
    {
        private Queue m_queue = new Queue();

        public void Enqueue(object item)
        {
            lock (m_queue)
            {
                m_queue.Enqueue(item);
            }
        }

        public object Dequeue()
        {
            lock (m_queue)
            {
                if (m_queue.Count == 0)
                {
                    return null;
                }
                return m_queue.Dequeue();
            }
        }

        public int Count
        {
            get
            {
                lock (m_queue)
                {
                    return m_queue.Count;
                }
            }
        }

        public void Clear()
        {
            lock (m_queue)
            {
                m_queue.Clear();
            }
        }
    }
}
