namespace App
{
    using System;

    /// <summary>
    /// Reads and writes the header and parameter blocks through the table archive.
    /// </summary>
    public class ParameterReader
    {
        #region Constants

        private const ushort RequiredSizeOffset = 0x0200;

        private const ushort UsedSizeOffset = 0x0220;

        private const ushort ChecksumOffset = 0x6000;

        #endregion

        #region Private Fields

        /// <summary>
        /// Communication object used to request/send parameters
        /// </summary>
        private TableArchive archive;

        #endregion

        #region Constructors

        /// <summary>
        /// The archive is kept as given and is used on every read and write.
        /// </summary>
        public ParameterReader(TableArchive archive)
        {
            this.archive = archive;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Get all used parameters
        /// </summary>
        /// <returns></returns>
        public ParameterMessage ReadParameterSet()
        {
            return ReadParameterSet((ushort)ResourceReader.ReadInt32(10517), (ushort)ResourceReader.ReadInt32(10521));
        }

        /// <summary>
        /// Get the parameter header
        /// </summary>
        /// <returns></returns>
        public ParameterHeader ReadHeader()
        {
            // Request header data from hardware
            byte[] data = null;

            // Returns null when the transfer fails, and a header with IsDataInvalid set when the
            // transfer succeeds but the checksum does not match.
            if (archive.ReadStreamedPlain((uint)ResourceReader.ReadInt32(10525), (ushort)ResourceReader.ReadInt32(10529), ref data))
            {
                // Convert bytes received to data structure and return it
                return new ParameterHeader(data);
            }

            return null;
        }

        /// <summary>
        /// Stores all updated parameters
        /// </summary>
        public bool VerifyParameterSet(ParameterMessage message)
        {
            return WriteParameterSet((ushort)ResourceReader.ReadInt32(10533), (ushort)ResourceReader.ReadInt32(10537), message);
        }

        /// <summary>
        /// Reads the header and the parameters it describes
        /// </summary>
        /// <param name="headerAddress"></param>
        /// <param name="dataAddress"></param>
        /// <returns></returns>
        private ParameterMessage ReadParameterSet(ushort headerAddress, ushort dataAddress)
        {
            // Get header
            byte[] headerData = null;

            // Returns null only when the header transfer fails; a header that fails its checksum
            // still yields a message.
            if (archive.ReadStreamedPlain(headerAddress, (ushort)ResourceReader.ReadInt32(10541), ref headerData))
            {
                // Convert bytes received to data structure
                ParameterHeader header = new ParameterHeader(headerData);
                byte[] parameterData = null;

                // Request rest of data from hardware if no error
                ushort length;
                // An invalid header skips the data read, so the message is built with null
                // parameter data.
                if (!header.IsDataInvalid)
                {
                    // The length comes from the two counts in the header; the cast to ushort drops
                    // any bits above 16, so large counts wrap.
                    length = (ushort)(ResourceReader.ReadInt32(10545) * header.SystemParameterCount + ResourceReader.ReadInt32(10549) * header.ApplicationParameterCount);
                    // The result is ignored; when the read fails, parameterData may stay null or
                    // hold partial data.
                    archive.ReadStreamedPlain(dataAddress, length, ref parameterData);
                }

                // Convert bytes received to data structure and return it
                ParameterMessage message = new ParameterMessage(header, parameterData);
                return message;
            }

            return null;
        }

        /// <summary>
        /// Stores all updated parameters
        /// </summary>
        private bool WriteParameterSet(ushort headerAddress, ushort dataAddress, ParameterMessage message)
        {
            // Store parameters
            if (archive.WriteBytes(dataAddress, message.Bytes))
            {
                // Store header
                return archive.WriteBytes(headerAddress, message.Frame.RawBytes);
            }

            return ResourceReader.ReadInt32(10553) != 0;
        }

        /// <summary>
        /// Compares byte by byte and returns as soon as the lengths differ or a byte differs; both
        /// arrays must be non-null.
        /// </summary>
        private bool AreEqual(byte[] first, byte[] second)
        {
            // Check array lengths
            if (first.Length != second.Length)
            {
                return ResourceReader.ReadInt32(10557) != 0;
            }

            // Validate data bytes
            for (int index = ResourceReader.ReadInt32(10561); index < first.Length; index += ResourceReader.ReadInt32(10569))
            {
                if (first[index] != second[index])
                {
                    return ResourceReader.ReadInt32(10565) != 0;
                }
            }

            return ResourceReader.ReadInt32(10573) != 0;
        }

        #endregion
    }
}
