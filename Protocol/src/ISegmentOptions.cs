namespace Protocol
{
    /// <summary>
    /// Severity of a message a node reports through its options.
    /// </summary>
    public enum MessageSeverity
    {
        Information = 0,
        Warning = 1,
        Error = 2
    }

    /// <summary>
    /// Takes the messages a node reports while it reads or writes values.
    /// </summary>
    public interface IMessageSink
    {
        void ReportMessage(string message, MessageSeverity severity);
    }

    /// <summary>
    /// Gives the text shown for a message key.
    /// </summary>
    public interface IMessageTextProvider
    {
        string GetText(string key);
    }

    /// <summary>
    /// What every node of a command file is handed: where it reports and how it words messages.
    /// </summary>
    public interface ISegmentOptions : IMessageSink, IMessageTextProvider
    {
    }

    /// <summary>
    /// Options that pass messages on to a debug event and keep keys as their text.
    /// </summary>
    public class SegmentOptions : ISegmentOptions
    {
        public event DPCDebugInfoEventDelegate MessageReported;

        public void ReportMessage(string message, MessageSeverity severity)
        {
            if (MessageReported != null)
            {
                MessageReported(this, severity + ": " + message);
            }
        }

        public string GetText(string key)
        {
            return key;
        }
    }
}
