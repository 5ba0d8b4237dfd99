/*
 * Bundles a list of Item objects with two flags that are set once at construction, plus two public
 * counters, PreviouslyLoaded and PreviouslyFailed, that callers read and write freely.
 */
using System.Collections.Generic;

namespace GalbeVan
{
    public class DLList
    {
        public int PreviouslyLoaded;
        public int PreviouslyFailed;
        public bool ShowResultsDialog { get; private set; }
        public bool DLByID { get; private set; }
        public List<Item> Items { get; private set; }
        public DLList(List<Item> items, bool useID, bool showResultsDialog)
        {
            this.Items = items;
            this.DLByID = useID;
            this.ShowResultsDialog = showResultsDialog;
        }
    }
}
