using System.Collections.Generic;
using DCT.Settings;
using RendaNia;
using Xunit;

namespace DCT.Tests.Views2
{
    public class ParameterColumnsTests
    {
        [Fact]
        public void DefaultParameterTable_HasTheValueEditorColumn_AndItsColumnsShowRowProperties()
        {
            // ParameterBrowserView.AddVisibleColumns walks the visible columns: "Value" gets the
            // MultiComponentCell editor, the others are bound to the ItemListObject property of
            // the column's name.
            ParameterValueOptions options = new ParameterValueOptions(true);
            List<string> names = new List<string>();
            ColumnOption column;
            while (options.NextVisibleColumn(out column))
            {
                names.Add(column.Name.ToString());
                if (column.Name <= ColumnName.Help)
                    Assert.NotNull(typeof(ItemListObject).GetProperty(column.Name.ToString()));
            }
            Assert.Contains("Value", names);
            Assert.Contains("Index", names);
            Assert.Contains("VariableText", names);
        }
    }
}
