namespace Protocol;

/// <summary>
/// Same shape as DPCDebugInfoEventDelegate, declared as a separate delegate type.
/// </summary>
public delegate void DPCConnectorDebugInfoEventDelegate(object sender, string debugInfo);
