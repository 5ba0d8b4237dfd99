using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace App
{
    /// <summary>
    /// Texts of the user interface in the chosen language, read from a language file of
    /// &lt;String Key="..." Value="..."/&gt; entries. A key that is not in the file reads as itself.
    /// </summary>
    public class LanguageTable
    {
        private static LanguageTable s_current = new LanguageTable();
        private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();

        public static LanguageTable Current
        {
            get { return s_current; }
            set { s_current = value; }
        }

        /// <summary>The language file; SUT.Language.xml beside the program by default.</summary>
        public string FileName { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SUT.Language.xml");

        public void Load()
        {
            lock (m_strings)
            {
                m_strings.Clear();
                if (!File.Exists(FileName))
                {
                    return;
                }
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(FileName);
                foreach (XmlElement entry in document.GetElementsByTagName("String"))
                {
                    m_strings[entry.GetAttribute("Key")] = entry.GetAttribute("Value");
                }
            }
        }

        public string GetString(string key)
        {
            lock (m_strings)
            {
                string value;
                return m_strings.TryGetValue(key, out value) ? value : key;
            }
        }

        public string Translate(string text)
        {
            return GetString(text);
        }
    }
}
