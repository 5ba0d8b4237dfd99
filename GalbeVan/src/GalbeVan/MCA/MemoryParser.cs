/*
 * Reads and writes an MCA parameter set in the MCA EEPROM through MicroCommunicationHandler. The
 * 17-byte header sits at 0x0200 and the 8-byte parameter records start at 0x0220, leaving 32 bytes
 * of room for the header. A read takes the header first, because its system and application counts
 * fix how many data bytes follow. It then hands both buffers to ParameterSetStructure, which
 * splits them.
 */
using CommUtils;

namespace GalbeVan.MCA
{
    public class MemoryParser
    {
        const ushort Sector1Header = 0x0200;
        const ushort Sector1Data = 0x0220;
        const ushort Sector4Header = 0x6000;

        MicroCommunicationHandler _communication;

        public MemoryParser(MicroCommunicationHandler communication)
        {
            _communication = communication;
        }

        public ParameterSetStructure GetParameterSet()
        {
            // Uses the first-sector header and data addresses.
            return GetParameterSet(Sector1Header, Sector1Data);
        }

        public MemoryHeader GetMemoryHeader()
        {
            byte[] data = null;
            // Returns null when the EEPROM read reports failure; a header whose checksum fails is
            // still returned, with IsDataInvalid set.
            if (_communication.ReadMCAEeprom(Sector1Header, MemoryHeader.HeaderDataLength, ref data))
            {
                return new MemoryHeader(data);
            }
            return null;
        }

        public bool SetParameterSet(ParameterSetStructure parameterSet)
        {
            return SetParameterSet(Sector1Header, Sector1Data, parameterSet);
        }

        private ParameterSetStructure GetParameterSet(ushort headerAddress, ushort dataAddress)
        {
            byte[] h_data = null;
            byte[] p_data = null;
            if (_communication.ReadMCAEeprom(headerAddress, MemoryHeader.HeaderDataLength, ref h_data))
            {
                MemoryHeader header = new MemoryHeader(h_data);
                if (!header.IsDataInvalid)
                {
                    // Example: 3 system and 5 application parameters give (3 + 5) × 8 = 64 bytes.
                    // The sum is cast to ushort, so it wraps above 65535.
                    ushort parameterDataLength = (ushort)(header.SystemParameterCount * ParameterData.ParameterDataLength +
                                            header.ApplicationParameterCount * ParameterData.ParameterDataLength);
                    // When the header is invalid this is skipped and p_data stays null, so the
                    // structure built below carries only the header.
                    _communication.ReadMCAEeprom(dataAddress, parameterDataLength, ref p_data);
                }
                ParameterSetStructure parameterSet = new ParameterSetStructure(header, p_data);

                return parameterSet;
            }
            return null;
        }

        /// <summary>
        /// Writes the parameter records before the header and writes the header only if the data
        /// write succeeded. parameterSet.AsByteArray must not be null, which requires both
        /// parameter groups to exist.
        /// </summary>
        private bool SetParameterSet(ushort headerAddress, ushort dataAddress, ParameterSetStructure parameterSet)
        {
            bool retvalue = false;
            retvalue = _communication.WriteMCAEeprom(dataAddress, parameterSet.AsByteArray);
            retvalue = retvalue && _communication.WriteMCAEeprom(headerAddress, parameterSet.Header.AsByteArray);
            return retvalue;
        }

        /// <summary>
        /// Byte-by-byte equality: a length mismatch or the first differing byte gives false, and
        /// two empty arrays compare equal.
        /// </summary>
        private bool CompareData(byte[] original, byte[] copy)
        {
            if (original.Length != copy.Length)
            {
                return false;
            }
            for(int i=0; i<original.Length; i++)
            {
                if (original[i] != copy[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
