using System.Collections;

namespace App
{
    /// <summary>
    /// One section of a filter list: its name and its key/value pairs. A key that is not there
    /// reads as the empty string.
    /// </summary>
    public class IniSection
    {
        private readonly string m_name;
        private readonly Hashtable m_values = new Hashtable();

        public IniSection(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// A key given again extends its value by a new line, so a criteria key may stand on
        /// several lines.
        /// </summary>
        public void Add(string key, string value)
        {
            if (m_values.ContainsKey(key))
            {
                m_values[key] = (string)m_values[key] + "\r" + value;
            }
            else
            {
                m_values.Add(key, value);
            }
        }

        /// <summary>
        /// The value of attribute name="..." in a line of a filter list, or the empty string.
        /// </summary>
        public static string ReadAttribute(string line, string name)
        {
            string marker = " " + name + "=\"";
            int start = line.IndexOf(marker);
            if (start < 0)
            {
                return string.Empty;
            }
            start += marker.Length;
            int end = line.IndexOf('"', start);
            return end < 0 ? line.Substring(start) : line.Substring(start, end - start);
        }

        public string GetValue(string key)
        {
            object value = m_values[key];
            return value == null ? string.Empty : (string)value;
        }
    }
}
