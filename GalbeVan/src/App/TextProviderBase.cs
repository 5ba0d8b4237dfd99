/*
 * Resolves numbered text and help-text entries against row-indexed DataTables that subclasses load
 * through LoadTable. GetText and GetHelpText each pass their own cached field by ref into
 * LookUpText, so whatever LoadTable assigns stays cached on the instance. ApplicationTextTable and
 * ApplicationHelpTable act as fallback tables, read at the same row index whenever the requested
 * cell is empty. The cached tables are dropped when the global language held by TextProviders
 * differs from the one they were loaded for.
 */
using System;
using System.Data;

using FileHandler;

namespace App
{
    public abstract class TextProviderBase : ITextProvider
    {
        #region Variablen
        protected const LanguageId DefaultLanguageId = LanguageId.German;

        /// <summary>
        /// Language the cached TextTable and HelpTable belong to, compared against
        /// TextProviders.CurrentLanguage on every lookup.
        /// </summary>
        protected LanguageId CurrentLanguage = DefaultLanguageId;

        protected DataTable TextTable = null;
        protected DataTable HelpTable = null;
        protected DataTable ApplicationTextTable = null;
        protected DataTable ApplicationHelpTable = null;
        #endregion

        #region Methoden
        /// <summary>
        /// Implementations fill the ref table for the given mode, may set the application fallback
        /// tables, and return whether a table is available.
        /// </summary>
        protected abstract bool LoadTable(Mode ALanguageType, ref DataTable textinformation);
        /// <summary>
        /// Returns the column-5 text of the addressed row, the column-1 fallback text when that
        /// cell is empty, an empty string when no fallback is found, or null when the row cannot be
        /// reached.
        /// </summary>
        private string LookUpText(Mode ALanguageType, int ARow, ref DataTable ACurrentDataTable)
        {
            // Only the cached tables are cleared on a language change. The fallback tables are
            // reassigned by LoadTable instead.
            if (CurrentLanguage != TextProviders.CurrentLanguage)
            {
                TextTable = null;
                HelpTable = null;

                CurrentLanguage = TextProviders.CurrentLanguage;
            }

            // Entry numbers start at 100, so entry 100 maps to row index 0 and entry 137 to index
            // 36. Numbers below 100 return null without loading anything.
            ARow = ARow - 100;
            if (ARow >= 0)
            {
                if (LoadTable(ALanguageType, ref ACurrentDataTable))
                {
                    string sc = string.Empty;

                    if (ACurrentDataTable.Rows.Count > ARow)
                    {
                        // Rows[ARow].Table is the same table, so this requires at least six
                        // columns. The text sits in column index 5.
                        if (ACurrentDataTable.Rows[ARow].Table.Columns.Count > 5)
                        {
                            sc = ACurrentDataTable.Rows[ARow][5].ToString();
                            // An empty cell falls back to the same row index in the application
                            // table for the mode, reading column 1, if that table is long and wide
                            // enough.
                            if (sc.Equals(string.Empty))
                            {
                                switch (ALanguageType)
                                {
                                    case Mode.Default:
                                        if (ApplicationTextTable != null && ApplicationTextTable.Rows.Count > ARow)
                                        {
                                            if (ApplicationTextTable.Rows[ARow].Table.Columns.Count > 1)
                                            {
                                                return ApplicationTextTable.Rows[ARow][1].ToString();
                                            }
                                        }
                                        break;
                                    case Mode.Alternate:
                                        if (ApplicationHelpTable != null && ApplicationHelpTable.Rows.Count > ARow)
                                        {
                                            if (ApplicationHelpTable.Rows[ARow].Table.Columns.Count > 1)
                                            {
                                                return ApplicationHelpTable.Rows[ARow][1].ToString();
                                            }
                                        }
                                        break;
                                }
                            }
                            return sc;
                        }
                    }
                }
            }

            // Reached for numbers below 100, a failed load, a row index past the end, or too few
            // columns.
            return null;
        }

        /// <summary>
        /// TextTable is passed by ref so the table that LoadTable assigns is kept for later calls.
        /// </summary>
        public string GetText(int row)
        {
            return LookUpText(Mode.Default, row, ref TextTable);
        }

        public string GetHelpText(int row)
        {
            return LookUpText(Mode.Alternate, row, ref HelpTable);
        }
        #endregion
    }
}
