namespace Welvovia.Environment.CommandLineUtils
{
    /// <summary>
    /// A script command line of the remote HMI protocol: a line starting with '_', passed through
    /// as it is.
    /// </summary>
    public class clsScriptCommand
    {
        private readonly string m_CommandLine;

        public clsScriptCommand(string commandLine)
        {
            m_CommandLine = commandLine;
        }

        /// <summary>Makes a command from one received line (without its line end).</summary>
        public static clsScriptCommand Deserialize(string commandLine)
        {
            return new clsScriptCommand(commandLine);
        }

        /// <summary>The line to send, with its line end.</summary>
        public string SerializeString()
        {
            return m_CommandLine + "\n";
        }
    }
}
