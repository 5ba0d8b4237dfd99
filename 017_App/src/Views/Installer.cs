using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace App
{
    /// <summary>
    /// The recent project list: kept in the registry under the program's key and shown as items of
    /// a menu; choosing one opens it through the program host.
    /// </summary>
    public class Installer
    {
        public enum MenuMode
        {
            Default
        }

        private const int MaxFiles = 8;
        private const string ValueName = "RecentFiles";
        private readonly List<string> m_files = new List<string>();
        private IProgramHost m_host;
        private MenuItem m_menu;
        private RegistryKey m_root;
        private string m_keyPath;

        public void Initialize(IProgramHost host, MenuItem menu, MenuItem separator, RegistryKey root, string keyPath, MenuMode mode)
        {
            m_host = host;
            m_menu = menu;
            m_root = root;
            m_keyPath = keyPath;
            using (RegistryKey key = root.OpenSubKey(keyPath))
            {
                string[] files = key == null ? null : key.GetValue(ValueName) as string[];
                if (files != null)
                {
                    m_files.AddRange(files);
                }
            }
            UpdateMenu();
        }

        public void AddRecentFile(string fileName)
        {
            m_files.RemoveAll(f => string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase));
            m_files.Insert(0, fileName);
            if (m_files.Count > MaxFiles)
            {
                m_files.RemoveRange(MaxFiles, m_files.Count - MaxFiles);
            }
            UpdateMenu();
        }

        public void Save()
        {
            if (m_root == null)
            {
                return;
            }
            using (RegistryKey key = m_root.CreateSubKey(m_keyPath))
            {
                key.SetValue(ValueName, m_files.ToArray(), RegistryValueKind.MultiString);
            }
        }

        private void UpdateMenu()
        {
            if (m_menu == null)
            {
                return;
            }
            m_menu.Items.Clear();
            foreach (string file in m_files)
            {
                MenuItem item = new MenuItem();
                item.Header = file;
                string path = file;
                item.Click += delegate (object sender, RoutedEventArgs e) { m_host.OpenFile(path); };
                m_menu.Items.Add(item);
            }
            m_menu.IsEnabled = m_files.Count > 0;
        }
    }
}
