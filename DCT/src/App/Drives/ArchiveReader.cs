using System.IO;
using Utils.Core.IO.Monitoring;
using Recording.Models;
using Utils.Adapter.IO.Monitoring.SQLite;

namespace App.Drives
{
    /// <summary>
    /// Data snapshots of the chart as trend databases (SQLiteStorage).
    /// </summary>
    public class ArchiveReader : ITargetSource
    {
        private readonly ILogger logger;

        public ArchiveReader(ILogger logger)
        {
            this.logger = logger;
        }

        public bool SnapToFile(string file, string description, out SnapshotSource snapshot, bool overwrite)
        {
            snapshot = null;
            if (File.Exists(file))
            {
                if (!overwrite)
                    return false;
                File.Delete(file);
            }
            snapshot = new SnapshotSource(file, description);
            return true;
        }

        public ISession ConvertOverlayOptionsDataBack(SnapshotSource snapshot, bool overwrite)
        {
            return new MonitorSQLiteSession(logger, snapshot.Path);
        }
    }
}
