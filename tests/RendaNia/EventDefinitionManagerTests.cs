using System;
using RendaNia;
using RendaNia.EventReporting;
using Xunit;

namespace DCT.Tests.RendaNia
{
    [Collection("EventStorage")]
    public class EventDefinitionManagerTests
    {
        [Fact]
        public void DefinitionTextsAreFoundAndNeverNull()
        {
            EventDefinitionManager.InitDefaultDefinitions();

            Assert.Equal("Error", EventDefinitionManager.GetDefinitionText("MAIN22"));
            Assert.Equal("EVENT TEXT NOT FOUND!!! ID: NO_SUCH_ID", EventDefinitionManager.GetDefinitionText("NO_SUCH_ID"));
            Assert.NotNull(EventDefinitionManager.GetDefinitionText(null));
        }

        [Fact]
        public void EditedTextIsShownWithItsDefault()
        {
            string id = "TEST_" + Guid.NewGuid().ToString("N");
            EventDefinitionManager.AddDefinition(id, "Default text.");
            EventDefinitionManager.EditDefinition(id, "Translated text.");

            Assert.Equal("Translated text." + Environment.NewLine + "Default text.", EventDefinitionManager.GetDefinitionText(id));
        }

        [Fact]
        public void FormatExceptionOutsideDebugLogsTheTextAsHiddenEvent()
        {
            string message = "format " + Guid.NewGuid();

            Assert.Equal("", EventDefinitionManager.FormatException(message));
            DCTEvent logged = EventStorage.AllEvents.Find(e => e.Message == " Exception: " + message);
            Assert.NotNull(logged);
            Assert.Equal(DCTEvent.EventType.SessionDebug, logged.Type);
        }
    }
}
