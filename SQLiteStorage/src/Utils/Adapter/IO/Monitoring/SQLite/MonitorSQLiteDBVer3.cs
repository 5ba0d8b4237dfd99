/*
 * Storage for schema version 3, which ties each event row to a drive through the F_Drive_Id
 * column. Saving and loading both resolve the device's drive ID with GetDriveIDForMappingDriveID.
 * An unresolved ID (IndexToBeSpecified) throws on save and makes a load return false. Loading
 * selects the rows for that drive, reads each one through ReadRecord, then passes the event and
 * its row id to PostSetBreakPointPropertyWhenReadingFromDatabase.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Utils.Core.IO.Monitoring;

namespace Utils.Adapter.IO.Monitoring.SQLite
{
    [Serializable]
    internal class MonitorSQLiteDBVer3 : SqliteStorageBase
    {
        internal MonitorSQLiteDBVer3(ILogger logger, String slot, IDatabase database)
            : base(logger, slot, database)
        { }

        internal MonitorSQLiteDBVer3(ILogger logger, String slot)
            : base(logger, slot)
        { }

        protected override int CurrentVersion
        {
            get { return 3; }
        }

        protected virtual String BreakPoint_Drive_Id
        { get { return "F_Drive_Id"; } }

        protected virtual String BreakPoint_RealTime
        { get { return "RealTime"; } }
        
        /// <summary>
        /// This override does not call base.CollectFields, so the list it builds is the whole field
        /// set for this version: RealTime, Tick, Type, Description and the resolved drive ID.
        /// </summary>
        protected override IList<QueryParameter> CollectFields(IEvent bp, ref IList<QueryParameter> lst, long drive_id)
        {
            var driveID = GetDriveIDForMappingDriveID(bp.Device);

            // An unresolved drive ID stops the save with an exception rather than writing a row
            // that has no drive.
            if (driveID == AssemblyInterface.IndexToBeSpecified)
            {
                throw new Exception(Utils.Thread.Procedure.ErrorTexts.CouldntFindDriveId);
            }
            else
            {
                lst.Add(new QueryParameter(BreakPoint_RealTime, bp.RealTime.ToString()));
                lst.Add(new QueryParameter(BreakPoint_Tick, bp.Tick.ToString()));
                // Type is stored as its numeric value through Convert.ToUInt32, not as its name.
                lst.Add(new QueryParameter(BreakPoint_Type, Convert.ToUInt32(bp.Type).ToString()));
                lst.Add(new QueryParameter(BreakPoint_Description, bp.Description));
                lst.Add(new QueryParameter(BreakPoint_Drive_Id, driveID.ToString()));
            }

            return lst;
        }

        protected override void ReadRecord(ref Event bp, SQLiteDataReader coll)
        {
            bp.RealTime = Convert.ToUInt32(coll[BreakPoint_RealTime]);
            base.ReadRecord(ref bp, coll);
        }

        /// <summary>
        /// Returns true when the query runs, even if the list is empty; every failure returns
        /// false, leaving in bps any events read before the failure.
        /// </summary>
        public override Boolean TryLoadRecords(DeviceInfo device, out IList<IEvent> bps)
        {
            bps = new List<IEvent>();

            var driveID = GetDriveIDForMappingDriveID(device);

            if (driveID == AssemblyInterface.IndexToBeSpecified)
            {
                logger.Error(Utils.Thread.Procedure.ErrorTexts.CouldntFindDriveId);
                return false;
            }
            else
            {
                // If CheckVersion fails or the database ID is still unset, the method returns
                // false with an empty list.
                if (CheckVersion())
                {
                    if (CurrentDB.DatabaseID == AssemblyInterface.IndexToBeSpecified)
                        return false;

                    // Only the table and column names are formatted into the SQL text; the drive
                    // ID is bound as the @driveId parameter.
                    String cmdString = String.Format(@"select * from {0} where (( {1} = {2} ))",
                        BreakPoint_TableName, BreakPoint_Drive_Id, "@driveId");

                    try
                    {
                        using (SQLiteCommand coll = new SQLiteCommand(cmdString, dbConnection))
                        {
                            coll.Parameters.AddWithValue("@driveId", driveID);

                            using (var reader = coll.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    Event bp = new Event();
                                    bp.Device = device;
                                    ReadRecord(ref bp, reader);
                                    bps.Add(bp);
                                    // This runs after the event has been added to the list, using
                                    // the row's id column read as a 64-bit integer.
                                    PostSetBreakPointPropertyWhenReadingFromDatabase(bp, Convert.ToInt64(reader[BreakPoint_dbid]));
                                }
                            }
                        }
                    }
                    catch (SQLiteException sqE)
                    {
                        // The SQL text is added to the log message to show which query failed.
                        logger.FatalError(sqE.Message + " " + cmdString, sqE);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        logger.FatalError("Unknown Error in GetBreakPoints(string, DateTime, DateTime, BreakPointType) " + ex.Message, ex);
                        return false;
                    }

                    return true;
                }

                return false;
            }

        }
    }
}
