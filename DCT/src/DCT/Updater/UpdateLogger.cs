using System;
using RendaNia.EventReporting;

namespace DCT.Updater
{
    /// <summary>
    /// Writes what the update check and the archive reader (ILog) log to DCT's event log.
    /// </summary>
    public class UpdateLogger : Utils.Core.IO.Monitoring.ILogger, VFC.CommInterfaces.ILog
    {
        public void Debug(string message)
        {
            EventStorage.AddEvent(new DCTEvent(message, DCTEvent.EventType.SessionDebug));
        }

        public void Warning(string message)
        {
            EventStorage.AddEvent(new DCTEvent(message, DCTEvent.EventType.Warning));
        }

        public void Error(string message)
        {
            EventStorage.AddEvent(new DCTEvent(message, DCTEvent.EventType.Error));
        }

        public void Error(string message, Exception exception)
        {
            Error(message + " " + exception.Message);
        }

        public void ErrorWithFormat(string format, params object[] args)
        {
            Error(string.Format(format, args));
        }

        public void FatalError(string message, Exception exception)
        {
            Error(message, exception);
        }
    }
}
