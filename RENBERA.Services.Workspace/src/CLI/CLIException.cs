using System;

namespace RENBERA.Services.CLI
{
    /// <summary>
    /// A command line that does not fit the command's options.
    /// </summary>
    public class CLIException : ArgumentException
    {
        public CLIException(string message) : base(message)
        {
        }
    }
}
