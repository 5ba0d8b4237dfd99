/*
 * Declares the handler signature that receives a sender and debug text.
 */
namespace Protocol;

public delegate void DPCDebugInfoEventDelegate(object sender, string debugInfo);
