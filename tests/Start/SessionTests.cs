using System.IO;
using System.IO.Compression;
using System.Linq;
using RendaNia.SessionLogger;
using Xunit;

namespace DCT.Tests.Start
{
    public class SessionTests
    {
        [Fact]
        public void SessionFolderHoldsItsFilesAndIsSavedAsZipKeepingTheNewest()
        {
            // DCTSession starts the session in the application data folder, adds the options file
            // and, on exit, the event report, then saves the session.
            string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string options = Path.Combine(appData, "options.xml");
            Directory.CreateDirectory(appData);
            File.WriteAllText(options, "<UserOptions />");
            ushort max = SessionLogger.MaxSessionAmount;
            try
            {
                string sessions = Path.Combine(appData, "Sessions");
                Directory.CreateDirectory(sessions);
                File.WriteAllText(Path.Combine(sessions, "0000-00-00 00-00-00.zip"), "old");
                SessionLogger.MaxSessionAmount = 1;

                SessionLogger.StartNewSession(appData);
                SessionLogger.AddFileToSession(options, "2026 options.xml");
                SessionLogger.AddFileToSession(options, Path.Combine(SessionLogger.CurrentSessionFolderPath, "event_report.txt"));
                Assert.True(File.Exists(Path.Combine(SessionLogger.CurrentSessionFolderPath, "2026 options.xml")));
                SessionLogger.SaveCurrentSession();

                Assert.False(Directory.Exists(SessionLogger.CurrentSessionFolderPath));
                FileInfo saved = Assert.Single(SessionLogger.SessionFiles);
                Assert.Equal(SessionLogger.CurrentSessionFolderPath + ".zip", saved.FullName);
                using (ZipArchive zip = ZipFile.OpenRead(saved.FullName))
                {
                    Assert.Equal(new[] { "2026 options.xml", "event_report.txt" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
                }
            }
            finally
            {
                SessionLogger.MaxSessionAmount = max;
                Directory.Delete(appData, true);
            }
        }
    }
}
