/*
 * Storage for the first schema version; it adds nothing to SqliteStorageBase, and both
 * constructors only pass the logger, slot and optional database on.
 */
using System;
using System.Data.SQLite;
using Utils.Core.IO.Monitoring;

namespace Utils.Adapter.IO.Monitoring.SQLite
{
    [Serializable]
    class MonitorSQLiteDBVer1 : SqliteStorageBase
    {
        internal MonitorSQLiteDBVer1(ILogger logger, String slot, IDatabase database)
            : base(logger, slot, database)
        { }

        internal MonitorSQLiteDBVer1(ILogger logger, String slot)
            : base(logger, slot)
        { }
    }
}
