using System.ComponentModel;
using System.Windows.Controls;

namespace RendaNia
{
    /// <summary>
    /// Sorts the rows of a list view by one property; clicking the same column again reverses the
    /// order.
    /// </summary>
    public static class ListViewSorter
    {
        /// <summary>
        /// Sorts by the named property, ascending first and descending when the list is already
        /// sorted ascending by it.
        /// </summary>
        public static void SortListView(ListView listView, string propertyName)
        {
            ListSortDirection direction = ListSortDirection.Ascending;
            SortDescriptionCollection sorts = listView.Items.SortDescriptions;

            if (sorts.Count > 0 && sorts[0].PropertyName == propertyName && sorts[0].Direction == ListSortDirection.Ascending)
            {
                direction = ListSortDirection.Descending;
            }

            sorts.Clear();
            sorts.Add(new SortDescription(propertyName, direction));
            listView.Items.Refresh();
        }

        /// <summary>
        /// Shows the rows in their original order again.
        /// </summary>
        public static void RemoveSortDescriptions(ListView listView)
        {
            listView.Items.SortDescriptions.Clear();
            listView.Items.Refresh();
        }
    }
}
