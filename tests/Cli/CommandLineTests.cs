using System.Collections.Generic;
using App.Drives;
using RENBERA.Services.CLI;
using Xunit;

namespace DCT.Tests.Cli
{
    public class CommandLineTests
    {
        /// <summary>
        /// Reads back the option fields ExtendedCommandBase fills, which the drive commands built
        /// on it (StartTools, DriveLoadCommand) read when they run.
        /// </summary>
        private class FileCommand : ExtendedCommandBase
        {
            public bool Ran;

            public FileCommand() : base("OpenCfg", "test command", "OpenCfg -f file") { }

            public string File { get { return Filter; } }
            public int Port { get { return Limit; } }
            public string Group { get { return Title; } }

            protected override void RunCommand()
            {
                Ran = true;
            }
        }

        [Fact]
        public void CommandLineIsParsedIntoItsCommandWithOptionsAndDefaults()
        {
            FileCommand command = new FileCommand();
            CLICommandProcessor processor = new CLICommandProcessor(command);

            Assert.True(processor.Execute(new List<string> { "opencfg", "-f", "drive.dpd" }));
            Assert.True(command.Ran);
            Assert.Equal("drive.dpd", command.File);
            Assert.Equal(9997, command.Port);
            Assert.Equal("root", command.Group);

            FileCommand second = new FileCommand();
            new CLICommandProcessor(second).Execute(new List<string> { "OpenCfg", "-p", "9998", "-c", "active", "-f", "b.dfd" });
            Assert.Equal(9998, second.Port);
            Assert.Equal("active", second.Group);
            Assert.Equal("b.dfd", second.File);
        }

        [Fact]
        public void InvalidCommandLineIsRejected()
        {
            FileCommand command = new FileCommand();
            CLICommandProcessor processor = new CLICommandProcessor(command);

            Assert.Throws<CLIException>(() => processor.Execute(new List<string> { "OpenCfg", "-f", "a.dpd", "-x", "1" }));
            Assert.False(command.Ran);
            // Arguments that name no command (a file to open) are left to the application.
            Assert.False(processor.Execute(new List<string> { "drive.dpd" }));
        }

        [Fact]
        public void SetCommTimeoutSetsTheCommunicationTimeout()
        {
            int? before = AppSettings.CommunicationTimeout;
            try
            {
                Assert.True(CommandLine.CreateProcessor().Execute(new List<string> { "SetCommTimeout", "-usting", "12" }));
                Assert.Equal(12, AppSettings.CommunicationTimeout);
            }
            finally
            {
                AppSettings.CommunicationTimeout = before;
            }
        }
    }
}
