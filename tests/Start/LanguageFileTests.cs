using System.Reflection;
using System.Xml;
using RendaNia;
using Xunit;

namespace DCT.Tests.Start
{
    public class LanguageFileTests
    {
        [Fact]
        public void ShippedLanguageFileLoadsThroughLanguageManagerAndGivesTheTextsTheStartReads()
        {
            // App_Startup initializes the manager: it reads Languages\DCT\*.xml beside the program.
            LanguageManager manager = new LanguageManager();
            manager.Initialize();
            Language language = Assert.Single(manager.GetAvailableLanguages());
            Assert.Equal("en-US", language.CultureName);
            Assert.Equal("English", language.LanguageCountryRegion);

            // The main window's UpdateToCurrentLanguage picks it (through App.Options, which
            // Mono can't load); the texts are then read by ID.
            typeof(LanguageManager).GetField("m_selectedLanguage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, language);
            Assert.Equal("General", manager.GetValueFromLanguageFileByID("lang_text_dct_0100"));
            Assert.Equal("New drive", manager.GetValueFromLanguageFileByID("lang_text_dct_0032"));
            Assert.Equal("<New drive>", manager.GetValueFromLanguageFileByID("lang_text_dct_0167"));
            Assert.Equal(string.Empty, manager.GetValueFromLanguageFileByID("lang_text_dct_9999"));
        }

        [Fact]
        public void CommentInTheLanguageRootDoesNotStopTheEventTexts()
        {
            // UpdateLanguage passes the selected file to UpdateEventDefinitions on a language switch.
            XmlDocument file = new XmlDocument();
            file.LoadXml("<Language><!-- events --><Text ID=\"lang_text_event_LANGTEST1\">Translated event.</Text></Language>");
            typeof(LanguageManager).GetMethod("UpdateEventDefinitions", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new LanguageManager(), new object[] { file });
            Assert.Equal("Translated event.", EventDefinitionManager.GetDefinitionText("LANGTEST1"));
        }
    }
}
