using System;
using System.Configuration;

namespace DCT.Updater
{
    /// <summary>
    /// The update servers to ask, in order: the "UpdateServers" application setting (addresses
    /// separated by ';'), by default the update server on this machine.
    /// </summary>
    public static class UpdateServerSettings
    {
        public const string DefaultServer = "http://127.0.0.1:8733/UpdateAgent.asmx";

        public static string[] Servers
        {
            get
            {
                string setting = ConfigurationManager.AppSettings["UpdateServers"];
                if (string.IsNullOrEmpty(setting))
                {
                    return new string[] { DefaultServer };
                }
                return setting.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
