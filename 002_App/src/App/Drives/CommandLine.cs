using System;
using System.Collections.Generic;
using RENBERA.Services.CLI;
using RendaNia.EventReporting;

namespace App.Drives
{
    /// <summary>
    /// The commands DCT runs from its command-line arguments. The first argument names the
    /// command; arguments that name none (files to open, "-newbrand", ...) are left to the
    /// application and the main window.
    /// </summary>
    public static class CommandLine
    {
        public static CLICommandProcessor CreateProcessor()
        {
            return new CLICommandProcessor(new SetTimeoutCommand());
        }

        /// <summary>
        /// Runs the command the arguments name. A command that fails or does not accept its
        /// options is reported in the event log; false when no command ran.
        /// </summary>
        public static bool Run(IList<string> arguments)
        {
            try
            {
                return CreateProcessor().Execute(arguments);
            }
            catch (Exception ex)
            {
                EventStorage.AddAndReport(new DCTEvent("Command line: " + ex.Message, DCTEvent.EventType.Error));
                return false;
            }
        }
    }
}
