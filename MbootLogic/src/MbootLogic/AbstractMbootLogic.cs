using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Globalization;
using Mboot;
using CommInterfaces;
using Protocol;

namespace MbootLogic
{
    /// <summary>
    /// Drives one serial bootloader session through a chain of relay modules. Route level 0 is the
    /// host-side module and each opened relay adds one level. Commands go out one at a time. Every
    /// Send blocks until a reply arrives, the timeout expires, or the resend limit is reached. A 10
    /// ms timer runs alongside to track link liveness and send keepalives.
    /// </summary>
    public abstract class AbstractMbootLogic
    {
        #region public
        public event MbootLogicDebugInfoEventDelegate MbootDebugInfoEvent;

        public AbstractMbootLogic(MbootMain instance)
        {
            // The timer starts at once and fires every 10 ms. Each tick adds 10 to both the send
            // stopwatch and the online-timeout counter, so those counters are in milliseconds with
            // 10 ms resolution.
            m_MbootLogicTimerCallback = new TimerCallback(MbootLogicTimerEvent);
            m_MbootLogicTimer = new Timer(m_MbootLogicTimerCallback);
            m_MbootLogicTimer.Change(0, 10);

            // Every frame, data frame or error reported by MbootMain resets the online-timeout
            // counter. Only script command frames are stored as the reply that Send waits for.
            m_Mboot = instance;
            m_Mboot.DataFrameReceivedEvent += new MbootMain.MbootDataFrameEventHandler(MbootDataReceived);
            m_Mboot.SriptCommandFrameReceivedEvent += new MbootMain.MbootSriptCommandFrameEventHandler(MbootScriptCommandReceived);
            m_Mboot.MbootDebugInfoEvent += new MbootLogicDebugInfoEventDelegate(m_Mboot_MbootDebugInfoEvent);
            m_Mboot.ErrorReceivedEvent += new MbootMain.MbootErrorEventHandler(MbootErrorReceived);
        }

        /// <summary>
        /// Gets an instance of IMemoryConnection for a memory area.
        /// </summary>
        /// <param name="memoryArea">Memory area number.</param>
        /// <returns>Instance of IMemoryConnection.</returns>
        public IMemoryConnection GetMemory(byte memoryArea)
        {
            return (new MbootMemory(this, memoryArea));
        }

        /// <summary>
        /// Connects to DPC.
        /// </summary>
        /// <param name="loaderFile">Loader application file as byte array.</param>
        /// <param name="route">Route to target DPC in format 0.255.</param>
        /// <param name="loaderPath">Loader file path.</param>
        /// <param name="loaderAddress">Loader address.</param>
        /// <param name="key">Used key number.</param>
        /// <param name="resetCommand">Reset command string.</param>
        public void Connect(byte[] loaderFile, string route, string loaderPath, string loaderAddress, string key, string resetCommand)
        {
            // While this flag is true, keepalives are suppressed. This stops a timer-driven
            // GET_BOOT_INFO from interleaving with the handshake, relay opening and loader
            // transfer.
            m_MbootIsConnecting = true;
            // Status is set to loading with a max of 1 and a current of 0 before any traffic, so a
            // progress display has a valid range from the start.
            UpdateFileLoadingStatus(true, "", 1, 0);

            // Reset module and handshake
            if (!GoOnline(resetCommand))
            {
                throw new Exception("Unable to go online.");
            }

            // Open correct route
            OpenRoute(route);

            // Load loader application for MBoot or new Mboot application
            if (loaderFile != null)
            {
                // The loader is only sent when a file is given. With a null file the session stays
                // on whatever application already runs at the end of the route.
                SendLoaderFile(loaderFile, loaderAddress, loaderPath, key);
            }

            m_MbootIsConnecting = false;
        }

        /// <summary>
        /// Closes connection.
        /// </summary>
        public void Close()
        {
            // Relay closing and the exit command are only sent while the link is believed online.
            // Otherwise Send would return null for every command anyway.
            if (m_MbootIsOnline)
            {
                // close relays from highest level to level 0
                while (m_currentLevel > 0)
                {
                    LogDebugInfo("Closing relay level " + m_currentLevel + ".");

                    // CloseRelay lowers m_currentLevel before it sends. So the loop always ends
                    // once level 0 is reached, even when replies are missing, and only a missing
                    // OK reply stops it early with an exception.
                    if (!CloseRelay())
                    {
                        m_MbootIsOnline = false;
                        m_currentLevel = 0;
                        throw new Exception("Unable to close relays.");
                    }
                }

                // The exit command is sent last, at level 0, after all relays are closed. Its
                // reply is not checked.
                ScriptCommandFrame scFrame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_EXIT_BOOTLOADER");
                Send(scFrame);
            }

            m_MbootIsOnline = false;
            m_currentLevel = 0;
        }

        /// <summary>
        /// Reads memory.
        /// </summary>
        /// <param name="memoryArea">Memory area number.</param>
        /// <param name="address">Start address for reading.</param>
        /// <param name="length">Bytes to read.</param>
        /// <param name="data">Byte array containing read data.</param>
        public void Read(byte memoryArea, uint address, uint length, out byte[] data)
        {
            // The result buffer is sized to the requested length up front, and the received blocks
            // are copied into it in order. With length 0 no read command is sent and an empty
            // array is returned.
            byte[] readBytes = new byte[length]; // stores read data to this buffer

            uint bytesRead = 0; // counter to hold bytes read
            data = null;

            // selects smallest comminication buffer size in route
            ushort bufferSize = 0xFFFF;
            // Every frame crosses every module up to the current level, so the smallest buffer
            // along the route limits the block size. This assumes boot info exists for every level
            // from 0 to CurrentLevel.
            for (byte i = 0; i <= CurrentLevel; i++)
            {
                if (((BootInfo)m_bootInfoTable[i]).CommunicationBufferSize < bufferSize)
                {
                    bufferSize = ((BootInfo)m_bootInfoTable[i]).CommunicationBufferSize;
                }
            }

            // removes transport frame and send message protocol bytes from buffer size
            ushort blockSize = (ushort)(bufferSize - 12);

            ScriptCommandFrame scFrameLocal = null;
            ScriptCommandFrame receivedScFrame = null;

            // check if reading from different memory area than previously read from
            if (m_memoryArea != memoryArea)
            {
                scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_MEMORY_AREA");
                scFrameLocal.EditParameter("Memory area", memoryArea.ToString());
                receivedScFrame = Send(scFrameLocal);
                if (receivedScFrame == null)
                {
                    throw new Exception("Timeout while setting memory area.");
                }
                if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Failed to set memory area.");
                }
                m_memoryArea = memoryArea;
            }

            while (bytesRead < length)
            {
                scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_READ");
                // modify Address parameter in frame accordingly
                scFrameLocal.EditParameter("Address", (address + bytesRead).ToString());
                // modify Count parameter frame accordingly
                if (blockSize > (length - bytesRead))
                {
                    scFrameLocal.EditParameter("Count", (length - bytesRead).ToString());
                }
                else
                {
                    scFrameLocal.EditParameter("Count", blockSize.ToString());
                }

                receivedScFrame = Send(scFrameLocal);
                if (receivedScFrame == null)
                {
                    throw new Exception("Timeout while reading data.");
                }
                if (!receivedScFrame.Name.Equals("BL_RESPONSE_READ"))
                {
                    throw new Exception("Failed to read data.");
                }

                // The offset advances by the number of bytes the device actually returned, not by
                // the requested count. A short reply is therefore followed by another read from
                // the next unread address.
                Array.Copy((Array)receivedScFrame.GetParameterAsByteArray("Data"), 0, (Array)readBytes, (int)bytesRead, receivedScFrame.GetParameterAsByteArray("Data").Length);
                bytesRead += (uint)receivedScFrame.GetParameterAsByteArray("Data").Length;
            }
            data = readBytes;
        }

        /// <summary>
        /// Signs a memory block.
        /// </summary>
        /// <param name="dataAddress">Start address of the data to sign.</param>
        /// <param name="dataLength">Length of the data to sign.</param>
        /// <param name="macAddress">Destination address for the signature.</param>
        /// <returns>True if signing succeeded.</returns>
        public bool Sign(uint dataAddress, uint dataLength, uint macAddress)
        {
            ScriptCommandFrame scFrameLocal = null;
            ScriptCommandFrame receivedScFrame = null;

            scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SIGN");
            // modify Address, length and destination parameter in frame accordingly
            scFrameLocal.EditParameter("Address", dataAddress.ToString());
            scFrameLocal.EditParameter("Length", dataLength.ToString());
            scFrameLocal.EditParameter("Destination", macAddress.ToString());

            receivedScFrame = Send(scFrameLocal);
            if (receivedScFrame == null)
            {
                throw new Exception("Timeout while signing.");
            }
            if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
            {
                throw new Exception("Failed to set sign.");
            }

            return true;
        }

        /// <summary>
        /// Writes memory.
        /// </summary>
        /// <param name="memoryArea">Memory area number.</param>
        /// <param name="address">Start address for writing.</param>
        /// <param name="length">Bytes to write.</param>
        /// <param name="data">Data to be written.</param>
        public void Write(byte memoryArea, uint address, uint length, byte[] data)
        {
            uint writtenBytes = 0;

            // selects smallest comminication buffer size in route
            ushort bufferSize = 0xFFFF;
            for (byte i = 0; i <= CurrentLevel; i++)
            {
                if (((BootInfo)m_bootInfoTable[i]).CommunicationBufferSize < bufferSize)
                {
                    bufferSize = ((BootInfo)m_bootInfoTable[i]).CommunicationBufferSize;
                }
            }

            // removes transport frame, data frame and send message protocol bytes from buffer size
            ushort blockSize = (ushort)(bufferSize - 16);

            ScriptCommandFrame scFrameLocal = null;
            ScriptCommandFrame receivedScFrame = null;

            // check if writing from different memory area than previously
            if (m_memoryArea != memoryArea)
            {
                scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_MEMORY_AREA");
                scFrameLocal.EditParameter("Memory area", memoryArea.ToString());
                receivedScFrame = Send(scFrameLocal);
                if (receivedScFrame == null)
                {
                    throw new Exception("Timeout while setting memory area.");
                }
                if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Failed to set memory area.");
                }
                m_memoryArea = memoryArea;
            }

            // The device numbers incoming data blocks from zero. The counter is reset before each
            // transfer so that the first block sent, number 0, matches what the device expects.
            scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_RESET_BLOCK_NUMBER");
            receivedScFrame = Send(scFrameLocal);
            if (receivedScFrame == null)
            {
                throw new Exception("Timeout while resetting block number.");
            }
            if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
            {
                throw new Exception("Failed to reset block number.");
            }

            // The block number is a byte, so it wraps to 0 after block 255.
            byte blockNumber = 0;
            while (writtenBytes < length)
            {
                uint blockLength = 0;
                if (blockSize > (length - writtenBytes))
                {
                    // send only the bytes that are left to send
                    blockLength = length - writtenBytes;
                }
                else
                {
                    blockLength = blockSize;
                }

                byte[] blockData = new byte[blockLength];
                Array.Copy((Array)data, (long)writtenBytes, (Array)blockData, 0, (int)blockLength);
                // blockNumber is incremented after use, which is why the error message below
                // reports blockNumber - 1 as the failed block.
                DataFrame scFrame = new DataFrame(blockNumber++, (address + writtenBytes), blockData, false);

                // Data blocks are addressed to the current level, the module at the end of the
                // route.
                receivedScFrame = Send(new TransportFrame((byte)TransportFrameDefinitions.STANDARD, (byte)m_currentLevel, scFrame.GetFrameAsByteArray()));
                // Check that frame was received.
                if (receivedScFrame == null)
                {
                    throw new Exception("Timeout while waiting response.");
                }
                else if (!receivedScFrame.Name.Equals("BL_RESPONSE_BLOCK_OK"))
                {
                    throw new Exception("Error sending datablock " + (blockNumber - 1) + ".");
                }
                writtenBytes += blockLength;
            }
            // The WRITE command is sent only after every block has been acknowledged with
            // BLOCK_OK, and only an OK reply to it counts as success.
            scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_WRITE");
            receivedScFrame = Send(scFrameLocal);
            if (receivedScFrame == null)
            {
                throw new Exception("Timeout while waiting response to write command.");
            }
            else if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
            {
                throw new Exception("Invalid response to write command.");
            }
        }

        #endregion

        #region protected
        /// <summary>
        /// Loads a text file of hex records, one record per line, into the target. Each line
        /// becomes one transport frame.
        /// </summary>
        protected void Send_File(byte[] file, string path, string key)
        {
            try
            {
                ScriptCommandFrame scFrameLocal = null;
                ScriptCommandFrame receivedScFrame = null;

                string memoryArea = string.Empty;
                string fileName = string.Empty;

                // parse memory area name and file name from path
                int index = path.IndexOf(":");
                if (index == -1)
                {
                    throw new Exception("Invalid path syntax. Failed to parse memory area.");
                }
                memoryArea = path.Substring(0, index);
                // The name part keeps everything after the first colon, including any further
                // colons.
                if (!path.EndsWith(":"))
                {
                    fileName = path.Substring(index + 1);
                }

                // set memory area
                scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_MEMORY_AREA");
                scFrameLocal.EditParameter("Memory area", memoryArea);
                m_memoryArea = -1;
                receivedScFrame = Send(scFrameLocal);
                if (receivedScFrame == null)
                {
                    throw new Exception("Timeout while setting memory area.");
                }
                if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Failed to set memory area.");
                }

                // set filename if it exists in path
                if (!fileName.Equals(string.Empty))
                {
                    scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_FILENAME");
                    // The file name is sent with a terminating NUL character.
                    fileName = fileName + '\0';
                    scFrameLocal.EditParameter("File name", fileName);
                    receivedScFrame = Send(scFrameLocal);
                    if (receivedScFrame == null)
                    {
                        throw new Exception("Timeout while setting filename.");
                    }
                    if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
                    {
                        throw new Exception("Failed to set filename.");
                    }
                }

                // set key if it is needed
                if (!key.Equals(string.Empty))
                {
                    scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_KEY");
                    scFrameLocal.EditParameter("Key selector", key);
                    receivedScFrame = Send(scFrameLocal);
                    if (receivedScFrame == null)
                    {
                        throw new Exception("Timeout while setting key.");
                    }
                    if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
                    {
                        throw new Exception("Failed to set key.");
                    }
                }

                scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_RESET_BLOCK_NUMBER");
                receivedScFrame = Send(scFrameLocal);
                if (receivedScFrame == null)
                {
                    throw new Exception("Timeout while resetting block number.");
                }
                if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Failed to reset block number.");
                }

                byte frameType = 0;
                if (key.Equals(string.Empty))
                {
                    // plaintext data frame
                    frameType = (byte)TransportFrameDefinitions.STANDARD;
                }
                else
                {
                    // encrypted data frame
                    frameType = (byte)TransportFrameDefinitions.LSCSH;
                }

                int loadedBytes = 0;
                string dataText = string.Empty;
                LogDebugInfo("Starting to load file. Path " + path);
                // The loop runs at least once, so an empty file still sends one zero-length frame
                // before WRITE.
                do
                {
                    UpdateFileLoadingStatus(true, ("Loading file. Path " + path), ((uint)file.Length), ((uint)loadedBytes));

                    // Separate one hex frame from file
                    while (loadedBytes < file.Length && file[loadedBytes] != 0x0A && file[loadedBytes] != 0x0D)
                    {
                        dataText = dataText + (char)file[loadedBytes];
                        loadedBytes++;
                    }
                    // Pass extra line feeds and carriage returns
                    while (loadedBytes < file.Length && (file[loadedBytes] == 0x0A || file[loadedBytes] == 0x0D))
                    {
                        loadedBytes++;
                    }

                    // Each pair of hex characters becomes one byte. With an odd number of
                    // characters the last one is dropped. Example: "0A1B2" yields 0x0A, 0x1B.
                    byte[] hexData = new byte[dataText.Length / 2];

                    // Parse hex values from text to byte array
                    for (int i = 0; i < hexData.Length; i++)
                    {
                        // byte.Parse throws on any non-hex character. The catch below wraps that
                        // error like a protocol failure.
                        hexData[i] = byte.Parse(dataText.Substring((i * 2), 2), NumberStyles.HexNumber);
                    }

                    // Create and send frame

                    TransportFrame transportFrame = new TransportFrame(frameType, m_currentLevel, hexData);

                    receivedScFrame = Send(transportFrame);
                    // Check that frame was received
                    if (receivedScFrame == null)
                    {
                        throw new Exception("Timeout while sending TransportFrame.");
                    }
                    // Each record must be acknowledged with BLOCK_OK before the next one is parsed
                    // and sent.
                    if (!receivedScFrame.Name.Equals("BL_RESPONSE_BLOCK_OK"))
                    {
                        throw new Exception("Failed to send data frame.");
                    }

                    dataText = string.Empty;

                } while (loadedBytes < file.Length);
                UpdateFileLoadingStatus(true, ("Loading file. Path " + path), ((uint)file.Length), ((uint)loadedBytes));

                scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_WRITE");
                receivedScFrame = Send(scFrameLocal);
                if (receivedScFrame == null)
                {
                    throw new Exception("Timeout while waiting response to write command.");
                }
                else if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Invalid response to write command.");
                }
            }
            catch (Exception e)
            {
                // On failure, loading is marked finished with the message, and the last progress
                // values are kept so a display can show where it stopped.
                UpdateFileLoadingStatus(false, ("Failed to load file. Path " + path + ". Message: " + e.Message), m_file_statusMax, m_file_statusNow);
                throw (new Exception("SendFile method failed. Reason: " + e.Message));
            }
            UpdateFileLoadingStatus(false, ("Loading file. Path " + path), m_file_statusMax, m_file_statusNow);
        }

        /// <summary>
        /// Sets current +  and all lower levels keepalive counter to zero. Must be called with frequency of more than MbootTimeout - SendTimeout.
        /// </summary>
        private void SendKeepAlive()
        {
            // Keepalive is skipped while connecting. One missing reply marks the link offline, and
            // after that Send returns null until GoOnline succeeds again.
            if (!m_MbootIsConnecting)
            {
                ScriptCommandFrame scFrame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_GET_BOOT_INFO");
                if (Send(scFrame) == null)
                {
                    m_MbootIsOnline = false;
                }
            }
        }

        /// <summary>
        /// Opens relays to destination.
        /// </summary>
        /// <param name="channel">Channel number to open.</param>
        private bool OpenRelay(byte channel)
        {
            // Sent to the current level, which opens its relay on the given channel. The level is
            // incremented only after an OK reply.
            ScriptCommandFrame scFrame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_OPEN_RELAY");
            scFrame.EditParameter("Channel number", System.Convert.ToString(channel));
            ScriptCommandFrame receivedScFrame = Send(scFrame);
            if (receivedScFrame != null && receivedScFrame.Name == "BL_RESPONSE_OK")
            {
                LogDebugInfo("Opening relay, level " + (m_currentLevel + 1) + ", channel " + channel + ".");

                m_currentLevel++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes relay.
        /// </summary>
        private bool CloseRelay()
        {
            ScriptCommandFrame scFrame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_CLOSE_RELAY");
            // The level is lowered before sending, so the close command goes to the parent module
            // that owns the relay. Level 0 is never lowered.
            if (m_currentLevel != 0)
            {
                m_currentLevel--;
            }
            ScriptCommandFrame receivedScFrame = Send(scFrame);
            if (receivedScFrame != null && receivedScFrame.Name == "BL_RESPONSE_OK")
            {
                // After the decrement, m_currentLevel + 1 is the level whose relay was just
                // closed, used here to look up its channel for the log.
                LogDebugInfo("Closed relay, level " + (m_currentLevel + 1) + ", channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel + 1)]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets timeout when sending MBoot command.
        /// </summary>
        public uint TimeoutInMs
        {
            get { return m_sendTimeout; }
            set { m_sendTimeout = value; }
        }

        /// <summary>
        /// Current level.
        /// </summary>
        public byte CurrentLevel
        {
            get { return m_currentLevel; }
        }

        /// <summary>
        /// Gets current route in dot separated format.
        /// </summary>
        public string CurrentRoute
        {
            get
            {
                string route = string.Empty;
                // Channels are joined with dots. The separator is left out after the last entry.
                for (int i = 0; i < m_currentRoute.Count; i++)
                {
                    string channel = m_currentRoute[i];
                    route = route + channel;
                    if (i != m_currentRoute.Count - 1)
                    {
                        route = route + '.';
                    }
                }

                return route;
            }
        }

        /// <summary>
        /// Sends MBoot get_boot_info-message at regular intervals to keep commnication alive.
        /// </summary>
        public bool KeepAlive
        {
            get { return m_keepAlive; }
            set { m_keepAlive = value; }
        }

        /// <summary>
        /// Enables / disables verbose status information about loading Flash driver via event.
        /// </summary>
        public bool Debug
        {
            set { m_debug = value; }
        }

        /// <summary>
        /// Sets maximum baudrate to be used for changing baudrate.
        /// If its not set, it has no effect.
        /// </summary>
        public uint MaxBaudrate
        {
            set { m_maxBaudRate = value; }
            get { return m_maxBaudRate; }
        }

        #endregion


        protected string m_file_loadStatus = string.Empty;
        protected byte m_currentLevel;
        protected uint m_file_statusMax = 0;
        protected uint m_file_statusNow = 0;
        protected bool m_file_loading = false;

        #region private
        /// <summary>
        /// HashTable for storing BootInfo object for different module levels.
        /// </summary>
        private Hashtable m_bootInfoTable = new Hashtable();
        private string m_debugStr = string.Empty;
        private List<string> m_currentRoute = new List<string>();
        private uint m_sendTimeout = 4000;
        private uint m_relayWaitTime = 1000;
        private uint m_relayOpenAttemps = 10;
        private uint m_baudrateChangeWaitTime = 1000;
        private uint m_connectTimeout = 15000;
        private bool m_keepAlive = false;
        private bool m_debug = false;
        private uint m_MbootTimeout = 9000;
        private uint m_progressBarStep = 100;
        private bool m_MbootIsConnecting = true;
        private int m_resendCount = 5;
        uint m_maxBaudRate = 0xFFFFFFFF;

        private uint m_onlineTimeoutCounter;
        private bool m_MbootIsOnline;

        /// <summary>
        /// This method is called when the send timer or keepalive timer expires.
        /// </summary>
        /// <param name="obj">Timer event object.</param>
        private void MbootLogicTimerEvent(object obj)
        {
            // The timer runs on a thread-pool thread while Send polls m_sendTimer on the calling
            // thread. Send resets it to 0 before each attempt.
            m_sendTimer += 10;
            m_onlineTimeoutCounter += 10;

            // With the default 9000 ms and no traffic received for 9 s, the link is marked
            // offline, and every later Send returns null without transmitting.
            if (m_onlineTimeoutCounter >= m_MbootTimeout)
            {
                m_MbootIsOnline = false;
            }

            // A keepalive is sent only after the send stopwatch passes the send timeout plus 1 s.
            // With the default 4000 ms that is 5 s since the last send started.
            if (KeepAlive == true && m_sendTimer >= (m_sendTimeout + 1000) && m_MbootIsOnline == true && Monitor.TryEnter(m_sendLock))
            {
                try
                {
                    SendKeepAlive();
                }
                finally
                {
                    Monitor.Exit(m_sendLock);
                }
            }
        }

        private void MbootScriptCommandReceived(object sender, byte level, byte type, ScriptCommandFrame scFrame)
        {
            m_receivedScFrame = scFrame;
            m_receivedScFrameLevel = level;
            m_receivedScFrameType = type;
            m_onlineTimeoutCounter = 0;
        }

        private void MbootDataReceived(object sender, byte level, byte type, DataFrame scFrame)
        {
            m_onlineTimeoutCounter = 0;
        }

        private void MbootErrorReceived(object sender, int errorcode)
        {
            // Reset online timeout counter.
            m_onlineTimeoutCounter = 0;
        }
        /// <summary>
        /// Reset and connect to DPC.
        /// </summary>
        /// <returns>True if reset and handshake were executed successfully, else false.</returns>
        private bool GoOnline(string resetCommand)
        {
            // A session that is already online skips reset and handshake, so Connect can be called
            // again to switch routes without resetting the module.
            if (m_MbootIsOnline)
            {
                return true;
            }

            if (m_Mboot.ResetAndHandShake(resetCommand, (int)m_connectTimeout))
            {
                m_MbootIsOnline = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Opens route to destination.
        /// </summary>
        /// <param name="route">Route in string with syntax. 0.255.255</param>
        private void OpenRoute(string route)
        {
            // flag to keep track of lowest level closing event
            // (ie. level 2 to 0 or level 1 to 0 in 3 lever network). 
            // This flag is used to indicate that ChangeHostBaudRate is not
            // needed upon level 0 to level x relay open after the lowest level close event.
            bool baudRateChanged = false; 

            // parse route in string format to byte array
            List<string> dpcRoute = new List<string>();

            dpcRoute = ParseRoute(route);

            // close unnecessary relays. Start comparing previous route with new one
            // from same level that is current level
            int relayStartLevel = 0;
            if (m_currentRoute.Count != 0)
            {
                // relayStartLevel ends as the count of leading entries that match. Example: old
                // 0.3.5 and new 0.3.7 match two entries.
                for (int i = 0; (i <= (m_currentRoute.Count - 1)) && (i < (dpcRoute.Count)); i++)
                {
                    // if at same level the channels do not match, break
                    if (dpcRoute[i] != m_currentRoute[i])
                    {
                        break;
                    }

                    // if match, store next level to 'relayStartLevel'
                    relayStartLevel++;
                }

                // only raise baudrate if previously closed level is raised, otherwise go to relayStartLevel directly
                if (relayStartLevel != 0)
                {
                    relayStartLevel--;
                }
                // if previous route was longer than new route, close those relays
                if (relayStartLevel <= m_currentLevel)
                {
                    while (m_currentLevel > relayStartLevel)
                    {
                        CloseRelay();
                        // Once any relay has been closed, the host-side link has already been
                        // tuned, so the level-0 baud rate change below is skipped.
                        baudRateChanged = true;
                    }
                }
                else
                {
                    // otherwise start opening new relays
                    relayStartLevel = m_currentLevel;
                }
            }
            // The level and route are overwritten even when the old route had fewer levels than
            // the shared prefix. The opening loop then continues from the level actually reached.
            m_currentLevel = (byte)relayStartLevel;
            m_currentRoute = dpcRoute;

            // Sets Mboot's host baudrate to module's baudrate at first level.
            if (relayStartLevel == 0 && baudRateChanged == false)
            {
                // The host port rate is only negotiated when the route starts fresh at level 0.
                RaiseBaudRate(relayStartLevel);
            }

            // Counter for failed relay opening attemps after baudrate raise, 
            // after every 'm_resendCount' attempt return
            byte relayOpenAttemptCounter = 0;

            // open relays to destination
            while (m_currentLevel + 1 < dpcRoute.Count)
            {
                if (OpenRelay(System.Convert.ToByte(m_currentRoute[System.Convert.ToByte(m_currentLevel + 1)])))
                {
                    // After a relay opens, the new module may need time to start. The code waits
                    // m_relayWaitTime (default 1000 ms) and then polls GET_BOOT_INFO, up to
                    // m_relayOpenAttemps times (default 10), before giving up.
                    for (int i = 0; i < m_relayOpenAttemps; i++)
                    {
                        ScriptCommandFrame receivedScFrame = null;

                        LogDebugInfo("Waiting " + m_relayWaitTime.ToString() + "ms, " + (i + 1) + "/" + m_relayOpenAttemps + " attempt.");
                        // The wait is split into m_progressBarStep slices of 100 ms so loading
                        // status advances during it.
                        for (uint counter = 0; counter < m_relayWaitTime; counter += m_progressBarStep)
                        {
                            UpdateFileLoadingStatus(true,"Opening relay level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] + ", " + (i + 1) + "/" + m_relayOpenAttemps + " attempt.", m_relayWaitTime, counter);
                            Thread.Sleep((int)m_progressBarStep);
                        }

                        // MBoot get_boot_info command
                        ScriptCommandFrame scFrame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_GET_BOOT_INFO");
                        receivedScFrame = Send(scFrame);

                        if (receivedScFrame != null && receivedScFrame.Name.Equals("BL_RESPONSE_BOOT_INFO"))
                        {
                            // Store received BootInfo object to bootInfoTable
                            if (m_bootInfoTable[m_currentLevel] != null)
                            {
                                m_bootInfoTable.Remove(m_currentLevel);
                            }
                            // The fresh boot info replaces any stored entry for this level. It
                            // sets the CRC mode and buffer size used for every later frame at this
                            // level.
                            m_bootInfoTable.Add(m_currentLevel, new BootInfo(receivedScFrame));

                            LogDebugInfo("Relay opened.");
                            break;
                        }
                        else
                        {
                            LogDebugInfo("Relay did not open.");
                            if (i + 1 == m_relayOpenAttemps)
                            {
                                throw new Exception("Unable to open relays.");
                            }
                        }
                    }

                    RaiseBaudRate(m_currentLevel);

                }
                else
                {
                    // Only refused OPEN_RELAY commands are counted here. After m_resendCount
                    // failures (default 5) the whole route open fails.
                    relayOpenAttemptCounter++;
                }

                if (relayOpenAttemptCounter >= m_resendCount)
                {
                    throw new Exception("Unable to open relays.");
                }
            }
        }

        /// <summary>
        /// Sends MBoot loader file (in DLecu binary format).
        /// </summary>
        /// <param name="loaderFile">DLecu file in binary format.</param>
        /// <param name="loaderAddress">Memory address where loader is loaded.</param>
        /// <param name="loaderPath">Path to where loader is loaded.</param>
        /// <param name="key">Used key in file loading, empty string if no key needed.</param>
        private void SendLoaderFile(byte[] loaderFile, string loaderAddress, string loaderPath, string key)
        {
            // Send loader application or full application file.
            Send_File(loaderFile, loaderPath, key);

            // Jump to loader address.
            ScriptCommandFrame startLoaderScFrame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_START_LOADER");
            // The first two characters are dropped as a prefix. Four or eight hex digits must
            // remain.
            loaderAddress = loaderAddress.Substring(2);
            uint Address = 0;
            byte[] Bytes = new byte[4];

            // Parse loader address to little endian.
            if (loaderAddress.Length == 4)
            {
                Bytes[0] = byte.Parse(loaderAddress.Substring(2, 2), NumberStyles.HexNumber);
                Bytes[1] = byte.Parse(loaderAddress.Substring(0, 2), NumberStyles.HexNumber);
                Bytes[2] = 0;
                Bytes[3] = 0;
            }
            else if (loaderAddress.Length == 8)
            {
                Bytes[0] = byte.Parse(loaderAddress.Substring(6, 2), NumberStyles.HexNumber);
                Bytes[1] = byte.Parse(loaderAddress.Substring(4, 2), NumberStyles.HexNumber);
                Bytes[2] = byte.Parse(loaderAddress.Substring(2, 2), NumberStyles.HexNumber);
                Bytes[3] = byte.Parse(loaderAddress.Substring(0, 2), NumberStyles.HexNumber);
            }
            else
            {
                throw new Exception("Unable to parse loader address.");
            }
            Address += (uint)Bytes[3] << 24;
            Address += (uint)Bytes[2] << 16;
            Address += (uint)Bytes[1] << 8;
            Address += Bytes[0];

            startLoaderScFrame.EditParameter("Address", System.Convert.ToString(Address));

            // Send command.
            ScriptCommandFrame receivedScFrame = Send(startLoaderScFrame);

            // Check loader starting result.
            if (receivedScFrame == null)
            {
                throw new Exception("Unable to start bootloader.");
            }
            else if (receivedScFrame.Name != "BL_RESPONSE_OK")
            {
                throw new Exception("Unable to start bootloader.");
            }
        }

        /// <summary>
        /// Raises the baudrate used in connection to maximum for module (see module's Mboot's reference).
        /// </summary>
        private void RaiseBaudRate(int downstreamLevel)
        {
            try
            {
                if (!IsBaudRateChangingSupported())
                {
                    LogDebugInfo("Baudrate changing not supported at level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] + ". Waiting " + m_baudrateChangeWaitTime + "ms.");
                    for (uint counter = 0; counter < m_baudrateChangeWaitTime; counter += m_progressBarStep)
                    {
                        UpdateFileLoadingStatus(true,"Baudrate changing not supported at level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] + ".", m_baudrateChangeWaitTime, counter);
                        Thread.Sleep((int)m_progressBarStep);
                    }
                    return;
                }

                // Test & Change baudrate of host interface if raising from level 0 of the route
                if (downstreamLevel == 0)
                {
                    string validBaudRate = TestAndChangeBaudRate(false);
                    if (validBaudRate == "0")
                    {
                        LogDebugInfo("Baudrate not changed at level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] + ". Waiting " + m_baudrateChangeWaitTime + "ms.");
                        for (uint counter = 0; counter < m_baudrateChangeWaitTime; counter += m_progressBarStep)
                        {
                            UpdateFileLoadingStatus(true,"Baudrate not changed at level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] + ".", m_baudrateChangeWaitTime, counter);
                            Thread.Sleep((int)m_progressBarStep);
                        }
                        return;
                    }
                    LogDebugInfo("Changin level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] +
                    " baudrate to " + validBaudRate + ". Waiting " + m_baudrateChangeWaitTime + "ms.");
                    // The wait comes before the host rate changes, giving the module time to
                    // switch its side first.
                    for (uint counter = 0; counter < m_baudrateChangeWaitTime; counter += m_progressBarStep)
                    {
                        UpdateFileLoadingStatus(true,
                        "Changin level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] +
                        " baudrate to " + validBaudRate + ".", m_baudrateChangeWaitTime, counter);
                        Thread.Sleep((int)m_progressBarStep);
                    }
                    m_Mboot.ChangeHostBaudRate(validBaudRate);
                }
                else
                {
                    // Change baudrate of both channels of this module's relays.
                    string validBaudRate = TestAndChangeBaudRate(true);
                    if (validBaudRate == "0")
                    {
                        LogDebugInfo("Baudrate not changed at level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] + ". Waiting " + m_baudrateChangeWaitTime + "ms.");
                        for (uint counter = 0; counter < m_baudrateChangeWaitTime; counter += m_progressBarStep)
                        {
                            UpdateFileLoadingStatus(true,"Baudrate not changed at level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] + ".", m_baudrateChangeWaitTime, counter);
                            Thread.Sleep((int)m_progressBarStep);
                        }
                        return;
                    }
                    LogDebugInfo("Changin level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] +
                    " baudrate to " + validBaudRate + ". Waiting " + m_baudrateChangeWaitTime + "ms.");
                    for (uint counter = 0; counter < m_baudrateChangeWaitTime; counter += m_progressBarStep)
                    {
                        UpdateFileLoadingStatus(true,
                        "Changin level " + m_currentLevel + " channel " + m_currentRoute[System.Convert.ToByte(m_currentLevel)] +
                        " baudrate to " + validBaudRate + ".", m_baudrateChangeWaitTime, counter);
                        Thread.Sleep((int)m_progressBarStep);
                    }
                }
            }
            catch (Exception E)
            {
                throw (new Exception("RaiseBaudRate failed. Reason: " + E.Message));
            }
        }

        /// <summary>
        /// Checks if baudrate changing is supported.
        /// </summary>
        /// <returns>True if baudrate changing is supported, else false.</returns>
        private bool IsBaudRateChangingSupported()
        {
            // Send MBoot get_boot_info command
            if (m_bootInfoTable[m_currentLevel] != null)
            {
                return ((BootInfo)m_bootInfoTable[m_currentLevel]).ChangeableBaudrate;
            }
            else
            {
                ScriptCommandFrame scFrame = null;
                ScriptCommandFrame receivedScFrame = null;

                scFrame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_GET_BOOT_INFO");
                receivedScFrame = Send(scFrame);

                if (receivedScFrame == null)
                {
                    throw new Exception("Timeout while getting bootinfo.");
                }
                else if (receivedScFrame.Name.Equals("BL_RESPONSE_BOOT_INFO"))
                {
                    // Store received BootInfo object to bootInfoTable
                    if (m_bootInfoTable[m_currentLevel] != null)
                    {
                        m_bootInfoTable.Remove(m_currentLevel);
                    }
                    m_bootInfoTable.Add(m_currentLevel, new BootInfo(receivedScFrame));

                    return ((BootInfo)m_bootInfoTable[m_currentLevel]).ChangeableBaudrate;
                }
                else
                {
                    throw new Exception("Failed to get bootinfo.");
                }
            }
        }

        /// <summary>
        /// Tests validity of channel's DPC's baudrates and returns fastest baudrate.
        /// </summary>
        /// <param name="bothChannels">True if both of DPC's downstream and upstream channels are 
        /// changed to test baudrate, else false (only upstream channel + DPC's module).</param>
        private string TestAndChangeBaudRate(bool bothChannels)
        {
            // The rates are tried from fastest to slowest, and the first that passes wins. Rates
            // above MaxBaudrate are skipped. With the default 0xFFFFFFFF none are skipped.
            List<string> baudRates = new List<string>();

            // add common baudrates
            baudRates.Add("921600");
            baudRates.Add("460800");
            baudRates.Add("230400");
            baudRates.Add("115200");
            baudRates.Add("57600");
            baudRates.Add("38400");
            baudRates.Add("19200");

            string validBaudRate = "0";

            // test baudrate
            if (bothChannels == true)
            {
                foreach (string baudRate in baudRates)
                {
                    if(System.Convert.ToUInt32(baudRate) <= m_maxBaudRate)
                    {
                        // Both ends of the link must accept the rate before either is changed.
                        // This keeps the two sides from ending up on different rates.
                        if (TestBaudRate("254", baudRate) && TestBaudRate("255", baudRate))
                        {
                            // Channel 255 is changed before channel 254. A failure after the tests
                            // passed throws, because the link may then be half-switched.
                            if (ChangeBaudRate("255", baudRate))
                            {
                                if (ChangeBaudRate("254", baudRate))
                                {
                                    validBaudRate = baudRate;
                                }
                                else
                                {
                                    throw new Exception("Failed to change downstream channel baud rate.");
                                }
                            }
                            else
                            {
                                throw new Exception("Failed to change upstream channel baud rate.");
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (string baudRate in baudRates)
                {
                    if (System.Convert.ToUInt32(baudRate) <= m_maxBaudRate)
                    {
                        // Only channel 255 is tested and changed here. When ChangeBaudRate fails
                        // it throws, so the loop only moves to the next rate after a failed test.
                        if (TestBaudRate("255", baudRate) && ChangeBaudRate("255", baudRate))
                        {
                            validBaudRate = baudRate;
                            break;
                        }
                    }
                }
            }

            return validBaudRate;
        }

        /// <summary>
        /// Test given channel's validity with given baudrate.
        /// </summary>
        /// <param name="channel">Channel to test.</param>
        /// <param name="baudRate">Baudrate to test.</param>
        /// <returns>True if baudrate is supported, else false.</returns>
        private bool TestBaudRate(string channel, string baudRate)
        {
            ScriptCommandFrame scFrameLocal = null;
            ScriptCommandFrame receivedScFrame = null;
            bool modifiedLocal = false;
            scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_IS_VALID_BAUD_RATE");
            scFrameLocal.EditParameter("Channel number", channel);
            scFrameLocal.EditParameter("Baud rate", baudRate);

            // Channel 254 is addressed to the parent module one level down. The level is lowered
            // only for this one send and restored right after.
            if (channel == "254" && m_currentLevel > 0)
            {
                m_currentLevel--;
                modifiedLocal = true;
            }

            receivedScFrame = Send(scFrameLocal);

            if (modifiedLocal) m_currentLevel++;

            if (receivedScFrame == null)
            {
                throw new Exception("Timeout while validating baudrate");
            }
            if (receivedScFrame.Name.Equals("BL_RESPONSE_OK") || receivedScFrame.Name.Equals("BL_RESPONSE_ERROR"))
            {
                switch (receivedScFrame.Name)
                {
                    case "BL_RESPONSE_OK":
                        return true;
                    case "BL_RESPONSE_ERROR":
                        // Error code 58 is treated as "rate not supported", which returns false.
                        // Any other error code throws.
                        if (receivedScFrame.GetParameterAsString("Error code") != "58")
                        {
                            throw new Exception("Unexpected argument in error-response frame.");
                        }
                        return false;
                }
                throw new Exception("Unidentified RESPONSE detected in the TestBaudRate method.");


            }
            else
            { throw new Exception("Failed to validate baudrate."); }
        }

        /// <summary>
        /// Change given channel's baudrate with given baudrate.
        /// </summary>
        /// <param name="channel">Channel to change.</param>
        /// <param name="baudRate">Baudrate to use.</param>
        /// <returns>True if baudrate is changed, else false.</returns>
        private bool ChangeBaudRate(string channel, string baudRate)
        {
            bool modifiedLocal = false;
            ScriptCommandFrame scFrameLocal = null;
            ScriptCommandFrame receivedScFrame = null;

            scFrameLocal = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_BAUD_RATE");

            scFrameLocal.EditParameter("Channel number", channel);
            scFrameLocal.EditParameter("Baud rate", baudRate);

            // Same level adjustment as in TestBaudRate, so the SET_BAUD_RATE for channel 254
            // reaches the parent module.
            if (channel == "254" && m_currentLevel > 0)
            {
                m_currentLevel--;
                modifiedLocal = true;
            }
            receivedScFrame = Send(scFrameLocal);

            if (modifiedLocal) m_currentLevel++;
            if (receivedScFrame == null)
            {
                throw new Exception("Timeout while setting new baudrate.");
            }
            else if (!receivedScFrame.Name.Equals("BL_RESPONSE_OK"))
            {
                throw new Exception("Failed to set new baudrate.");
            }

            return true;
        }

        /// <summary>
        /// Sends MBoot command frame.
        /// </summary>
        /// <param name="scFrame">Command frame as MbootLibrary.ScriptCommandFrame class instance.</param>
        /// <returns>ScriptCommandFrame instance with received MbootLibrary.ScriptCommandFrame or null if fails.</returns>
        protected ScriptCommandFrame Send(ScriptCommandFrame scFrame)
        {
            return Send(scFrame, m_sendTimeout,"");
        }

        /// <summary>
        /// Sends MBoot command frame to given level.
        /// </summary>
        /// <param name="level">Level in D-PC route that the command is targeted to.</param>
        /// <param name="scFrame">Command frame as MbootLibrary.ScriptCommandFrame class instance.</param>
        /// <returns>ScriptCommandFrame instance with received MbootLibrary.ScriptCommandFrame or null if fails.</returns>
        protected ScriptCommandFrame Send(ScriptCommandFrame scFrame, byte level)
        {
            return Send(scFrame, m_sendTimeout, "", level);
        }

        /// <summary>
        /// Sends MBoot data frame.
        /// </summary>
        /// <param name="dFrame">Data frame as MbootLibrary.DataFrame class instance.</param>
        /// <returns>ScriptCommandFrame instance with received MbootLibrary.ScriptCommandFrame or null if fails.</returns>
        protected ScriptCommandFrame Send(DataFrame dFrame)
        {
            return Send(dFrame,m_sendTimeout,"");
        }

        /// <summary>
        /// Sends MBoot data frame.
        /// </summary>
        /// <param name="timeoutInMs">Time to wait for device to answer in ms.</param>
        /// <param name="dFrame">Data frame as MbootLibrary.DataFrame class instance.</param>
        /// <returns>ScriptCommandFrame instance with received MbootLibrary.ScriptCommandFrame or null if fails.</returns>
        protected ScriptCommandFrame Send(DataFrame dFrame, uint timeoutInMs, string waitingText)
        {
            LogDebugInfo("Sending dataframe.");
            TransportFrame tFrame = new TransportFrame(System.Convert.ToByte(TransportFrameDefinitions.STANDARD), System.Convert.ToByte(m_currentLevel), dFrame.GetFrameAsByteArray());
            return Send(tFrame, timeoutInMs, waitingText);
        }

        /// <summary>
        /// Sends MBoot command frame.
        /// </summary>
        /// <param name="timeoutInMs">Time to wait for device to answer in ms.</param>
        /// <param name="scFrame">Command frame as MbootLibrary.ScriptCommandFrame class instance.</param>
        /// <returns>ScriptCommandFrame instance with received MbootLibrary.ScriptCommandFrame or null if fails.</returns>
        protected ScriptCommandFrame Send(ScriptCommandFrame scFrame, uint timeoutInMs, string waitingText)
        {
            return Send(scFrame, timeoutInMs, waitingText, m_currentLevel);
        }
        /// <summary>
        /// Sends MBoot command frame to given level.
        /// </summary>
        /// <param name="level">Level in DPC route that the command is targeted to.</param>
        /// <param name="timeoutInMs">Time to wait for device to answer in ms.</param>
        /// <param name="scFrame">Command frame as MbootLibrary.ScriptCommandFrame class instance.</param>
        /// <returns>ScriptCommandFrame instance with received MbootLibrary.ScriptCommandFrame or null if fails.</returns>
        protected ScriptCommandFrame Send(ScriptCommandFrame scFrame, uint timeoutInMs, string waitingText, byte level)
        {
            LogDebugInfo("Sending " + scFrame.Name + " to level " + level + ".");
            foreach(CommandParameter commPar in scFrame.Parameters)
            {
                LogDebugInfo(scFrame.Name + ", parameter '" + commPar.Name + "', value '" + commPar.Value + "'");
            }
            TransportFrame tFrame = new TransportFrame(System.Convert.ToByte(TransportFrameDefinitions.STANDARD), System.Convert.ToByte(level), scFrame.GetFrameAsByteArray());
            return Send(tFrame, timeoutInMs, waitingText);
        }

        /// <summary>
        /// Sends MBoot transport frame.
        /// </summary>
        /// <param name="tFrame">Transport frame as MbootLibrary.TransportFrame class instance.</param>
        /// <returns>ScriptCommandFrame instance with received MbootLibrary.ScriptCommandFrame or null if fails.</returns>
        protected ScriptCommandFrame Send(TransportFrame tFrame)
        {
            return Send(tFrame,m_sendTimeout, "");
        }

        /// <summary>
        /// Sends MBoot transport frame.
        /// Tries to resend if frame is not received. Times out by resending several times.
        /// </summary>
        /// <param name="tFrame">Transport frame as MbootLibrary.TransportFrame class instance.</param>
        /// <param name="timeoutInMs">Time to wait for device to answer in ms.</param>
        /// <returns>ScriptCommandFrame instance with received MbootLibrary.ScriptCommandFrame or null if fails.</returns>
        protected ScriptCommandFrame Send(TransportFrame tFrame, uint timeoutInMs, string waitingText)
        {
            lock (m_sendLock)
            {
            if (m_MbootIsOnline)
            {
                // While a send waits longer than the online timeout, the online timeout is raised
                // to that wait so a long command does not mark the link offline. It is restored
                // before returning.
                uint MbootTimeoutLocal = m_MbootTimeout;

                if (timeoutInMs > MbootTimeoutLocal)
                {
                    // This is need in order not to mess up keepalive when 
                    // executing long time outs.
                    m_MbootTimeout = timeoutInMs;
                }

                // The CRC mode follows the boot info of the current level, not of the level the
                // frame is addressed to. With no boot info yet, CRC is off.
                if (m_bootInfoTable[m_currentLevel] != null)
                {
                    m_Mboot.CRCUsed = ((BootInfo)m_bootInfoTable[m_currentLevel]).CRC16;
                }
                else
                {
                    m_Mboot.CRCUsed = false;
                }

                // Only timeouts and error code 53 count as attempts. Any other reply, including
                // other errors, ends the loop and is returned to the caller.
                for (int i = 0; i < m_resendCount; )
                {
                    m_sendTimer = 0;
                    // The stored reply is cleared before each send, so a late reply to an earlier
                    // frame cannot be taken for this one once it has been cleared.
                    m_receivedScFrame = null;

                    m_Mboot.SendMessage(tFrame);

                    byte[] sentBuffer = tFrame.GetFrameAsByteArray();
                    m_debugStr = "Sent frame [" + sentBuffer.Length + "]: ";
                    for (int j = 0; j < sentBuffer.Length; j++)
                    {
                        m_debugStr = m_debugStr + sentBuffer[j].ToString("X2") + " ";
                    }
                    LogDebugInfo(m_debugStr);

                    // This busy-waits in 1 ms sleeps, while m_sendTimer advances in 10 ms steps
                    // from the timer thread.
                    while (m_sendTimer < timeoutInMs)
                    {
                        if (m_receivedScFrame != null)
                        {
                            break;
                        }
                        if (waitingText != "")
                        {
                            // Progress for long waits is reported in whole seconds.
                            UpdateFileLoadingStatus(true, waitingText, (timeoutInMs / 1000), (m_sendTimer / 1000));
                        }
                        Thread.Sleep(1);
                    }

                    if (m_receivedScFrame == null)
                    {
                        i++;
                        LogDebugInfo(i + ". send timeout.");
                    }
                    else
                    {
                        LogDebugInfo("Received " + m_receivedScFrame.Name);
                        
                        foreach (CommandParameter commPar in m_receivedScFrame.Parameters)
                        {
                            if(commPar.Value is byte[])
                            {
                                LogDebugInfo(m_receivedScFrame.Name + ", parameter '" + commPar.Name + "',  value ' byte[] '");
                            }
                            else
                            {
                                LogDebugInfo(m_receivedScFrame.Name + ", parameter '" + commPar.Name + "',  value '" + commPar.Value + "'");
                            }
                        }

                        // This rebuilds the received transport frame from the stored level and
                        // type, only to log its bytes.
                        TransportFrame receivedTFrame = new TransportFrame(m_receivedScFrameType, m_receivedScFrameLevel, m_receivedScFrame.GetFrameAsByteArray());
                        byte[] receivedTFrameBytes = receivedTFrame.GetFrameAsByteArray();

                        m_debugStr = "Received frame [" + receivedTFrameBytes.Length + "]: ";

                        for (int j = 0; j < receivedTFrameBytes.Length; j++)
                        {
                            m_debugStr = m_debugStr + receivedTFrameBytes[j].ToString("X2") + " ";
                        }
                        LogDebugInfo(m_debugStr);

                        if (m_receivedScFrame.Name.Equals("BL_RESPONSE_ERROR"))
                        {
                            // Error code 53 is retried like a timeout. If every attempt ends that
                            // way, the last error frame is returned instead of null.
                            if (m_receivedScFrame.GetParameterAsString("Error code").Equals("53"))
                            {
                                i++;
                                LogDebugInfo(i + ". send timeout.");
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                m_MbootTimeout = MbootTimeoutLocal;
                // After the retries run out with no reply, this returns null, the value every
                // caller treats as a timeout.
                return m_receivedScFrame;
            }
            else
            {
                return null;
            }
            }
        }

        /// <summary>
        /// Parses route string to list.
        /// </summary>
        /// <param name="route">Route string in format 0.255.255.</param>
        /// <returns>List including DPC route.</returns>
        private List<string> ParseRoute(string route)
        {
            List<string> parsedRoute = new List<string>();
            byte relayChannel = 0;

            // Only the empty string is rejected here. Entry 0 is kept as text and never parsed.
            // Every later entry must parse as a byte from 0 to 255, because it becomes a relay
            // channel number.
            if (route == string.Empty)
            {
                throw new Exception("No route specified.");
            }

            string[] tokens = route.Split('.');

            foreach (string token in tokens)
            {
                parsedRoute.Add(token);
            }

            for (int i = 1; i < tokens.Length; i++)
            {
                if (!byte.TryParse(tokens[i], out relayChannel))
                {
                    throw new Exception("Invalid route.");
                }
            }
            return parsedRoute;
        }

        private void m_Mboot_MbootDebugInfoEvent(object sender, string info)
        {
            // Debug info from MbootMain is forwarded only when debugging is on. LogDebugInfo
            // checks the same flag again.
            if (m_debug)
            {
                LogDebugInfo(info);
            }
        }
        protected void LogDebugInfo(string info)
        {
            if (m_debug && MbootDebugInfoEvent != null)
            {
                MbootDebugInfoEvent(this, "MbootLogic info: " + info);
            }
        }
        /// <summary>
        /// Only stores the status values. It raises no event, so readers must poll the protected
        /// fields.
        /// </summary>
        protected void UpdateFileLoadingStatus(bool loading, string text, uint statusMax, uint statusNow)
        {
            m_file_loading = loading;
            m_file_loadStatus = text;
            m_file_statusMax = statusMax;
            m_file_statusNow = statusNow;
        }

        private Mboot.ScriptCommandFrame m_receivedScFrame;
        private byte m_receivedScFrameLevel;
        private byte m_receivedScFrameType;
        private TimerCallback m_MbootLogicTimerCallback;
        private Timer m_MbootLogicTimer;
        private uint m_sendTimer;
        private readonly object m_sendLock = new object();
        protected MbootMain m_Mboot;
        /// <summary>
        /// -1 cannot equal any byte area number, so the first Read or Write always sets the area.
        /// </summary>
        private int m_memoryArea = -1;
        
        #endregion
    }
}
