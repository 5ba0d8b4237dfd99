/*
 * Bundles the inputs of an import: the item list and two flags, all fixed by the constructor, plus
 * two public ids that callers set afterwards.
 */
using System.Collections.Generic;
using GalbeVan;

namespace App
{
    public class ImportRequest
    {
        /// <summary>
        /// Not set by the constructor, so LanguageId and TextId stay 0 until a caller assigns them.
        /// </summary>
        public int LanguageId;
        public int TextId;
        private bool showResultsDialog;
        private bool dlById;
        private List<Item> items;

        public ImportRequest(List<Item> items, bool dlById, bool showResultsDialog)
        {
            // The list reference is kept as given, so later changes to the caller's list show
            // through Items.
            Items = items;
            DLByID = dlById;
            ShowResultsDialog = showResultsDialog;
        }

        public bool ShowResultsDialog
        {
            get
            {
                return showResultsDialog;
            }
            private set
            {
                showResultsDialog = value;
            }
        }

        public bool DLByID
        {
            get
            {
                return dlById;
            }
            private set
            {
                dlById = value;
            }
        }

        public List<Item> Items
        {
            get
            {
                return items;
            }
            private set
            {
                items = value;
            }
        }
    }
}
