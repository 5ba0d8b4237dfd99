using System;
using System.Collections.Generic;
using System.Diagnostics;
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
            CLICommandProcessor processor = new CLICommandProcessor(new SetTimeoutCommand(), new ConnectDriveCommand(),
                new OpenDriveCommand(), new OpenFileCommand(), new OpenDriveCommand2());
            // DriveLoadCommand reads its name and options from the hidden strings (StringPool);
            // while they are absent it can't be made, so it can't be named, and the other
            // commands and the file arguments run without it.
            try
            {
                processor.Commands.Add(new DriveLoadCommand());
            }
            catch (TypeInitializationException ex)
            {
                Trace.WriteLine("DriveLoadCommand not available: " + ex.Message, "Command line");
            }
            return processor;
        }

        /// <summary>
        /// Runs the command the arguments name. A command that fails or does not accept its
        /// options is reported in the event log; false when no command ran.
        /// </summary>
        public static bool Run(IList<string> arguments)
        {
            AppSettings.CommandLineArgs = arguments;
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
