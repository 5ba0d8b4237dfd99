/*
 * Registers a SetCommTimeout command whose "usting" option writes the communication timeout, in
 * seconds, into the shared AppSettings that later commands read.
 */
using System;
using System.Windows;

namespace App.Drives {
    public class SetTimeoutCommand : RENBERA.Services.CLI.CLICommandBase {

        int timeoutSeconds;

        public SetTimeoutCommand()
            : base(
                "SetCommTimeout",
                "Sets communication timeout (s) in drive domain.",
                "Sets communication timeout to value specified by -usting Option.") { }

        protected override void FillOptionSet() {
            this.AddOption("usting", "Communication timeout (s).", val =>
                {
                    // If val does not parse, TryParse sets timeoutSeconds to 0, and that 0 is what
                    // gets written to AppSettings.
                    bool parsed = Int32.TryParse(val, out timeoutSeconds);
                    AppSettings.CommunicationTimeout = timeoutSeconds;
                });
        }

        protected override void RunCommand() {
        }
    }
}
