namespace RENBERA.Utils.Services.Logging
{
    /// <summary>
    /// Logger of the RENBERA services.
    /// </summary>
    public interface ILogger
    {
        void DebugWithFormat(string format, params object[] args);
    }
}
