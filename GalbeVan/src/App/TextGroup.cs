/*
 * Keeps one group's TextEntry records, keyed by their integer value, and identifies the group by a
 * table id and a module id. SetEntry adds or replaces entries, and every query reads the same
 * dictionary. TryGetText prefers text from the default ITextProvider when app-language mode is on
 * and the entry points into the default text table of the DCT module. Otherwise it returns the
 * stored literal.
 */
using System.Collections.Generic;
using FileHandler;
using Utils.Core;

namespace App
{
    public class TextGroup
    {
        private int tableId;
        private int moduleId;
        /// <summary>
        /// SetEntry always uses the entry's Value as its key, so each value has at most one entry.
        /// </summary>
        Dictionary<int, TextEntry> dtRowElements = new Dictionary<int, TextEntry>();

        public TextGroup(int dctid, int groupid)
        {
            this.tableId = dctid;
            this.moduleId = groupid;
        }

        public bool TryGetEntry(int value, ref TextEntry textRowElement)
        {
            if (dtRowElements.ContainsKey(value))
            {
                textRowElement = dtRowElements[value];
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool TryGetText(int value, ref string displayText)
        {
            if (dtRowElements.ContainsKey(value))
            {
                if (TextProviders.UseAppLanguageWithDrive)
                {
                    ITextProvider cap = TextProviders.DefaultTextProvider;
                    // Provider text is tried only for a nonzero TextRow whose module and table
                    // match AppIdentification.DctModule and DefaultTextTable. For example, TextRow
                    // 0 goes straight to the stored Text.
                    if (cap != null && dtRowElements[value].TextRow != 0 && dtRowElements[value].TextModule == AppIdentification.DctModule && dtRowElements[value].TextTable == AppIdentification.DefaultTextTable)
                    {
                        string text;
                        text = cap.GetText(dtRowElements[value].TextRow);

                        // When the provider returns null, the method falls through to the stored
                        // Text instead of failing.
                        if (text != null)
                        {
                            displayText = text;
                            return true;
                        }
                    }
                }

                displayText = dtRowElements[value].Text;
                return true;
            }
            else
            {
                return false;
            }
        }

        public string GetVisibleLock(int value)
        {
            if (dtRowElements.ContainsKey(value))
            {
                return dtRowElements[value].VisibleLock;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A value is locked only if its entry exists and the lock is neither empty nor the
        /// programming-mode value. Unknown values count as unlocked.
        /// </summary>
        public bool IsLocked(int value)
        {
            if (dtRowElements.ContainsKey(value))
            {
                if (!dtRowElements[value].HasEmptyLock())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans linearly with ordinal string equality. If several entries share a text, the first
        /// one in dictionary enumeration order wins.
        /// </summary>
        public bool TryFindKey(string text, ref int value)
        {
            foreach (TextEntry trElement in dtRowElements.Values)
            {
                if (trElement.Text == text)
                {
                    value = trElement.Value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keys equal to values give a sorted set of the entry values. Because keys already match
        /// Value, the ContainsKey guard never skips an entry.
        /// </summary>
        public SortedList<int, int> GetDistinctValues()
        {
            SortedList<int, int> list = new SortedList<int, int>();

            foreach (KeyValuePair<int, TextEntry> rowElement in dtRowElements)
            {
                if (!list.ContainsKey(rowElement.Value.Value))
                    list.Add(rowElement.Value.Value, rowElement.Value.Value);
            }

            return list;
        }

        public List<int> GetValues()
        {
            List<int> list = new List<int>();

            foreach (TextEntry rowElement in dtRowElements.Values)
            {
                list.Add(rowElement.Value);
            }

            return list;
        }

        public List<TextEntry> GetEntries()
        {
            List<TextEntry> list = new List<TextEntry>();

            foreach (KeyValuePair<int, TextEntry> rowElement in dtRowElements)
            {
                list.Add(rowElement.Value);
            }

            return list;
        }

        /// <summary>
        /// Any existing entry for the value is replaced. Calling this twice with value 5 leaves
        /// only the second entry.
        /// </summary>
        public void SetEntry(int value, int textModule, int textTable, int textRow, string text, string visibleLock)
        {
            if (dtRowElements.ContainsKey(value))
            {
                dtRowElements.Remove(value);
            }

            dtRowElements.Add(value, new TextEntry(value, textModule, textTable, textRow, text, visibleLock));
        }

        /// <summary>
        /// Unlike in DataTableSource, both keys can be changed after construction.
        /// </summary>
        public int FirstKey
        {
            get { return tableId; }
            set { tableId = value; }
        }

        public int SecondKey
        {
            get { return moduleId; }
            set { moduleId = value; }
        }
    }
}
