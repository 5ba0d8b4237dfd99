namespace Utils.Core.GUI.Trending.Utils.Buffer
{
    /// <summary>
    /// Two queues: writers add to the active write buffer while one reader empties the active read
    /// buffer; Update swaps them when the reader is done.
    /// </summary>
    public class TDoubleBuffer<T>
    {
        private readonly object sync = new object();
        private TBuffer<T> writeBuffer = new TBuffer<T>();
        private TBuffer<T> readBuffer = new TBuffer<T>();

        public TBuffer<T> ActiveWriteBuffer
        {
            get { lock (sync) { return writeBuffer; } }
        }

        public TBuffer<T> ActiveReadBuffer
        {
            get { lock (sync) { return readBuffer; } }
        }

        /// <summary>
        /// Makes what was written readable. Items still in the read buffer stay ahead of them.
        /// </summary>
        public void Update()
        {
            lock (sync)
            {
                TBuffer<T> written = writeBuffer;
                writeBuffer = new TBuffer<T>();
                readBuffer.AddRange(written.TakeAll());
            }
        }
    }
}
