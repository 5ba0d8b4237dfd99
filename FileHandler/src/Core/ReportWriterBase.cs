/*
 * Base of the writer chain: adds a generic file writer, write-only report properties and a
 * pass-through to the inherited UserSettings. Every property stores through StoreBytes under an
 * entry name read from Messages.
 */
using System.Text;
using FileHandler.DCTArchiveFile.DTO;
using System.Xml.Serialization;

namespace Core
{
    public class ReportWriterBase : DataFile
    {
        protected const string CommunicationDiagnosticsFile = "communication_diagnostics.txt";
        protected const string DriveInfoFile2 = "drive_info.txt";
        protected const string GeneralInfoFile = "general_info.txt";
        protected const string EventReportFile = "event_report.txt";

        internal ReportWriterBase
        (VersionInfo versionInfo, 
                EntryOwner log)
            : base(versionInfo, log)
        { }
        internal ReportWriterBase
        (StoreBase store, 
                EntryOwner log)
            : base(store, log)
        { } 

		/// <summary>
		/// Reads and writes the inherited UserSettings directly and keeps no separate copy.
		/// </summary>
		public InfoCollection Info
		{
			get
			{
				return UserSettings; 
			}
			set
			{
                UserSettings = value;
			}
		}

        /// <summary>
        /// The only writer here that returns StoreBytes' result; the name is used as given, not
        /// looked up in Messages.
        /// </summary>
        public bool WriteFile(string fileName, byte[] data)
        {
            return StoreBytes(fileName, data);
        }

        /// <summary>
        /// Stored under the name from Messages index 584.
        /// </summary>
        public byte[] CommunicationDiagnosticsData {
            set { bool stored = StoreBytes(Messages.GetString(584), value); }
        }

        /// <summary>
        /// Stored under the name from Messages index 643.
        /// </summary>
        public byte[] DriveInfoData
        {
            set { bool stored = StoreBytes(Messages.GetString(643), value); }
        }

        /// <summary>
        /// Stored under the name from Messages index 672.
        /// </summary>
        public byte[] GeneralInfoData
        {
            set { bool stored = StoreBytes(Messages.GetString(672), value); }
        }
        
        /// <summary>
        /// Stored under the name from Messages index 705.
        /// </summary>
        public byte[] EventReportData
        {
            set { bool stored = StoreBytes(Messages.GetString(705), value); }
        }
    }
}
