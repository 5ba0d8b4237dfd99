/*
 * Parses a bootloader's boot-info response frame into a read-only record of its build: identifier,
 * version, channel count, communication buffer size, capability flags and version limits. All the
 * work happens in the constructor, which checks the frame name, reads each named parameter as text
 * and converts it, while the properties only return the stored fields. Construction either
 * completes or throws, so a BootInfo object never exists with only part of the frame read.
 */
using System;
using Mboot;

namespace MbootLogic
{
    /// <summary>
    /// Class describing Mboot builds.
    /// </summary>
    public class BootInfo
    {
        /// <summary>
        /// These defaults stay in place until the constructor overwrites them, and the six boolean
        /// flags are only ever switched from false to true.
        /// </summary>
        private UInt16 m_ID							= 0;
        private byte m_version						= 0;
        private byte m_channels						= 0;
        private UInt16 m_commBufferSize				= 0;
        private bool m_encryptedReception			= false;
        private bool m_encryptedResponses			= false;
        private bool m_CRC16						= false;
        private bool m_relaying						= false;
        private bool m_changeableBaudrate			= false;
        private bool m_fileSystem					= false;
        private byte m_encryptionBlockSize			= 0;
        private UInt16 m_minimumVersion				= 0;
        private UInt16 m_genericVersion				= 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bootInfoFrame">Boot info frame.</param>
        public BootInfo(ScriptCommandFrame bootInfoFrame)
        {
            // One try around every step makes any failure surface as the same Exception type: a
            // wrong frame name, a parameter that cannot be read, or a number that will not
            // convert. Only the inner message is kept, not the inner exception's type.
            try
            {
                // The name is checked before any parameter is read, so a response of another kind
                // is rejected before any conversion is attempted.
                if (bootInfoFrame.Name != "BL_RESPONSE_BOOT_INFO")
                {
                    throw new Exception("Not bootinfo frame.");
                }

                // Convert.ToUInt16 and Convert.ToByte parse decimal text and throw on out-of-range
                // values. For example, a Version of "300" does not fit in a byte and fails the
                // whole construction through the catch below.
                m_ID = Convert.ToUInt16(bootInfoFrame.GetParameterAsString("ID"));
                m_version = Convert.ToByte(bootInfoFrame.GetParameterAsString("Version"));
                m_channels = Convert.ToByte(bootInfoFrame.GetParameterAsString("Channels"));
                m_commBufferSize = Convert.ToUInt16(bootInfoFrame.GetParameterAsString("Communication buffer size"));
                // A flag is set only when its parameter text is exactly "1". Values such as "0",
                // "true" or " 1" all leave it false, so they read as unsupported.
                if (bootInfoFrame.GetParameterAsString("Encrypted reception") == "1")
                {
                    m_encryptedReception = true;
                }
                if (bootInfoFrame.GetParameterAsString("Encrypted responses") == "1")
                {
                    m_encryptedResponses = true;
                }
                if (bootInfoFrame.GetParameterAsString("CRC16") == "1")
                {
                    m_CRC16 = true;
                }
                if (bootInfoFrame.GetParameterAsString("Relaying") == "1")
                {
                    m_relaying = true;
                }
                if (bootInfoFrame.GetParameterAsString("Changeable baud rate") == "1")
                {
                    m_changeableBaudrate = true;
                }
                if (bootInfoFrame.GetParameterAsString("File system") == "1")
                {
                    m_fileSystem = true;
                }
                m_minimumVersion = Convert.ToUInt16(bootInfoFrame.GetParameterAsString("Minimum version"));
                m_genericVersion = Convert.ToUInt16(bootInfoFrame.GetParameterAsString("M-boot generic version"));
            }
            catch (Exception e)
            {
                // The inner message is appended after a fixed prefix. For example, a frame of the
                // wrong kind produces "Error initializing BootInfo. Message: Not bootinfo frame."
                throw new Exception("Error initializing BootInfo. Message: " + e.Message);
            }
        }

        /// <summary>
        /// ID
        /// </summary>
        public UInt16 ID
        {
            // There are no setters, so every property returns the value fixed at construction for
            // the object's whole lifetime.
            get
            {
                return m_ID;
            }
        }

        /// <summary>
        /// Version
        /// </summary>
        public byte Version
        {
            get
            {
                return m_version;
            }
        }

        /// <summary>
        /// Channels
        /// </summary>
        public byte Channels
        {
            get
            {
                return m_channels;
            }
        }

        /// <summary>
        /// Comm buffer size
        /// </summary>
        public UInt16 CommunicationBufferSize
        {
            get
            {
                return m_commBufferSize;
            }
        }

        /// <summary>
        /// Encrypted reception supported.
        /// </summary>
        public bool EncryptedReception
        {
            get
            {
                return m_encryptedReception;
            }
        }

        /// <summary>
        /// Encrypted responses supported.
        /// </summary>
        public bool EncryptedResponses
        {
            get
            {
                return m_encryptedResponses;
            }
        }

        /// <summary>
        /// CRC16
        /// </summary>
        public bool CRC16
        {
            get
            {
                return m_CRC16;
            }
        }

        /// <summary>
        /// Rellaying supported.
        /// </summary>
        public bool Relaying
        {
            get
            {
                return m_relaying;
            }
        }

        /// <summary>
        /// Changeable baudrate
        /// </summary>
        public bool ChangeableBaudrate
        {
            get
            {
                return m_changeableBaudrate;
            }
        }

        /// <summary>
        /// File system supported.
        /// </summary>
        public bool FileSystem
        {
            get
            {
                return m_fileSystem;
            }
        }

        /// <summary>
        /// Encryption block size.
        /// </summary>
        public byte EncryptionBlockSize
        {
            get
            {
                return m_encryptionBlockSize;
            }
        }

        /// <summary>
        /// Minimum version.
        /// </summary>
        public UInt16 MinimumVersion
        {
            get
            {
                return m_minimumVersion;
            }
        }

        /// <summary>
        /// Generic version.
        /// </summary>
        public UInt16 GenericVersion
        {
            get
            {
                return m_genericVersion;
            }
        }
    }
}
