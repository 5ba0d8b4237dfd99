namespace Protocol
{
    /// <summary>
    /// Receives protocol nodes and diagnostic messages.
    /// </summary>
    public interface IDebugSink
    {
        /// <summary>
        /// Called with each parsed protocol message.
        /// </summary>
        void Process(ProtocolNode node);

        /// <summary>
        /// Takes free-text diagnostic reports.
        /// </summary>
        void Report(string message);
    }
}
