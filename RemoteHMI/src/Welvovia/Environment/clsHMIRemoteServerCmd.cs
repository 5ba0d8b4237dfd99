using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Welvovia.UserMessages;

namespace Welvovia.Environment
{
    /// <summary>
    /// Starts the remote HMI server, the helper process that relays HMI requests to the drive and
    /// listens on this machine at ServerPort.
    /// </summary>
    public class clsHMIRemoteServerCmd
    {
        /// <summary>Port the server listens on (localhost).</summary>
        public const int ServerPort = 65381;

        private static string s_ServerExecutable;

        /// <summary>
        /// Full path of the server executable. Null or a missing file means the server cannot be
        /// started here.
        /// </summary>
        public static string ServerExecutable
        {
            get { return s_ServerExecutable; }
            set { s_ServerExecutable = value; }
        }

        /// <summary>
        /// Starts the server with the given window state; a non-interactive server gets a hidden
        /// window. With waitForServer it waits up to timeout ms until the server accepts a
        /// connection and returns whether it did.
        /// </summary>
        public static bool StartServer(bool waitForServer, FormWindowState windowState, bool interactive, int timeout)
        {
            if (s_ServerExecutable == null || !File.Exists(s_ServerExecutable))
            {
                clsUserMessage.DebugMessage(String.Format("Remote HMI server executable \"{0}\" not found.", s_ServerExecutable));
                return false;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(s_ServerExecutable);
            switch (windowState)
            {
                case FormWindowState.Maximized:
                    startInfo.WindowStyle = ProcessWindowStyle.Maximized;
                    break;
                case FormWindowState.Minimized:
                    startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    break;
                default:
                    startInfo.WindowStyle = ProcessWindowStyle.Normal;
                    break;
            }
            if (!interactive)
            {
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            clsUserMessage.DebugMessage("Starting remote HMI server " + s_ServerExecutable);
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception except)
            {
                clsUserMessage.DebugMessage(except);
                return false;
            }
            if (waitForServer)
            {
                return WaitForServer(timeout);
            }
            return true;
        }

        /// <summary>Tries to connect to the server every 100 ms until timeout ms have passed.</summary>
        private static bool WaitForServer(int timeout)
        {
            while (timeout > 0)
            {
                try
                {
                    using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        socket.Connect("localhost", ServerPort);
                    }
                    return true;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                    timeout -= 100;
                }
            }
            return false;
        }
    }
}
