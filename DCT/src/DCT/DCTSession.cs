/*
 * Wraps the session logger so that starting a session, saving it and adding files never throw to
 * the caller. Each call runs in a try block, and any exception becomes an error event in
 * EventStorage, made from a SESSIONLOGGER definition text plus the formatted exception message.
 * StartNewSession opens the session that the other calls work on, so it has to run before them.
 * Saving puts a timestamped copy of the options file and a freshly written event report into the
 * session, and then has the logger save it.
 */
using System;
using System.IO;
using RendaNia;
using RendaNia.EventReporting;
using RendaNia.SessionLogger;

namespace DCT
{
    public static class DCTSession
    {
        /// <summary>
        /// Passed to EventStorage.WriteLogFile when the event report is written. As a static auto
        /// property it stays null until a caller sets it.
        /// </summary>
        static public string ApplicationName { get; set; }

        static public void StartNewSession()
        {
            // Create a new session and add the options file

            try
            {
                SessionLogger.StartNewSession(App.GetApplicationDataLocation());
                if (File.Exists(App.OptionsFilepath))
                {
                    // The destination name puts the current time in front of the options file
                    // name. The format uses hyphens in the time part because colons are not
                    // allowed in Windows file names. The copy is skipped when the options file
                    // does not exist yet.
                    SessionLogger.AddFileToSession(App.OptionsFilepath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " " + Path.GetFileName(App.OptionsFilepath));
                }
            }
            catch (System.Exception ex)
            {
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("SESSIONLOGGER1") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Error));
            }
        }

        static public void SaveCurrentSession()
        {
            // Add the application option file and the events to the session folder
            // and then save it.

            try
            {
                SessionLogger.AddFileToSession(App.OptionsFilepath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " " + Path.GetFileName(App.OptionsFilepath));
                string tempFileName = Path.GetTempFileName();
                // The event report is written to a temp file first and then added to the current
                // session folder under the name event_report.txt. The temp file is deleted only
                // after it has been added. If any step throws, the steps after it, including the
                // deletion and the final save, are skipped and only an error event is recorded.
                EventStorage.WriteLogFile(true, true, true, true, true, tempFileName, ApplicationName);
                SessionLogger.AddFileToSession(tempFileName, Path.Combine(SessionLogger.CurrentSessionFolderPath, "event_report.txt"));
                File.Delete(tempFileName);
                SessionLogger.SaveCurrentSession();
            }
            catch (System.Exception ex)
            {
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("SESSIONLOGGER2") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Error));
            }
            
        }

        static public void AddFileToSession(string sourceFilePath)
        {
            try
            {
                SessionLogger.AddFileToSession(sourceFilePath);
            }
            catch (System.Exception ex)
            {
                // Both overloads report failures with the same SESSIONLOGGER3 definition text.
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("SESSIONLOGGER3") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Error));                
            }
        }

        static public void AddFileToSession(string sourceFilePath, string destinationFilename)
        {
            try
            {
                SessionLogger.AddFileToSession(sourceFilePath, destinationFilename);
            }
            catch (System.Exception ex)
            {
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("SESSIONLOGGER3") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Error));
            }
        }
    }
}
