using System.Diagnostics;

namespace RENBERA.Utils.Services.Logging
{
    /// <summary>
    /// Hands out the services' logger, which writes to the trace listeners.
    /// </summary>
    public static class LogManager
    {
        private static readonly ILogger logger = new TraceLogger();

        public static ILogger GetLogger()
        {
            return logger;
        }

        private class TraceLogger : ILogger
        {
            public void DebugWithFormat(string format, params object[] args)
            {
                Trace.WriteLine(string.Format(format, args));
            }
        }
    }
}
