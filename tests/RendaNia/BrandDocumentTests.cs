using System;
using System.IO;
using RendaNia.Branding;
using Xunit;

namespace DCT.Tests.RendaNia
{
    public class BrandDocumentTests
    {
        [Fact]
        public void NewBrandDocumentIsWrittenAndReadBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rn_brand_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "brand.xml");
                DCTBrandDocument created = new DCTBrandDocument();
                created.FilePath = file;
                created.CreateNewBrandDocument();

                DCTBrandDocument read = new DCTBrandDocument();
                read.FilePath = file;
                read.ReadSettingsFromBrandDocument();

                Assert.Equal("1024", read.GetWindowSetting(DCTBrandDocument.Windows.MAIN, DCTBrandDocument.WindowSettings.WIDTH));
                Assert.Equal("Times New Roman", read.GetWindowSetting(DCTBrandDocument.Windows.EVENT, DCTBrandDocument.WindowSettings.FONT));
                Assert.Equal(string.Empty, read.GetWindowSetting(DCTBrandDocument.Windows.OPTIONS, DCTBrandDocument.WindowSettings.WIDTH));
                BrandDocument.BrandDocumentElement toolbar = read.GetToolBar(DCTBrandDocument.ToolBarTypes.OPERATING);
                Assert.Equal(9, toolbar.Children.Count);
                Assert.Equal("operating_start", read.GetFunctionElement(toolbar.Children[2]).Name);
                Assert.Equal(DCTBrandDocument.ToolbarItemVisibility.VISIBLE, read.ShowToolBarItem(toolbar.Children[2]));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
