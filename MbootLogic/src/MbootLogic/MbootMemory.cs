/*
 * Adapts an AbstractMbootLogic object to the IMemoryConnection interface by forwarding reads and
 * writes for one memory area, plus signing requests. open and close do nothing, so calls can be
 * made right after construction.
 */
using System;

using CommInterfaces;

namespace MbootLogic
{
    internal class MbootMemory : IMemoryConnection
    {
        private AbstractMbootLogic m_MbootLogic;

        /// <summary>
        /// Memory area passed with every read and write; stays 0xFF unless the two-argument
        /// constructor sets it.
        /// </summary>
        private byte m_memoryArea = 0xFF;

        public MbootMemory(AbstractMbootLogic MbootLogic)
        {
            m_MbootLogic = MbootLogic;
        }

        public MbootMemory(AbstractMbootLogic MbootLogic, byte memoryArea)
        {
            m_MbootLogic = MbootLogic;
            m_memoryArea = memoryArea;
        }

        #region IMemoryConnection Members

        public void open()
        {
            //No need to open the MbootMemory
        }
        public void close()
        {
        }
        public void read(uint address, uint length, byte[] data)
        {
            // Rejects undersized buffers before any device access takes place.
            if ((uint)data.Length < length)
                throw new Exception("Data-array too small.");
            byte[] d;

			m_MbootLogic.Read(m_memoryArea, address, length, out d);		
            // Copies only the first length bytes into data; Array.Copy throws if d holds fewer.
            Array.Copy(d, data, length);
        }
        public void write(uint address, uint length, byte[] data)
        {
            if ((uint)data.Length < length)
                throw new Exception("Data-array too small.");
            m_MbootLogic.Write(m_memoryArea, address, length, data);
        }
        public bool sign(uint dataAddress, uint dataLength, uint macAddress)
        {
            // Unlike read and write, signing passes no memory area.
            return m_MbootLogic.Sign(dataAddress, dataLength, macAddress);
        }
        #endregion
    }
}
