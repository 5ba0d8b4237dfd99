// Stand-in for the communication framework's micro definitions (CommUtils): the parameter, tool-tip,
// unit and group texts of the selected language, which DCT's LanguageManager fills and the views read.
using System.Collections.Generic;

namespace CommUtils
{
    public static class MicroDefinitionsManager
    {
        private static readonly Dictionary<string, string> m_parameters = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> m_toolTips = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> m_units = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> m_groups = new Dictionary<string, string>();

        public static void ClearDefinitions()
        {
            lock (m_groups)
            {
                m_parameters.Clear();
                m_toolTips.Clear();
                m_units.Clear();
                m_groups.Clear();
            }
        }

        public static void AddParameterDefinition(string id, string text)
        {
            lock (m_groups) { m_parameters[id] = text; }
        }

        public static void AddToolTipDefinition(string id, string text)
        {
            lock (m_groups) { m_toolTips[id] = text; }
        }

        public static void AddUnitDefinition(string id, string text)
        {
            lock (m_groups) { m_units[id] = text; }
        }

        public static void AddGroupDefinition(string module, string table, string text)
        {
            lock (m_groups) { m_groups[module + "/" + table] = text; }
        }

        /// <summary>
        /// The group's text in the selected language, or an empty string when there is none.
        /// </summary>
        public static string GetGroupText(string module, string table)
        {
            lock (m_groups)
            {
                string text;
                return m_groups.TryGetValue(module + "/" + table, out text) ? text : string.Empty;
            }
        }
    }
}
