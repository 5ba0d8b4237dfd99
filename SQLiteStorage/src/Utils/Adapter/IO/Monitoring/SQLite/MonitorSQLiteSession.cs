using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils.Core.IO.Monitoring;
using Callbacks;
using Recording.Models;

namespace Utils.Adapter.IO.Monitoring.SQLite
{
    /// <summary>
    /// Writes what a ContinuousMonitor hands over into an SQLite trend database file, creating the
    /// file from the schema script when it does not exist yet.
    /// </summary>
    public class MonitorSQLiteSession : ISession
    {
        /// <summary>
        /// Name of the embedded schema script beside the storage class.
        /// </summary>
        internal const string SchemaResource = "MonitorSQLiteDB.sql";

        private readonly string path;
        private readonly MonitorSQLiteDBVer2 storage;
        private bool connected;

        public MonitorSQLiteSession(ILogger logger, string path)
        {
            this.path = path;
            storage = new MonitorSQLiteDBVer2(logger, "Data Source=" + path + ";Version=3;");
        }

        public string ConnectionString
        {
            get { return storage.ConnectionLabel; }
        }

        public bool IsInstalled
        {
            get { return connected && storage.IsConnected; }
        }

        public bool Connect()
        {
            if (!File.Exists(path) && !storage.CreateDatabase(path, SchemaResource, new Database()))
                return false;
            connected = storage.SetConnection();
            return connected;
        }

        /// <summary>
        /// A recording's facts are its chart settings; other general info needs nothing stored.
        /// </summary>
        public bool Install(GeneralInfo general)
        {
            IChartSettings settings = general as IChartSettings;
            return settings == null || storage.AddChartSettings(settings);
        }

        public bool Insert(IDevice device)
        {
            return storage.AddDevice(device);
        }

        public bool Insert(SignalContext signal)
        {
            return storage.AddVariable(signal);
        }

        public bool Insert(IList<SignalContext> signals)
        {
            return storage.AddVariables(signals);
        }

        public bool Insert(IList<SamplePoint> points)
        {
            return storage.AddPoints(points);
        }

        public bool Insert(IList<DataItem> items)
        {
            return storage.AddEvents(items.Cast<IBreakPoint>().ToList());
        }

        public bool Update(GeneralInfo general)
        {
            IChartSettings settings = general as IChartSettings;
            return settings == null || storage.UpdateChartSettings(settings);
        }

        public bool Update(IList<SignalContext> signals)
        {
            return storage.UpdateVariables(signals);
        }

        /// <summary>
        /// The monitor hands a device from its update queue here when recording ends; the database
        /// keeps its devices, so the device's identification is brought up to date.
        /// </summary>
        public bool Delete(IDevice device)
        {
            return storage.UpdateDevice(device);
        }

        public bool Delete(DataItem item)
        {
            return storage.RemoveEvent(item);
        }

        public void Close()
        {
            connected = false;
            storage.CloseConnection();
        }
    }
}
