using System;
using System.IO;
using RendaNia;
using RendaNia.EventReporting;
using DCT.Tests.FileHandler;
using Xunit;

namespace DCT.Tests.RendaNia
{
    // EventStorage is shared by the process; its tests run one after another.
    [Collection("EventStorage")]
    public class EventStorageTests
    {
        [Fact]
        public void AddEventSortsErrorsWarningsAndMessagesToVisibleAndSessionTypesToHidden()
        {
            DCTEvent error = new DCTEvent("sort error", DCTEvent.EventType.ERROR);
            DCTEvent warning = new DCTEvent("sort warning", "Drive 1", DCTEvent.EventType.WARN);
            DCTEvent message = new DCTEvent("sort message", DCTEvent.EventType.Info);
            DCTEvent load = new DCTEvent("sort load", DCTEvent.EventType.SessionLoad);
            DCTEvent user = new DCTEvent("sort user", DCTEvent.EventType.USER);
            DCTEvent debug = new DCTEvent("sort debug", DCTEvent.EventType.SessionDebug);

            foreach (DCTEvent e in new[] { error, warning, message, load, user, debug })
            {
                EventStorage.AddEvent(e);
            }

            Assert.Contains(error, EventStorage.Events);
            Assert.Contains(warning, EventStorage.Events);
            Assert.Contains(message, EventStorage.Events);
            Assert.DoesNotContain(load, EventStorage.Events);
            Assert.DoesNotContain(user, EventStorage.Events);
            Assert.DoesNotContain(debug, EventStorage.Events);
            Assert.Contains(load, EventStorage.AllEvents);
            Assert.Contains(user, EventStorage.AllEvents);
            Assert.Contains(debug, EventStorage.AllEvents);
        }

        [Fact]
        public void ThreadAbortedExceptionIsHiddenAsUserActionButReportedAsGiven()
        {
            string text = "Load failed. Thread was being aborted. " + Guid.NewGuid();
            DCTEvent reported = null;
            ReportNowEvent handler = delegate(DCTEvent e) { if (e.Message == text) reported = e; };
            EventStorage.ReportEvent += handler;
            try
            {
                DCTEvent abort = new DCTEvent(text, "Drive 2", DCTEvent.EventType.Error);
                EventStorage.AddAndReport(abort);

                Assert.Same(abort, reported);
                Assert.DoesNotContain(EventStorage.Events, e => e.Message == text);
                DCTEvent stored = EventStorage.AllEvents.Find(e => e.Message == text);
                Assert.NotNull(stored);
                Assert.Equal(DCTEvent.EventType.SessionUserAction, stored.Type);
                Assert.Equal("Drive 2", stored.DriveName);
            }
            finally
            {
                EventStorage.ReportEvent -= handler;
            }
        }

        [Fact]
        public void LogFileWithForwardSlashPathCreatesItsFolder()
        {
            using (TempFolder temp = new TempFolder())
            {
                string file = temp.Path + "/Fwd/sub/log.txt";
                EventStorage.WriteSessionLogFile(file, "TestApp");
                Assert.Contains("Application name: TestApp", File.ReadAllText(file));
            }
        }

        [Fact]
        public void LogFilesHoldTheSelectedEventTypes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rn_log_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string id = Guid.NewGuid().ToString("N");
                EventStorage.AddEvent(new DCTEvent("log warning " + id, "Drive 3", DCTEvent.EventType.WARNING));
                EventStorage.AddEvent(new DCTEvent("log message " + id, DCTEvent.EventType.MESSAGE));
                EventStorage.AddEvent(new DCTEvent("log user " + id, DCTEvent.EventType.USER));
                EventStorage.AddEvent(new DCTEvent("log debug " + id, DCTEvent.EventType.Debug));

                // LogWriter splits the path at backslashes only.
                string selected = Path.Combine(dir, "Log\\selected.txt");
                EventStorage.WriteLogFile(false, true, false, selected, "TestApp");
                string text = File.ReadAllText(selected);
                Assert.Contains("Application name: TestApp", text);
                Assert.Contains("Only following item was logged: Warnings", text);
                Assert.Contains("Drive 3 Warning: log warning " + id, text);
                Assert.DoesNotContain("log message " + id, text);
                Assert.DoesNotContain("log user " + id, text);

                string session = Path.Combine(dir, "Log\\session.txt");
                EventStorage.WriteLogFile(true, true, true, true, true, session, "TestApp");
                text = File.ReadAllText(session);
                Assert.Contains("Session user actions: ", text);
                Assert.Contains("Message: log message " + id, text);
                Assert.Contains("SessionUserAction: log user " + id, text);
                Assert.DoesNotContain("log debug " + id, text);

                string all = Path.Combine(dir, "Log\\all.txt");
                EventStorage.WriteSessionLogFile(all, "TestApp");
                text = File.ReadAllText(all);
                Assert.Contains("Session debug messages: ", text);
                Assert.Contains("SessionDebug: log debug " + id, text);
            }
            finally
            {
                Directory.Delete(dir, true);
                foreach (string f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(dir) + "*"))
                {
                    File.Delete(f);
                }
            }
        }
    }
}
