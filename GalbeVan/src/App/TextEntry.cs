/*
 * Holds one text record: an integer value, the module, table and row that locate its text, the
 * literal text itself, and a visibility lock string. Only the constructor sets these properties.
 */
using System;
using FileHandler;

namespace App
{
    public class TextEntry
    {
        public TextEntry(int value, int textModule, int textTable, int textRow, string text, string visibleLock)
        {
            Value = value;
            TextModule = textModule;
            TextTable = textTable;
            TextRow = textRow;
            Text = text;
            VisibleLock = visibleLock;
        }

        public int Value { get; private set; }
        public int TextModule { get; private set; }
        public int TextTable { get; private set; }
        public int TextRow { get; private set; }
        public string Text { get; private set; }
        public string VisibleLock { get; private set; }

        /// <summary>
        /// An entry counts as unlocked when its lock equals WorkingMode.ProgrammingMode or is
        /// empty. A null VisibleLock makes the Equals call throw.
        /// </summary>
        public bool HasEmptyLock()
        {
            if (VisibleLock.Equals(WorkingMode.ProgrammingMode))
            {
                return true;
            }
            return VisibleLock.Equals("");
        }
    }
}
