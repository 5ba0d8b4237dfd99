using System;

namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// Logger the trending and storage parts write to.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message);
        void Warning(string message);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorWithFormat(string format, params object[] args);
        void FatalError(string message, Exception exception);
    }
}
