using System.Text;
using FileHandler;
using GalbeVan.DeviceTexts;
using Xunit;

namespace DCT.Tests.GalbeVan
{
    public class DeviceTextTests
    {
        private static VDBFile TextFile(string name, params string[] texts)
        {
            StringBuilder content = new StringBuilder("\\$TABLE\ttexts\t0\r\nText\tRow");
            for (int i = 0; i < texts.Length; i++)
                content.Append("\r\n").Append(texts[i]).Append('\t').Append(i + 1);
            return new VDBFile(Encoding.UTF8.GetBytes(content.ToString()), name);
        }

        [Fact]
        public void ApplicationTexts_CurrentLanguageFirst_EnglishForEmptyEntries()
        {
            RENLATOR package = new RENLATOR(new RENLATORIdentification());
            package.AddFile("TEXTS", "dcttext_en.1.vdb", TextFile("dcttext_en.1.vdb", "Speed", "Torque"));
            package.AddFile("TEXTS", "dcttext_de.4.vdb", TextFile("dcttext_de.4.vdb", "Drehzahl", ""));
            ApplicationTextProvider provider = new ApplicationTextProvider(package);
            string previous = DeviceTextManager.CurrentLanguageString;
            try
            {
                DeviceTextManager.CurrentLanguageString = "German.xml";

                Assert.Equal(CommUtils.Language.German, DeviceTextManager.CurrentLanguage);
                Assert.Equal("Drehzahl", provider.GetText(1));
                Assert.Equal("Torque", provider.GetText(2));
                Assert.Null(provider.GetText(3));
                Assert.Null(provider.GetText(0));
            }
            finally
            {
                DeviceTextManager.CurrentLanguageString = previous == string.Empty ? "English" : previous;
            }
        }
    }
}
