namespace Protocol;

/// <summary>
/// Same shape as DebugInfoHandler, declared as a separate delegate type.
/// </summary>
public delegate void DebugInfoCallback(object sender, string debugInfo);
