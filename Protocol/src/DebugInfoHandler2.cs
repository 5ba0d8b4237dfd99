namespace Protocol
{
    /// <summary>
    /// Callback that forwards debug information from a sender.
    /// </summary>
    public delegate void MbootLogicDebugInfoEventDelegate(object sender, string debugInfo);
}
