using System;
using System.Threading;
using System.IO;
using Mboot;

namespace MbootLogic
{
    /// <summary>
    /// Platform specific board tester interface.
    /// </summary>
    public class BoardTesterInterface : AbstractMbootLogic
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BoardTesterInterface(MbootMain instance)
            : base(instance)
        {
        }

        /// <summary>
        /// Sends and receives a response to/from the device.
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="index">Index</param>
        /// <returns>Value</returns>
        public UInt32 BoardTesterRead(UInt16 type, UInt32 index)
        {
            // Sends a board test read with Type and Index as decimal text and expects
            // BL_RESPONSE_BOARD_TEST_READ back. A null response counts as no reply, and any other
            // frame name is rejected.
            ScriptCommandFrame frame = null;
            ScriptCommandFrame response = null;

            // Send command
            frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_BOARD_TEST_READ");

            // Start compiling the frame
            frame.EditParameter("Type", type.ToString());
            // ToString gives plain decimal text, so index 300 is sent as "300".
            frame.EditParameter("Index", index.ToString());

            // Send frame
            response = Send(frame);

            // Check response
            if (response == null)
            {
                throw new Exception("Timeout.");
            }
            else
            {
                if (!response.Name.Equals("BL_RESPONSE_BOARD_TEST_READ"))
                {
                    throw new Exception("Unexpected answer.");
                }
            }

            // The Value parameter arrives as text. Convert throws FormatException for non-numeric
            // text and OverflowException for values outside 0..4294967295.
            return Convert.ToUInt32(response.GetParameterAsString("Value"));
        }


        /// <summary>
        /// Sends and receives a response to/from the device.
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="index">Index</param>
        /// <param name="value">Value to be written</param>
        public void BoardTesterWrite(UInt16 type, UInt32 index, UInt32 value)
        {
            // Same frame layout as the read, plus Value. Success here is the generic
            // BL_RESPONSE_OK rather than a dedicated response frame.
            ScriptCommandFrame frame = null;
            ScriptCommandFrame response = null;

            // Send command
            frame = m_Mboot.GetSriptCommandFrame("BL_COMMAND_BOARD_TEST_WRITE");

            // Start compiling the frame
            frame.EditParameter("Type", type.ToString());
            frame.EditParameter("Index", index.ToString());
            frame.EditParameter("Value", value.ToString());

            // Send frame
            response = Send(frame);

            // Check response
            if (response == null)
            {
                throw new Exception("Timeout.");
            }
            else
            {
                if (!response.Name.Equals("BL_RESPONSE_OK"))
                {
                    throw new Exception("Could not write value.");
                }
            }
        }


        /// <summary>
        /// Connects to the device.
        /// </summary>
        /// <param name="loaderFilePath">Path to the file to be transferred.</param>
        /// <param name="route">The route to write to.</param>
        /// <param name="loaderPath">Path, where the file is destined to be written.</param>
        /// <param name="loaderAddress">HEX address.</param>
        /// <param name="key">Key used to encrypt destination data.</param>
        /// <param name="resetCommand">Name of the reset command.</param>
        public void BoardTesterConnect(string loaderFilePath, string route, string loaderPath, string loaderAddress, string key, string resetCommand)
        {
            // Check the path from which to read the file
            if (loaderFilePath != String.Empty)
            {
                // Only an exactly empty path skips loading. A null path is not equal to
                // String.Empty, so it reaches GetFileData, where FileStream throws
                // ArgumentNullException.
                byte[] file = GetFileData(loaderFilePath);

                // Connect
                Connect(file, route, loaderPath, loaderAddress, key, resetCommand);
            }
            else
            {
                // An empty path connects with a null loader file.
                Connect(null, route, loaderPath, loaderAddress, key, resetCommand);
            }
        }


        private byte[] GetFileData(string filePath)
        {
            // This event goes into the State object and is set by EndReadCallback only when every
            // compared byte matched.
            ManualResetEvent reset = new ManualResetEvent(false);

            // We open the file from a specified path
            FileStream fstream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 4096, true);

            // Since we are using asycnhonous read, we need to specify the array in which we'll be writing
            byte[] fileData = new byte[fstream.Length];

            // The State object lets the EndReadCallback use the FileStream and byte array
            // Begin read on the opened file
            fstream.BeginRead(fileData, 0, fileData.Length, new AsyncCallback(EndReadCallback), new State(fstream, fileData, reset));
            reset.WaitOne();

            // The returned array is the same buffer that the asynchronous read started above
            // fills.
            return fileData;
        }
        /// <summary>
        /// Runs on a thread pool thread when the read finishes. It compares ReadArray against
        /// WriteArray for the bytesRead bytes actually read.
        /// </summary>
        private static void EndReadCallback(IAsyncResult asyncResult)
        {
            State RStateObj = (State)asyncResult.AsyncState;

            // Store the number of bytes returned by FileStream.EndRead(....)
            Int32 bytesRead = RStateObj.FStream.EndRead(asyncResult);

            // x is advanced inside the WriteArray index, so both arrays are compared at the same
            // position before the increment.
            Int32 x = 0;

            while (x < bytesRead)
            {
                if (RStateObj.ReadArray[x] != RStateObj.WriteArray[x++])
                {
                    // On the first mismatch the stream is closed and the event is left unset.
                    Console.WriteLine("Error writing data.");
                    RStateObj.FStream.Close();
                    return;
                }
            }

            // The file was opened with FileShare.None, so other openers are locked out until this
            // Close.
            RStateObj.FStream.Close();

            // Signal to the main thread that the reading has ended;
            RStateObj.ManualEvent.Set();
        }
    }
}
