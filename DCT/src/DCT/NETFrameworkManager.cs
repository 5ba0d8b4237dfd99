using System;
using Microsoft.Win32;

namespace DCT
{
    /// <summary>
    /// The newest .NET Framework installed, as the framework's setup key names it; where that key
    /// cannot be read, the version of the running runtime.
    /// </summary>
    public static class NETFrameworkManager
    {
        public class Framework
        {
            public Framework(string friendlyName)
            {
                FriendlyName = friendlyName;
            }

            public string FriendlyName { get; private set; }
        }

        private const string NDP_V4_FULL_KEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";

        // Lowest "Release" value of each version, newest first.
        private static readonly int[] s_releases = { 528040, 461808, 461308, 460798, 394802, 394254, 393295, 379893, 378675, 378389 };
        private static readonly string[] s_versions = { "4.8", "4.7.2", "4.7.1", "4.7", "4.6.2", "4.6.1", "4.6", "4.5.2", "4.5.1", "4.5" };

        public static Framework LatestFramework
        {
            get
            {
                object release = null;
                try
                {
                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(NDP_V4_FULL_KEY))
                    {
                        if (key != null)
                            release = key.GetValue("Release");
                    }
                }
                catch (Exception)
                {
                    release = null;
                }

                if (release is int)
                {
                    for (int i = 0; i < s_releases.Length; i++)
                    {
                        if ((int)release >= s_releases[i])
                            return new Framework(s_versions[i]);
                    }
                }

                return new Framework(Environment.Version.ToString());
            }
        }
    }
}
