using System.Collections.Generic;

namespace App.Drives
{
    /// <summary>
    /// Settings the command-line commands set for the drives they create.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Communication timeout in seconds; null keeps the drive's own default.
        /// </summary>
        public static int? CommunicationTimeout { get; set; }

        /// <summary>
        /// The arguments DCT was started with, as CommandLine runs them.
        /// </summary>
        public static IList<string> CommandLineArgs { get; set; }
    }
}
