namespace App.Utilities
{
    using System.Collections.Generic;

    /// <summary>
    ///    Class used to share the dictionaries with the different remote HMI instances.
    /// </summary>
    internal class CommandCodes
    {
        /// <summary>
        ///    Stores commands sent during a session.
        /// </summary>
        internal static Dictionary<string, int> SentCommands;

        /// <summary>
        ///    Stores responses got with the commands.
        /// </summary>
        internal static Dictionary<string, int> Responses;
    }
}
