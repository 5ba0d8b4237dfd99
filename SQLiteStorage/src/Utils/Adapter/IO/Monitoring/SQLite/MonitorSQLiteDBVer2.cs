/*
 * Storage for schema version 2, which adds a RealTime column to what SqliteStorageBase handles. On
 * save, the event's RealTime is appended before the base collects its fields. On read, RealTime is
 * set before the base reads the rest of the row.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Utils.Core.IO.Monitoring;
using IEvent = Callbacks.IBreakPoint;
using Event = Recording.Models.DataItem;

namespace Utils.Adapter.IO.Monitoring.SQLite
{
    [Serializable]
    class MonitorSQLiteDBVer2 : SqliteStorageBase
    {
        internal MonitorSQLiteDBVer2(ILogger logger, String slot, IDatabase database)
            : base(logger, slot, database)
        { }

        internal MonitorSQLiteDBVer2(ILogger logger, String slot)
            : base(logger, slot)
        { }

        protected override int CurrentVersion
        {
            get { return 2; }
        }

        protected virtual String BreakPoint_RealTime
        { get { return "RealTime"; } }

        /// <summary>
        /// RealTime goes into the list ahead of the base fields, and the result is whatever the
        /// base call returns.
        /// </summary>
        protected override IList<QueryParameter> CollectFields(IEvent bp, ref IList<QueryParameter> lst, long drive_id)
        {
            lst.Add(new QueryParameter(BreakPoint_RealTime, bp.RealTime.ToString()));

            return base.CollectFields(bp, ref lst, drive_id);
            
        }

        protected override void ReadRecord(ref Event bp, SQLiteDataReader coll)
        {
            // Convert.ToUInt32 throws here if the stored RealTime value falls outside the UInt32
            // range.
            bp.RealTime = Convert.ToUInt32(coll[BreakPoint_RealTime]);
            base.ReadRecord(ref bp, coll);
        }

        

    }
}
