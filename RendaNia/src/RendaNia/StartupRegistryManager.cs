using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace RendaNia
{
    /// <summary>
    /// Starts a program when the user logs on, through a value in the user's Run key.
    /// </summary>
    public static class StartupRegistryManager
    {
        private const string m_runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// True when the Run key holds a value of this name.
        /// </summary>
        public static bool IsRegistryChecked(string name)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_runKey, false))
                {
                    return key != null && key.GetValue(name) != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the quoted program path followed by the arguments under name; returns false when
        /// the registry could not be written.
        /// </summary>
        public static bool SetStartupProjectRegistry(string name, string path, List<string> arguments)
        {
            try
            {
                string command = "\"" + path + "\"";
                if (arguments != null)
                {
                    foreach (string argument in arguments)
                    {
                        command += " " + argument;
                    }
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(m_runKey))
                {
                    key.SetValue(name, command);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the value of this name; returns false when the registry could not be written.
        /// A value that does not exist counts as removed.
        /// </summary>
        public static bool RemoveStartupProjectRegistry(string name)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_runKey, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(name, false);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
