/*
 * Drives a device's bootloader through named script commands: erasing flash with an optional
 * timeout, sending files, writing a freshly generated random key, and reading properties or
 * executing batch data through the DPC helpers. ExecuteAction and PreActionHook receive a textual
 * action or hook name, choose a case by exact match or by substring, and take any argument from
 * between the first '(' and the first ')'. Paths use the form "memoryArea:destination", split by
 * ParsePath, and the memory area is selected with BL_COMMAND_SET_MEMORY_AREA before the command
 * that acts on it. Each command sent here treats a null response as a timeout and, except for the
 * inactivity-timeout settings, requires a reply with the expected name.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using Mboot;
using Protocol;

namespace MbootLogic
{
    /// <summary>
    /// Device specific class for Mboot interface. Methods and members from Mboot interface.
    /// </summary>
    public class SUTMbootLogic : AbstractMbootLogic, ISUTMbootLogic
    {
        // Default inactivity timeout values
        private int m_defaultInactivityTimeout = 10000;

        /// <summary>
        /// Constructor
        /// </summary>
        public SUTMbootLogic(MbootMain instance)
            : base(instance)
        {
			
        }

        /// <summary>
        /// Sends file to the SUT.
        /// </summary>
        /// <param name="file">File to be sent.</param>
        /// <param name="path">Path to where the data should be written on the SUT.</param>
        /// <param name="key">Key used to encrypt the data.</param>
        public void SendFile(byte[] file, string path, string key)
        {
            // Gently route to existing method
            Send_File(file, path, key);
        }

        /// <summary>
        /// PreAction hook, called before action.
        /// </summary>
        /// <param name="hookName">Name of the hook.</param>
        /// <param name="path">Path pointing to the destination.</param>
        public void PreActionHook(string hookName, string path)
        {
            // An exact "EraseFlash" erases with timeout 0, which takes the plain erase path. Any
            // other name containing "EraseFlash" carries a timeout in seconds in parentheses. All
            // other hook names do nothing.
            switch (hookName)
            {
                case "EraseFlash":
                    // It's a call for an Eraseflash operation
                    this.EraseFlashHook(path);
                    // This is logged after the erase, because EraseFlashHook returns only once the
                    // erase command has been answered or has thrown.
                    LogDebugInfo("Erasing flash with default timeout.");
                    break;
                default:
                    // Inspect if the hookName contains a timeout
                    // This is an example pattern how to detect-> Erase(35), we need to extract the parameter 35
                    if (hookName.Contains("EraseFlash"))
                    {
                        uint eraseTimeout = 0;

                        // Parse the name containing the timeout
                        try
                        {
                            // The argument is the text between the first '(' and the first ')'.
                            // For "EraseFlash(35)", startIdx is 10 and stopIdx is 13, so
                            // Substring(11, 2) gives "35" and a 35-second timeout.
                            int startIdx = hookName.IndexOf('(');
                            int stopIdx = hookName.IndexOf(')');
                            // "EraseFlash()" yields an empty string, which Convert.ToUInt32
                            // rejects. A name with no parentheses gives an index of -1, so
                            // Substring or the conversion throws. "EraseFlash(0)" parses to 0 and
                            // falls back to the plain erase path.
                            eraseTimeout = Convert.ToUInt32(hookName.Substring(startIdx + 1, stopIdx - startIdx - 1));
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Failed to parse PreactionHook name. " + e.Message);
                        }

                        LogDebugInfo("Erasing flash with " + eraseTimeout + "s timeout.");
                        this.EraseFlashHook(path, eraseTimeout);
                    }
                    break;
            }
        }

        /// <summary>
        /// PostAction hook, called after action.
        /// </summary>
        /// <param name="hookName">Name of the hook.</param>
        /// <param name="path">Path pointing to the destination.</param>
        public void PostActionHook(string hookName, string path)
        {
        }

		/// <summary>
        /// Get device property value as string.
        /// </summary>
        /// <param name="property">Property from Device tester interface.</param>
        /// <returns>Property value.</returns>
        public string GetDevicePropertyAsString(int property)
        {
			// The property from the bridge is ignored
			return "";
        }

        /// <summary>
        /// Get device property value as integer.
        /// </summary>
        /// <param name="property">Property from Device tester interface.</param>
        /// <returns>Property value.</returns>
        public int GetDevicePropertyAsInteger(int property)
        {
			// The property from the bridge is ignored
			return 0;
        }

        /// <summary>
        /// Executes action. Returns action result. ex. light value.
        /// </summary>
        /// <param name="action">Action to be taken.</param>
        /// <param name="path">Path where the data should be written on the SUT.</param>
        /// <param name="key">Key used to encrypt the data.</param>
        /// <param name="file">File to be saved for sending.</param>
        /// <returns>Action result.</returns>
        public object ExecuteAction(string action, byte[] file, string path, string key)
        {
            // Any failure inside, including one from the called helpers, is reported as a failed
            // loading status and rethrown with the prefix "ExecuteAction failed.". Only
            // GetProperty returns a value; every other action returns null.
            try
            {
                // An empty action skips the status message but still reaches the switch. There no
                // case or substring matches, so it ends in the old-style Send_File.
                if (action != "")
                {
                    // Execute action
                    UpdateFileLoadingStatus(true, "Executing action " + action + ".", 0, 0);
                    LogDebugInfo("Executing action " + action + ".");
                }
				
                switch (action)
                {
                    case "EraseFlash":
                        LogDebugInfo("Erasing flash with default timeout.");
                        this.EraseFlashHook(path);
                        break;

                    case "SendFile":
                        // Gently route to the existing method
                        Send_File(file, path, key);
                        break;

                    case "GenerateUniqueKey":
                        this.GenerateUniqueKey();
                        break;
					
                    default:										
                        // The substring tests run in a fixed order: GetProperty, then ExecuteXml,
                        // then EraseFlash. An action containing several of these keywords takes
                        // the first match, and anything matching none of them sends the file.
                        if (action.Contains("GetProperty"))
                        {
                            // GetProperty takes its memory area and property path from inside the
                            // parentheses, not from the path argument. For example,
                            // "GetProperty(3:1/2/5)" gives memAndPath "3:1/2/5", memory area "3"
                            // and property path "1/2/5".
                            int startIdx	= action.IndexOf('(');							
                            int stopIdx		= action.IndexOf(')');
							string memAndPath = action.Substring(startIdx + 1, stopIdx - startIdx - 1);
							string memoryArea = String.Empty;
							string propertyPath = String.Empty;
							ParsePath (memAndPath, ref memoryArea, ref propertyPath);
                            LogDebugInfo("GetProperty, memory area " + memoryArea + ", path " + propertyPath + ".");

							ushort[] propertyIDs = null;
							string[] splittedPropPath = null;							
							// char delimiter: "/"
							char[] delimiter = {'/'};
							// Empty entries are dropped, so "/1//2/" becomes {"1","2"}. Each piece
							// must be a decimal number from 0 to 65535, or the loop throws. An
							// empty property path yields an empty ID array.
							splittedPropPath = propertyPath.Split (delimiter, StringSplitOptions.RemoveEmptyEntries);
							// Cast string property path into ushort array
							propertyIDs = new ushort[splittedPropPath.Length];
							for (int i=0; i<splittedPropPath.Length; i++) 
							{
								if (!UInt16.TryParse (splittedPropPath[i], out propertyIDs[i]))
								{
									throw new Exception ("Failed to parse GetProperty command PropertyId path.");
								}
							}

							// Convert.ToByte limits the memory area to 0–255. The debug handler is
							// attached before GetProperty is called, so the connector's messages
							// reach the log.
							DPCConnector DPCConn = new DPCConnector(GetMemory(Convert.ToByte(memoryArea)));
                            // Register event handler
                            DPCConn.DPCConnectorInfoEvent += new DPCConnectorDebugInfoEventDelegate(DPCConn_DPCConnectorInfoEvent);
							Property prop = DPCConn.GetProperty(propertyIDs);
							// A null result is returned unchanged and without logging. A found
							// property has its type, length and each data entry logged.
							if (prop != null)
							{
								LogDebugInfo ("Found property, datatype " + prop.Type + ", length " + prop.XMLLength + ".");
								foreach (string data in prop.DataList)
								{
									LogDebugInfo ("Property data: " + data);
								}
							}
							return (prop);
						}
                        else if (action.Contains("ExecuteXml"))
                        {
                            // Write tempfile and execute
                            try
                            {
                                string memoryArea = String.Empty;
                                string destination = String.Empty;

                                // Unlike GetProperty, ExecuteXml reads its memory area from the
                                // path argument in "memoryArea:destination" form.
                                ParsePath(path, ref memoryArea, ref destination);

                                LogDebugInfo("ExecuteXml, memory area: " + memoryArea);

                                // Path.GetTempFileName creates an empty file, so opening it in
                                // Append mode writes the batch data from its start. The finally
                                // block closes the stream even if a write fails, and DPC later
                                // opens the file by name.
                                string tmpFileName = Path.GetTempFileName();
                                LogDebugInfo("Writing tempfile " + tmpFileName);
                                // Write tempfile
                                FileStream tmpFile = new FileStream(tmpFileName, FileMode.Append, FileAccess.Write);
                                try
                                {
                                    foreach (byte dataByte in file)
                                    {
                                        tmpFile.WriteByte(dataByte);
                                    }
                                }
                                finally
                                {
                                    tmpFile.Close();
                                }

                                // Start DPC, execute batchfile
                                DPCMain DPC = new DPCMain(GetMemory(Convert.ToByte(memoryArea)));

                                // Register event handler
                                DPC.DPCInfoEvent += new DPCDebugInfoEventDelegate(DPC_DPCInfoEvent);

                                // A false result from ExecuteBatch becomes an exception. The inner
                                // and outer catches each add a prefix, giving "ExecuteAction
                                // failed. Failed to execute xml. Batch execution failed."
                                bool result = DPC.ExecuteBatch(tmpFileName);

                                if (!result)
                                {
                                    throw new Exception("Batch execution failed.");
                                }
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Failed to execute xml. " + e.Message);
                            }
                        }
                        else if (action.Contains("EraseFlash"))
                        {
                            // The timeout is parsed the same way as in PreActionHook, so
                            // "EraseFlash(35)" erases with a 35-second timeout and an unparsable
                            // argument throws.
                            uint eraseTimeout = 0;

                            // Parse the name containing the timeout
                            try
                            {
                                int startIdx = action.IndexOf('(');
                                int stopIdx = action.IndexOf(')');
                                eraseTimeout = Convert.ToUInt32(action.Substring(startIdx + 1, stopIdx - startIdx - 1));
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Failed to parse Action name. " + e.Message);
                            }

                            LogDebugInfo("Erasing flash with " + eraseTimeout + "s timeout.");
                            this.EraseFlashHook(path, eraseTimeout);
                        }
						else
						{
							// default to old style
							Send_File(file, path, key);
						}
                        break;
                }
            }
            catch (Exception e)
            {
                // The status is marked as failed before rethrowing. The original exception is
                // replaced by a plain Exception that carries only its message.
                UpdateFileLoadingStatus(false, "Executing action " + action + " failed.", 1, 0);
                throw (new Exception("ExecuteAction failed. " + e.Message));
            }
            return ((Object)null);
        }
        /// <summary>
        /// Writes a new 16-byte random key in three ordered steps: select memory area "254", reset
        /// the block number, then send the key as a single data frame. Each step must be answered
        /// before the next one is sent. The data frame must be acknowledged with
        /// BL_RESPONSE_BLOCK_OK rather than BL_RESPONSE_OK.
        /// </summary>
        private void GenerateUniqueKey()
        {
            // Send memory area setup command ----------------------------------------
            ScriptCommandFrame frame = null;
            ScriptCommandFrame response = null;
            DataFrame dataframe = null;

            string memoryArea = "254";	// Key memory

            LogDebugInfo("GenerateUniqueKey, memory area: " + memoryArea);

            // Generate new random key:
            byte[] key = new byte[16];

            // RNGCryptoServiceProvider fills the key from a cryptographic random source. The using
            // block disposes the provider as soon as the bytes have been drawn.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(key);
            }

            // Send memory area setup command ---------------------------------
            frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_MEMORY_AREA");
            frame.EditParameter("Memory area", memoryArea);

            response = Send(frame);

            if (response == null)
            {
                throw new Exception("Timeout while while setting memory area.");
            }
            else
            {
                if (!response.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Failed to set memory area.");
                }
            }
            
            // First a reset of the block number: ---------------------------
            frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_RESET_BLOCK_NUMBER");

            // A null reply and any reply other than BL_RESPONSE_OK both abort before the key is
            // sent, so no data frame goes out after a failed reset.
            response = Send(frame);

            if (response == null)
            {
                throw new Exception("Timeout while resetting block number.");
            }
            else
            {
                if (!response.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Failed to reset block number.");
                }
            }

            // New key can now be written
            // Create a dataframe/transport frame

            dataframe = new DataFrame(0, 0, key, false);

            response = Send(dataframe);

            if (response == null)
            {
                throw new Exception("Timeout while sending TransportFrame.");
            }
            else
            {
                if (!response.Name.Equals("BL_RESPONSE_BLOCK_OK"))
                {
                    throw new Exception("Failed to send data frame.");
                }
            }
        }
        /// <summary>
        /// Timeout 0 selects the plain erase path, which never changes inactivity timeouts.
        /// </summary>
        private void EraseFlashHook(string path)
        {
            EraseFlashHook(path, 0);
        }
        /// <summary>
        /// With a non-zero timeout in seconds, this raises the inactivity timeout on channels 0
        /// through m_currentLevel−1, erases with a wait of timeout×1000, then sets each channel
        /// back to m_defaultInactivityTimeout (10000). For example, timeout 35 sends "35000" before
        /// the erase and "10000" after it.
        /// </summary>
        private void EraseFlashHook(string path,uint timeout)
        {
            // Send memory area setup command ----------------------------------------
            ScriptCommandFrame frame = null;
            ScriptCommandFrame response = null;

            string memoryArea = string.Empty;
            string destination = string.Empty;

            // A path without ':' throws here, before any command has been sent.
            ParsePath(path, ref memoryArea, ref destination);

            LogDebugInfo("Eraseflash hook, memory area: " + memoryArea);

            frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_MEMORY_AREA");
            frame.EditParameter("Memory area", memoryArea);

            response = Send(frame);

            if (response == null)
            {
                throw new Exception("Timeout while waiting response to the command BL_COMMAND_SET_MEMORY_AREA.");
            }
            else
            {
                if (!response.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Invalid response to the command BL_COMMAND_SET_MEMORY_AREA.");
                }
                else
                {
                    if (timeout == 0)
                    {
                        // Erase flash content with default timeout
                        frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_ERASE");

                        response = Send(frame);

                        if (response == null)
                        {
                            throw new Exception("Timeout while waiting response to the command BL_COMMAND_ERASE.");
                        }
                        else
                        {
                            if (!response.Name.Equals("BL_RESPONSE_OK"))
                            {
                                throw new Exception("Invalid response to the command BL_COMMAND_ERASE.");
                            }
                        }
                    }
                    else
                    {
                        // Before sending the command, set the inactivity timeout:
                        for (byte channel = 0; channel < this.m_currentLevel; ++channel)
                        {
                            frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_INACTIVITY_TIMEOUT");
                            // The product is computed as an unsigned value, so a timeout above
                            // 4294967 seconds wraps around instead of failing.
                            frame.EditParameter("Timeout", ((uint)timeout * 1000).ToString());

                            response = Send(frame, channel);

                            if (response == null)
                            {
                                throw new Exception("Timeout while waiting response to the command BL_COMMAND_SET_INACTIVITY_TIMEOUT.");
                            }
                            else
                            {
                                // Only BL_RESPONSE_ERROR counts as a failure, and any other reply
                                // name is accepted. Error code "52" is logged as not implemented
                                // and leaves the loop, so the remaining channels are not set.
                                if (response.Name.Equals("BL_RESPONSE_ERROR"))
                                {
                                    if (response.GetParameterAsString("Error code") == "52")
                                    {
                                        LogDebugInfo("Inactivity timeout not implemented.");
                                        break;
                                    }
                                    else
                                    {
                                        throw new Exception("Invalid response to the command BL_COMMAND_SET_INACTIVITY_TIMEOUT.");
                                    }
                                }
                            }
                        }

                        // Erase flash content
                        frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_ERASE");

                        // This overload passes timeout×1000 (35 seconds gives 35000) together with
                        // a status text, while the plain erase path above calls Send with only the
                        // frame.
                        response = Send(frame, timeout * 1000, "Erasing flash, memory area: " + memoryArea);

                        if (response == null)
                        {
                            throw new Exception("Timeout while waiting response to the command BL_COMMAND_ERASE.");
                        }
                        else
                        {
                            if (!response.Name.Equals("BL_RESPONSE_OK"))
                            {
                                throw new Exception("Invalid response to the command BL_COMMAND_ERASE.");
                            }
                        }
                    }

                    // Restoring runs only after a successful erase. If the erase or the raising
                    // loop throws, the channels keep whatever timeout they had been given.
                    if (timeout != 0)
                    {
                        // Preparations for ongoing actions, return to default settings
                        for (byte channel = 0; channel < this.m_currentLevel; ++channel)
                        {
                            frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_SET_INACTIVITY_TIMEOUT");
                            frame.EditParameter("Timeout", m_defaultInactivityTimeout.ToString());

                            response = Send(frame, channel);

                            if (response == null)
                            {
                                throw new Exception("Timeout while waiting response to the command BL_COMMAND_SET_INACTIVITY_TIMEOUT.");
                            }
                            else
                            {
                                if (response.Name.Equals("BL_RESPONSE_ERROR"))
                                {
                                    // As in the raising loop, error "52" stops the restore for the
                                    // remaining channels, and any other error throws.
                                    if (response.GetParameterAsString("Error code") == "52")
                                    {
                                        LogDebugInfo("Inactivity timeout not implemented.");
                                        break;
                                    }
                                    else
                                    {
                                        throw new Exception("Invalid response to the command BL_COMMAND_SET_INACTIVITY_TIMEOUT.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Splits at the first ':'. "2:/a/b" gives memory area "2" and destination "/a/b", "a:b:c"
        /// gives "a" and "b:c", and a path without ':' throws. Both outputs are cleared first, so
        /// after a throw the caller sees empty strings.
        /// </summary>
        private void ParsePath(string path, ref string memoryArea, ref string destination)
        {
            // Set
            memoryArea = string.Empty;
            destination = string.Empty;

            // Syntax: "memoryArea:path"
            // Find delimiter
            int delimiter = path.IndexOf(":");

            if (delimiter == -1)
            {
                throw new Exception("Invalid path syntax. Failed to parse memory area.");
            }

            // Get memory area
            memoryArea = path.Substring(0, delimiter);


            // The test looks at the whole path's last character, so "2:data:" also leaves the
            // destination empty instead of "data:".
            if (!path.EndsWith(":"))
            {
                // Get destination
                destination = path.Substring(delimiter + 1);
            }
        }
        /// <summary>
        /// Both handlers forward DPC debug text to this object's log and are attached just before
        /// the DPC call that emits it.
        /// </summary>
        private void DPC_DPCInfoEvent(object sender, string debugInfo)
        {
            // Propagate debug info event
            LogDebugInfo(debugInfo);
        }

        private void DPCConn_DPCConnectorInfoEvent(object sender, string debugInfo)
        {
            // Propagate debug info event
            LogDebugInfo(debugInfo);
        }


        /// <summary>
        /// Returns true if file is being loaded to target.
        /// </summary>
        public bool FileLoading
        {
          // These properties return the base class's file-loading fields unchanged and never
          // modify them.
          get
          {
            return m_file_loading;
          }
        }

        /// <summary>
        /// Returns file load status.
        /// </summary>
        public string FileLoadStatus
        {
          get
          {
            return m_file_loadStatus;
          }
        }

        /// <summary>
        /// File loading status maximum.
        /// </summary>
        public uint FileStatusMax
        {
          get
          {
            return m_file_statusMax;
          }
        }

        /// <summary>
        /// File loading status, now.
        /// </summary>
        public uint FileStatusNow
        {
          get
          {
            return m_file_statusNow;
          }
        }
    }
}
