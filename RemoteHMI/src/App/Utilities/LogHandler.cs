namespace App.Utilities
{
    using System.Windows.Forms;

    /// <summary>
    /// Use this delegate for signalling messages from the handshake operation.
    /// </summary>
    public delegate void LogHandler(MessageBoxIcon MsgType, string caption, string message, object userObj);
}
