namespace Protocol
{
    /// <summary>
    /// Callback that forwards debug information from a sender.
    /// </summary>
    public delegate void DebugInfoHandler2(object sender, string debugInfo);
}
