using System.Collections.Generic;
using GalbeVan;
using RendaNia.UIComponents;

namespace DCT
{
    /// <summary>
    /// The rows of CompareView: the parameters of two drives matched by their ID, each with its
    /// value in both drives. A parameter only one drive has gets an empty value for the other.
    /// </summary>
    public static class ParameterComparison
    {
        public static List<CompareRow> Compare(Drive first, Drive second, string differenceText, string noDifferenceText, string missingText)
        {
            List<CompareRow> rows = new List<CompareRow>();
            Dictionary<int, Item> others = new Dictionary<int, Item>();

            if (second != null)
            {
                foreach (Item item in second.GetItems())
                {
                    if (item.IsParameter() && !others.ContainsKey(item.ItemID))
                        others.Add(item.ItemID, item);
                }
            }

            foreach (Item item in first.GetItems())
            {
                if (!item.IsParameter())
                    continue;

                Item other;
                string otherValue = string.Empty;
                if (others.TryGetValue(item.ItemID, out other))
                {
                    otherValue = other.ItemFormattedValue;
                    others.Remove(item.ItemID);
                }
                rows.Add(new CompareRow(RowName(item), item.ItemFormattedValue, otherValue, differenceText, noDifferenceText, missingText));
            }

            // What only the second drive has, in its own order.
            if (second != null)
            {
                foreach (Item item in second.GetItems())
                {
                    if (item.IsParameter() && others.ContainsKey(item.ItemID))
                    {
                        rows.Add(new CompareRow(RowName(item), string.Empty, item.ItemFormattedValue, differenceText, noDifferenceText, missingText));
                        others.Remove(item.ItemID);
                    }
                }
            }

            return rows;
        }

        private static string RowName(Item item)
        {
            return item.ItemIndex.Length > 0 ? item.ItemIndex + " " + item.ItemName : item.ItemName;
        }
    }
}
