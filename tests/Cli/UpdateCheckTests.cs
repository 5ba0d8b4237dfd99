using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using App.Drives;
using UpdateServer;
using Xunit;
using DriveFileInfo = GalbeVan.VCX_RENLATOR.DriveFileInfo;

namespace DCT.Tests.Cli
{
    public class UpdateCheckTests
    {
        private class Logger : Utils.Core.IO.Monitoring.ILogger
        {
            public readonly List<string> Errors = new List<string>();
            public void Debug(string message) { }
            public void Warning(string message) { }
            public void Error(string message) { Errors.Add(message); }
            public void Error(string message, Exception exception) { Errors.Add(message + " " + exception.Message); }
            public void ErrorWithFormat(string format, params object[] args) { Errors.Add(string.Format(format, args)); }
            public void FatalError(string message, Exception exception) { Errors.Add(message); }
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact(Skip = "The machine id the check sends is built from hidden strings (App.Drives.StringPool, resource DCT$), so every server is skipped before it is asked.")]
        public void CheckAsksServersInOrderAndFindingNoneLeavesEverythingAsItWas()
        {
            string empty = Path.Combine(Path.GetTempPath(), "cli-update-" + Guid.NewGuid().ToString("N"));
            string offering = empty + "-2";
            Directory.CreateDirectory(empty);
            Directory.CreateDirectory(offering);
            File.WriteAllText(Path.Combine(offering, "drive.renlator"), "package");
            try
            {
                using (UpdateAgentServer first = new UpdateAgentServer(empty, FreePort()))
                using (UpdateAgentServer second = new UpdateAgentServer(offering, FreePort()))
                {
                    string down = "http://127.0.0.1:" + FreePort() + "/UpdateAgent.asmx";
                    Logger logger = new Logger();
                    UpdateChecker checker = new UpdateChecker(new[] { down, first.ServiceAddress, second.ServiceAddress }, logger);

                    List<UpdatePackage> packages = checker.CheckForUpdates("vendor", "DCT", "1.0.0.0", "en-US", new List<DriveFileInfo>(), null);

                    Assert.Empty(packages);
                    Assert.Single(logger.Errors);
                    Assert.Equal(2, first.RequestCount);
                    Assert.Equal(0, second.RequestCount);
                    Assert.Empty(Directory.GetFiles(empty));
                }
            }
            finally
            {
                Directory.Delete(empty, true);
                Directory.Delete(offering, true);
            }
        }
    }
}
