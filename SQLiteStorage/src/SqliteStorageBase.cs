/*
 * Persists recording data in a SQLite file through one shared connection: a database record,
 * devices with their identification key/value entries, variables (IVariable, which is
 * SignalContext) with nested dependent variables, sample points, events and a single chart
 * settings row. Writers build name/value arrays with the CollectFields overloads, turn them into
 * literal SQL text with Format or ExecuteUpdate, run that through ExecuteNonQuery, and then read
 * last_insert_rowid to learn the new row id. The idMap cache ties each written or loaded object to
 * its row id, so parents must be added or loaded before their children: a device before its
 * variables and identification entries, and a variable before its points and links.
 * ConnectionIsOpen reads connection.State, so SetConnection must run before nearly every other
 * call; CreateDatabase builds a new file from an embedded script. Table and column names come from
 * virtual properties that a subclass may override.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Utils.Core.IO.Monitoring.Enums;
using Utils.Core.IO.Monitoring;
using Callbacks;
using Recording.Models;
using Utils.Core.GUI.Trending.Utils;
using IEntity = System.Object;
using IVariable = Callbacks.SignalContext;
using DeviceInfo = Callbacks.IDevice;
using IEvent = Callbacks.IBreakPoint;
using Event = Recording.Models.DataItem;
using EventType = Callbacks.BreakPointType;
using VariableType = Utils.Core.IO.Monitoring.Enums.SignalType;
using ISamplePoint = Recording.Models.SamplePoint;
using ChartSettings = Recording.Models.ChartViewOptions;

/// <summary>
/// Base class for storing databases, devices, variables, sample points, events and chart settings in a SQLite file.
/// </summary>
internal abstract class SqliteStorageBase : StorageBase
{
	#region protected fields
	/// <summary>
	/// Shared by every query and command. It stays null until SetConnection runs and is set back to
	/// null by CloseConnection only after a confirmed close. ConnectionIsOpen dereferences it
	/// without a null check.
	/// </summary>
	protected SQLiteConnection connection = null;
	/// <summary>
	/// Holds the command most recently built by ExecuteNonQuery; each call replaces it with a new
	/// one.
	/// </summary>
	private SQLiteCommand currentCommand = null;

	/// <summary>
	/// The logger.
	/// </summary>
	protected readonly ILogger logger;

	/// <summary>
	/// The current database.
	/// </summary>
	protected IDatabase currentDatabase;

	/// <summary>
	/// The connection string.
	/// </summary>
	private readonly string connectionString;

	/// <summary>
	/// Deleted variables are read as well, set by <see cref="SetConnection(bool)"/>.
	/// </summary>
	private bool includeDeleted = false;

	/// <summary>
	/// The last error.
	/// </summary>
	private SQLiteErrorCode lastErrorCode;

	/// <summary>
	/// The cached entity -> database id dictionary.
	/// </summary>
	private readonly Dictionary<IEntity, long> idMap = new Dictionary<IEntity, long>();

	/// <summary>
	/// The cache of the identification row ids per device.
	/// </summary>
	private readonly EntityIdCache idCache = new EntityIdCache();

	/// <summary>
	/// We must control/set our number decimal seperator to guarantee portabilty between systems and locations.
	/// </summary>
	private readonly NumberFormatInfo numberFormat = new NumberFormatInfo();

	#endregion protected fields
	#region protected constructors

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="l">the logger</param>
	/// <param name="db">the connection string</param>
	/// <param name="database">the current database</param>
	protected SqliteStorageBase(ILogger l, string db, IDatabase database)
	{
		// With a fixed "." separator, a double such as 1.5 is written as "1.5" under any culture,
		// so stored text reads back the same way on every machine. Only values formatted with
		// numberFormat get this guarantee.
		numberFormat.NumberDecimalSeparator = ".";

		logger = l;
		currentDatabase = database;
		// Kept unchanged after construction: SetConnection derives a fresh copy from it on every
		// call, and ConnectionLabel and TryLoadDatabases reuse it as given.
		connectionString = db;
	}

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="l">the logger</param>
	/// <param name="db">the connection string</param>
	protected SqliteStorageBase(ILogger l, string db) : this(l, db, new Database())
	{
	}
	#endregion protected constructors
	#region protected properties

	/// <summary>
	/// Gets the current version.
	/// </summary>
	/// <value>The current version.</value>
	protected virtual int CurrentVersion
	{
		get
		{
			// The value InsertVersion writes into the version table when CreateDatabase builds a
			// new file.
			return 3;
		}
	}

	/// <summary>
	/// Primary key column. ExecuteUpdate matches rows on it, and the by-ID reads and deletes in
	/// this class (row ids, RemoveEvent) use it as well.
	/// </summary>
	protected virtual string IdColumnName
	{
		get
		{
			return "ID";
		}
	}

	/// <summary>
	/// Gets the version table.
	/// </summary>
	/// <value>The version table.</value>
	protected string DatabaseName
	{
		get
		{
			// Returns the name of the version table despite the property name; InsertVersion
			// writes to it and DatabaseIdentification reads from it.
			return "Version";
		}
	}

	/// <summary>
	/// Device rows carry only the owner database id. The identification entries of a device live in
	/// VariableTableName.
	/// </summary>
	protected virtual string DeviceTableName
	{
		get
		{
			return "Device";
		}
	}

	/// <summary>
	/// At most one row is expected here: AddChartSettings requires the table to be empty, and
	/// UpdateChartSettings requires exactly one row.
	/// </summary>
	protected virtual string ChartSettingsTableName
	{
		get
		{
			return "ChartSettings";
		}
	}

	/// <summary>
	/// Sample points are stored here as Tick, Measure and Owner, where Owner is the row id of the
	/// variable the point belongs to.
	/// </summary>
	protected virtual string PointTableName
	{
		get
		{
			return "Info";
		}
	}

	/// <summary>
	/// The IVariable objects are stored in this table; AddVariables, TryLoadVariables and
	/// UpdateVariables work on it.
	/// </summary>
	protected virtual string SignalTableName
	{
		get
		{
			return "ChannelDefinition";
		}
	}

	protected virtual string EventTableName
	{
		get
		{
			return "Event";
		}
	}

	/// <summary>
	/// Despite the name, this table holds the device identification entries, one row per key (see
	/// CollectFields(uint, string, long)), not the IVariable objects.
	/// </summary>
	protected virtual string VariableTableName
	{
		get
		{
			return "Variable";
		}
	}

	protected virtual string DatabaseTableName
	{
		get
		{
			return "Database";
		}
	}

	/// <summary>
	/// Link table between a variable and its owner variable, including the child's position within
	/// the owner.
	/// </summary>
	protected virtual string VariableSignalTableName
	{
		get
		{
			return "VariableSignal";
		}
	}

	/// <summary>
	/// Same text as DatabaseName: the single column of the version table that
	/// DatabaseIdentification reads.
	/// </summary>
	protected string LookupColumnName
	{
		get
		{
			return "Version";
		}
	}

	/// <summary>
	/// Column in the device table that holds the row id of the owning database.
	/// </summary>
	protected virtual string OwnerIdColumnName
	{
		get
		{
			return "OwnerID";
		}
	}

	protected virtual string TickColumnName
	{
		get
		{
			return "Tick";
		}
	}

	protected virtual string PointValueColumnName
	{
		get
		{
			return "Measure";
		}
	}

	/// <summary>
	/// Column in the point table that holds the variable's row id; GetMaximumEntityTime and
	/// TryLoadPoints filter on it.
	/// </summary>
	protected virtual string OwnerColumnName
	{
		get
		{
			return "Owner";
		}
	}

	protected virtual string NameColumnName
	{
		get
		{
			return "Name";
		}
	}

	protected virtual string UnitColumnName
	{
		get
		{
			return "Unit";
		}
	}

	/// <summary>
	/// Column in the variable (signal) table that holds the device row id; TryLoadVariables selects
	/// on it.
	/// </summary>
	protected virtual string DeviceIdColumnName
	{
		get
		{
			return "DeviceID";
		}
	}

	protected virtual string VariableModuleColumnName
	{
		get
		{
			return "VariableModule";
		}
	}

	protected virtual string VariableTableColumnName
	{
		get
		{
			return "VariableTable";
		}
	}

	protected virtual string VariableRowColumnName
	{
		get
		{
			return "VariableRow";
		}
	}

	protected virtual string VariableIdColumnName
	{
		get
		{
			return "VariableID";
		}
	}

	protected virtual string TypeColumnName
	{
		get
		{
			return "Type";
		}
	}

	protected virtual string DecimalsColumnName
	{
		get
		{
			return "Decimals";
		}
	}

	protected virtual string DataTypeColumnName
	{
		get
		{
			return "DataType";
		}
	}

	protected virtual string MinColumnName
	{
		get
		{
			return "Min";
		}
	}

	protected virtual string MaxColumnName
	{
		get
		{
			return "Max";
		}
	}

	protected virtual string MonitorMinColumnName
	{
		get
		{
			return "MonitorMin";
		}
	}

	protected virtual string MonitorMaxColumnName
	{
		get
		{
			return "MonitorMax";
		}
	}

	protected virtual string ColorColumnName
	{
		get
		{
			return "Color";
		}
	}

	protected virtual string SymbolColumnName
	{
		get
		{
			return "Symbol";
		}
	}

	protected virtual string AuxLineFirstColumnName
	{
		get
		{
			return "AuxLineFirstPosition";
		}
	}

	protected virtual string AuxLineSecondColumnName
	{
		get
		{
			return "AuxLineSecondPosition";
		}
	}

	protected virtual string AuxLinesVisibleColumnName
	{
		get
		{
			return "AuxLinesVisible";
		}
	}

	protected virtual string GridPositionColumnName
	{
		get
		{
			return "GridPosition";
		}
	}

	/// <summary>
	/// Stored as '1' or '0'. Reads skip rows marked '1' unless includeDeleted is set.
	/// </summary>
	protected virtual string DeletedColumnName
	{
		get
		{
			return "Deleted";
		}
	}

	/// <summary>
	/// Holds currentDatabase.DatabaseID for the chart settings row and matches the filter in
	/// TryLoadChartSettings.
	/// </summary>
	protected virtual string ChartOwnerColumnName
	{
		get
		{
			return "OwnerID";
		}
	}

	/// <summary>
	/// Gets the name of the tick unit column.
	/// </summary>
	/// <value>The column name for the tick unit.</value>
	protected virtual string TickUnitColumnName
	{
		get
		{
			return "TickUnit";
		}
	}

	/// <summary>
	/// Gets the name of the common ymax column.
	/// </summary>
	/// <value>The common ymax column name.</value>
	protected virtual string CommonYMaxColumnName
	{
		get
		{
			return "CommonYMax";
		}
	}

	/// <summary>
	/// Gets the name of the common ymin column.
	/// </summary>
	/// <value>The name of the common ymin column.</value>
	protected virtual string CommonYMinColumnName
	{
		get
		{
			return "CommonYMin";
		}
	}

	/// <summary>
	/// Gets the name of the sample rate column.
	/// </summary>
	/// <value>The sample rate column name.</value>
	protected virtual string SampleRateColumnName
	{
		get
		{
			return "SampleRate";
		}
	}

	/// <summary>
	/// Gets the name of the x axis width tick column.
	/// </summary>
	/// <value>The name of the x axis width tick column.</value>
	protected virtual string XAxisWidthTickColumnName
	{
		get
		{
			return "XAxisWidthTick";
		}
	}

	/// <summary>
	/// Gets the name of the scroll tick position column.
	/// </summary>
	/// <value>The name of the scroll position tick column.</value>
	protected virtual string ScrollTickPositionColumnName
	{
		get
		{
			return "ScrollPositionTick";
		}
	}

	protected virtual string StartTimeColumnName
	{
		get
		{
			return "StartTime";
		}
	}

	protected virtual string TopRulePosValueColumnName
	{
		get
		{
			return "TopRulePosValue";
		}
	}

	protected virtual string BottomRulePosValueColumnName
	{
		get
		{
			return "BottomRulePosValue";
		}
	}

	/// <summary>
	/// Gets the name of the left rule tick position column.
	/// </summary>
	/// <value>The name of the left rule pos tick column.</value>
	protected virtual string LeftRuleTickPositionColumnName
	{
		get
		{
			return "LeftRulerPosTick";
		}
	}

	/// <summary>
	/// Gets the name of the right rule tick position column.
	/// </summary>
	/// <value>The name of the right rule pos tick column.</value>
	protected virtual string RightRuleTickPositionColumnName
	{
		get
		{
			return "RightRulerPosTick";
		}
	}

	/// <summary>
	/// Has the same text as TickColumnName but is a separate property, so the event table can be
	/// overridden on its own.
	/// </summary>
	protected virtual string EventTickColumnName
	{
		get
		{
			return "Tick";
		}
	}

	protected virtual string EventDescriptionColumnName
	{
		get
		{
			return "Description";
		}
	}

	protected virtual string EventTypeColumnName
	{
		get
		{
			return "Type";
		}
	}

	/// <summary>
	/// Holds the database row id, not the device id: AddEvents passes currentDatabase.DatabaseID
	/// into it.
	/// </summary>
	protected virtual string EventOwnerColumnName
	{
		get
		{
			return "OwnerID";
		}
	}

	/// <summary>
	/// Identification key column of VariableTableName; TryLoadIdentification reads it as a uint.
	/// </summary>
	protected virtual string VariableIdValueColumnName
	{
		get
		{
			return "Identifier";
		}
	}

	/// <summary>
	/// Identification value column of VariableTableName, stored as text.
	/// </summary>
	protected virtual string VariableNameColumnName
	{
		get
		{
			return "Label";
		}
	}

	/// <summary>
	/// Same text as DeviceIdColumnName, but this one is used for the identification rows in
	/// VariableTableName.
	/// </summary>
	protected virtual string VariableDeviceColumnName
	{
		get
		{
			return "DeviceID";
		}
	}

	protected virtual string DescriptionColumnName
	{
		get
		{
			return "Description";
		}
	}

	/// <summary>
	/// In the link table, this column holds the child variable's row id; TryGetParentId searches on
	/// it.
	/// </summary>
	protected virtual string SignalOwnerColumnName
	{
		get
		{
			return "Owner";
		}
	}

	/// <summary>
	/// In the link table, this column holds the owner variable's row id; TryGetParentId returns it
	/// as parentId.
	/// </summary>
	protected virtual string SignalIdColumnName
	{
		get
		{
			return "SignalID";
		}
	}

	/// <summary>
	/// The child's position within its owner, copied to Variable.Position on load.
	/// </summary>
	protected virtual string SignalPositionColumnName
	{
		get
		{
			return "Position";
		}
	}

	#endregion protected properties
	#region protected methods (entity cache)

	/// <summary>
	/// Caches the specified entity (entity/DB-ID key values).
	/// </summary>
	/// <param name="e">the entity</param>
	/// <param name="databaseId">the database ID</param>
	protected void CacheEntity(IEntity e, long databaseId)
	{
		// Null entities are ignored. An entity that is already cached keeps its first id, so
		// caching it again with a different id has no effect.
		if (e != null)
		{
			// The dictionary keys compare with the entity type's Equals and GetHashCode, which
			// means reference identity unless the type overrides them.
			if (!idMap.Keys.Contains(e))
			{
				idMap.Add(e, databaseId);
			}
		}
	}

	/// <summary>
	/// Gets the cached database ID.
	/// </summary>
	/// <returns>The DB-ID, <c>-1</c> if the entity is not cached.</returns>
	/// <param name="e">the specified entity</param>
	protected long GetDatabaseId(IEntity e)
	{
		if (e != null)
		{
			if (idMap.Keys.Contains(e))
			{
				return idMap[e];
			}
		}
		// -1 is the sentinel that every caller checks for an object that has been neither written
		// nor loaded yet.
		return -1;
	}

	/// <summary>
	/// Removes an entity from the cache.
	/// </summary>
	/// <returns><c>true</c>, if the entity was removed, <c>false</c> otherwise.</returns>
	/// <param name="e">the entity</param>
	private bool RemoveEntity(IEntity e)
	{
		if (e != null)
		{
			if (idMap.Keys.Contains(e))
			{
				// Called only after a successful delete, so a removed event can no longer be
				// looked up by row id.
				return idMap.Remove(e);
			}
		}
		return false;
	}

	/// <summary>
	/// Writes the current version into the version table.
	/// </summary>
	/// <returns><c>true</c>, if the version was written, <c>false</c> otherwise.</returns>
	protected bool InsertVersion()
	{
		if (ConnectionIsOpen())
		{
			string sqlInsertVersion = "insert into {0} values ({1})";
			// For example, this builds "insert into Version values (3)"; success means exactly one
			// row changed.
			sqlInsertVersion = string.Format(sqlInsertVersion, DatabaseName, CurrentVersion);
			if (ExecuteNonQuery(sqlInsertVersion) == 1)
			{
				return true;
			}
			return false;
		}
		return false;
	}
	#endregion
	#region private methods

	/// <summary>
	/// Create from resource.
	/// </summary>
	/// <returns>The stream.</returns>
	/// <param name="sqlRes">Sql res.</param>
	/// <param name="log">The logger.</param>
	private Stream GetStream(string sqlRes, ILogger log)
	{
		Assembly _assembly;
		// The executing assembly is the one holding this base class, so the script resource is
		// looked up there.
		_assembly = Assembly.GetExecutingAssembly();

		// The Type overload scopes the resource name by the namespace of GetType(), which is the
		// runtime subclass, so the script must be embedded under that namespace.
		Stream stream = _assembly.GetManifestResourceStream(GetType(), sqlRes);
		if (stream == null)
		{
			log.Error("Getting stream for resource failed: " + GetType());
		}
		// A missing resource returns null, which CreateDatabase checks before doing anything else.
		return stream;
	}

	/// <summary>
	/// Counts the rows of a table.
	/// </summary>
	/// <returns>The number of rows, <c>-1</c> on error.</returns>
	/// <param name="table">the table.</param>
	private int CountRows(string table)
	{
		// -1 marks failure, so callers that compare the result with 0 or 1 treat an error as a
		// mismatch.
		int result = -1;
		string sql = "select count(*) from {0}";
		sql = string.Format(sql, table);
		if (ConnectionIsOpen())
		{
			if (!String.IsNullOrEmpty(table))
			{
				try
				{
					using (var command = new SQLiteCommand(sql, connection))
					{
						using (var reader = command.ExecuteReader())
						{
							// If the count query returns no row at all, result stays -1.
							if (reader.Read())
							{
								result = Convert.ToInt32(reader[0]);
							}
							return result;
						}
					}
				}
				catch (SQLiteException e)
				{
					logger.FatalError("Counting rows of table " + table + " failed.\nSQLiteException: " + e.Message + "\nSQL: " + sql, e);
					return result;
				}
				catch (Exception e)
				{
					logger.FatalError("Exception.\nError: " + e.Message, e);
					return result;
				}
			}
		}
		// Reached only when the connection is closed or the table name is empty; both cases return
		// -1.
		logger.Error("Unable to create database!");
		return result;
	}

	/// <summary>
	/// Execute a sql without expecting any results.
	/// </summary>
	/// <returns>The number of rows that have been affected by the sql, <c>-1</c> on error.</returns>
	/// <param name="sql">the sql itself.</param>
	private int ExecuteNonQuery(string sql)
	{
		// Returns the number of rows changed. A script with only create statements gives 0, and
		// CreateDatabase relies on that value.
		int rowsAdded = -1;
		try
		{
			currentCommand = connection.CreateCommand();
			currentCommand.CommandText = sql;
			currentCommand.CommandType = CommandType.Text;
			rowsAdded = currentCommand.ExecuteNonQuery();
			return rowsAdded;
		}
		catch (SQLiteException e)
		{
			// The SQLite error code is kept so that IsConnected can detect a Locked or Busy state
			// and reconnect.
			lastErrorCode = (SQLiteErrorCode)e.ErrorCode;
			logger.FatalError("Exception.\nMessage: " + e.Message + "\nErrorCode: " + e.ErrorCode + "\nSQL: " + sql + ".", e);
		}
		catch (Exception e)
		{
			logger.FatalError("Exception.\nMessage: " + e.Message + "\nSQL: " + sql + ".", e);
		}
		// Every failure is logged and gives -1, which callers read as "not exactly the expected
		// row count".
		return rowsAdded;
	}

	/// <summary>
	/// Gets the identifier of the last inserted row.
	/// </summary>
	/// <returns>The identifier, <c>-1</c> on error.</returns>
	private long GetNextIdentifier()
	{
		if (ConnectionIsOpen())
		{
			try
			{
				// last_insert_rowid() is per connection and reports the most recent successful
				// insert on it, so it must be called straight after the insert it belongs to and
				// before any other insert runs.
				using (var command = new SQLiteCommand("select last_insert_rowid()", connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// The query yields a single row; the loop returns on its first pass.
							return Convert.ToInt64(reader[0]);
						}
					}
				}
			}
			catch (SQLiteException e)
			{
				logger.FatalError(e.Message + "\nException.", e);
				return -1;
			}
			catch (Exception e)
			{
				logger.FatalError("Exception.\n Exception.: " + e.Message, e);
				return -1;
			}
		}
		else
		{
			return -1;
		}
		// Reached only when the query returns no row.
		return -1;
	}

	/// <summary>
	/// Gets the sql values.
	/// </summary>
	/// <returns>The sql values.</returns>
	/// <param name="database">The database.</param>
	protected virtual QueryParameter[] CollectFields(IDatabase database)
	{
		// Only the description is written for a database row; its id comes from last_insert_rowid
		// in InsertDatabase.
		QueryParameter[] columnValues =
			{
				new QueryParameter(DescriptionColumnName, database.Description)
			};
		return columnValues;
	}

	/// <summary>
	/// Updates the identification of a device and inserts the missing identification entries.
	/// </summary>
	private bool UpdateIdentification(DeviceInfo device)
	{
		// The device must be cached (added or loaded first); otherwise the method returns false
		// without touching the table.
		long deviceId = GetDatabaseId(device);
		bool result = true;
		if (deviceId != -1)
		{
			// Having no entries counts as success; the case is only logged.
			if (device.Identification == null || device.Identification.Count == 0)
			{
				logger.Warning("The device has no identification to update.");
				return true;
			}

			Dictionary<uint, string> missing = new Dictionary<uint, string>();
			for (int i = 0; i < device.Identification.Keys.Count; i++)
			{
				uint key = device.Identification.Keys.ElementAt(i);
				// A cached row id means the key already has a row to update. For example, with
				// cached keys 1 and 2 and device keys 1, 2 and 3, keys 1 and 2 are updated and key
				// 3 is passed to InsertIdentification.
				long variableId = idCache.GetDatabaseId(deviceId, key);
				if (variableId != -1)
				{
					QueryParameter[] columnValues = CollectFields(key, device.Identification[key], deviceId);
					if (!ExecuteUpdate(VariableTableName, columnValues, variableId))
					{
						logger.Error("Failed to update identification entry with ID " + variableId);
						// A failed update is remembered but does not stop the loop, so later keys
						// are still processed.
						result = false;
					}
				}
				else
				{
					missing.Add(key, device.Identification[key]);
				}
			}

			if (missing.Count > 0)
			{
				logger.Debug("Inserting " + missing.Count + " new identification entries.");
				// If the insert succeeds, an earlier update failure still yields false through
				// result; if the insert fails, the method returns false.
				if (InsertIdentification(device, missing))
				{
					return result;
				}
				return false;
			}
			return result;
		}
		return false;
	}

	/// <summary>
	/// Inserts the specified identification entries of a device.
	/// </summary>
	private bool InsertIdentification(DeviceInfo device, IDictionary<uint, string> identification)
	{
		// Requires the device to be cached, because every identification row stores the device's
		// row id.
		long deviceId = GetDatabaseId(device);
		bool result = true;
		if (deviceId != -1)
		{
			if (identification == null || identification.Count == 0)
			{
				logger.Error("No identification to insert.");
				return false;
			}

			for (int i = 0; i < identification.Keys.Count; i++)
			{
				try
				{
					uint key = identification.Keys.ElementAt(i);
					string value = string.Empty;
					// The identification argument only chooses which keys to insert; the values
					// are read from device.Identification. A key that is absent there is skipped
					// without changing result.
					if (device.Identification.TryGetValue(key, out value))
					{
						QueryParameter[] columnValues = CollectFields(key, value, deviceId);
						if (ExecuteInsert(VariableTableName, columnValues))
						{
							// Caching the new row id lets a later UpdateIdentification update this
							// row instead of inserting a second one for the same key.
							long variableId = GetNextIdentifier();
							idCache.CacheEntity(deviceId, key, variableId);
						}
						else
						{
							result = false;
						}
					}
				}
				catch (Exception e)
				{
					logger.FatalError("Inserting identification failed.\nException: " + e.Message, e);
					// The first exception ends the loop; rows inserted before it stay in the
					// table.
					return false;
				}
			}
			return result;
		}
		logger.Error("Device is not in the database, unable to insert its identification.");
		return false;
	}

	/// <summary>
	/// Loads the identification of a device.
	/// </summary>
	private bool TryLoadIdentification(DeviceInfo device, out Dictionary<uint, string> identification)
	{
		// identification is always a fresh dictionary, even when the method returns false.
		identification = new Dictionary<uint, string>();
		if (ConnectionIsOpen())
		{
			// The device must already be cached; TryLoadDevices caches it just before calling this
			// method.
			long deviceId = GetDatabaseId(device);
			if (deviceId == -1)
			{
				logger.Error("Device is not in the database, unable to load its identification.");
				return false;
			}

			string sql = "select * from {0} where {1} = '{2}'";
			sql = string.Format(sql, VariableTableName, VariableDeviceColumnName, deviceId);
			try
			{
				using (var command = new SQLiteCommand(sql, connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							long id = Convert.ToInt64(reader[IdColumnName]);
							uint key = Convert.ToUInt32(reader[VariableIdValueColumnName]);
							string value = reader[VariableNameColumnName].ToString();
							// A duplicate key in the table makes Add throw, and the catch below
							// turns that into false.
							identification.Add(key, value);
							// Fills idCache so that UpdateIdentification can update these rows
							// later instead of inserting new ones.
							idCache.CacheEntity(deviceId, key, id);
						}
					}
				}
			}
			catch (SQLiteException ex)
			{
				logger.FatalError("Loading identification failed.\nSQLiteException: " + ex.Message, ex);
				return false;
			}
			catch (Exception ex)
			{
				logger.FatalError("Loading identification failed.\nException: " + ex.Message, ex);
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gets the sql values.
	/// </summary>
	/// <returns>The sql values.</returns>
	/// <param name="variableId">the identification key.</param>
	/// <param name="name">the identification value.</param>
	/// <param name="deviceId">the device database identifier.</param>
	protected virtual QueryParameter[] CollectFields(uint variableId, string name, long deviceId)
	{
		QueryParameter[] columnValues =
			{
				new QueryParameter(VariableIdValueColumnName,  Convert.ToInt32(variableId).ToString()),
				new QueryParameter(VariableNameColumnName, name),
				new QueryParameter(VariableDeviceColumnName, deviceId.ToString())
			};
		return columnValues;
	}

	/// <summary>
	/// Gets the sql values linking a variable to its owner variable.
	/// </summary>
	/// <returns>The sql values.</returns>
	protected virtual QueryParameter[] CollectFields(IVariable owner, IVariable variable)
	{
		// Both objects must be cached; otherwise the method throws, and AddVariables catches that.
		long ownerDatabaseId = GetDatabaseId(owner);
		long variableDatabaseId = GetDatabaseId(variable);
		if (ownerDatabaseId == -1 || variableDatabaseId == -1)
		{
			throw new Exception("Variable or its owner is not in the database.");
		}
		// The owner's row id goes into the SignalID column and the child's row id into the Owner
		// column; TryGetParentId reads them back in the same arrangement.
		QueryParameter[] columnValues =
			{
				new QueryParameter(SignalIdColumnName, ownerDatabaseId.ToString()),
				new QueryParameter(SignalOwnerColumnName, variableDatabaseId.ToString()),
				new QueryParameter(SignalPositionColumnName, variable.Position.ToString())
			};
		return columnValues;
	}

	/// <summary>
	/// Gets the sql values.
	/// </summary>
	/// <returns>The sql values.</returns>
	/// <param name="variable">The variable.</param>
	protected virtual QueryParameter[] CollectFields(IVariable variable)
	{
		// The variable's device must be cached, because its row id is stored in
		// DeviceIdColumnName; otherwise the method throws.
		long deviceDatabaseID = GetDatabaseId(variable.Device);
		if (deviceDatabaseID == -1)
		{
			throw new Exception("Underlying device is not in the database.");
		}

		// Doubles use numberFormat, booleans are written as '1' or '0', and the type enum is
		// written as its number. The order of this array becomes the column order of the insert.
		QueryParameter[] columnValues =
			{
				new QueryParameter(AuxLineFirstColumnName,  variable.AuxLineFirstPosition.ToString(numberFormat)),
				new QueryParameter(AuxLineSecondColumnName,  variable.AuxLineSecondPosition.ToString(numberFormat)),
				new QueryParameter(MaxColumnName,  variable.Max.ToString(numberFormat)),
				new QueryParameter(MinColumnName,  variable.Min.ToString(numberFormat)),
				new QueryParameter(MonitorMaxColumnName,  variable.MonitorMax.ToString(numberFormat)),
				new QueryParameter(MonitorMinColumnName,  variable.MonitorMin.ToString(numberFormat)),
				new QueryParameter(ColorColumnName,  variable.Color.ToString()),
				new QueryParameter(DataTypeColumnName,  variable.DataType.ToString()),
				new QueryParameter(DecimalsColumnName,  variable.Decimals.ToString()),
				new QueryParameter(TypeColumnName,  Convert.ToUInt32(variable.Type).ToString().ToString()),
				new QueryParameter(VariableIdColumnName,  variable.VariableID.ToString()),
				new QueryParameter(VariableModuleColumnName, variable.VariableModule.ToString()),
				new QueryParameter(VariableRowColumnName,  variable.VariableRow.ToString()),
				new QueryParameter(VariableTableColumnName,  variable.VariableTable.ToString()),
				new QueryParameter(AuxLinesVisibleColumnName,  variable.AuxLinesVisible?"1":"0"),
				new QueryParameter(DeletedColumnName,  variable.Deleted?"1":"0"),
				new QueryParameter(NameColumnName,  variable.Name),
				new QueryParameter(SymbolColumnName,  variable.Symbol),
				new QueryParameter(UnitColumnName,  variable.Unit),
				new QueryParameter(GridPositionColumnName,  variable.GridPosition.ToString()),
				new QueryParameter(DeviceIdColumnName,  deviceDatabaseID.ToString())
			};
		return columnValues;
	}

	/// <summary>
	/// Gets the sql values.
	/// </summary>
	/// <returns>The sql values.</returns>
	/// <param name="point">The sample point.</param>
	protected virtual QueryParameter[] CollectFields(ISamplePoint point)
	{
		// Builds a row for the point table from a cached owner. InsertPoints binds parameters
		// itself and does not call this method.
		long ownerDatabaseID = GetDatabaseId(point.Owner);
		if (ownerDatabaseID == -1)
		{
			throw new Exception("Owner of a sample point is not in the database.");
		}
		QueryParameter[] columnValues =
		{
			new QueryParameter(TickColumnName, point.Tick.ToString()),
			new QueryParameter(PointValueColumnName, point.Value.ToString(numberFormat)),
			new QueryParameter(OwnerColumnName, ownerDatabaseID.ToString())
		};
		return columnValues;
	}

	/// <summary>
	/// Gets the sql values.
	/// </summary>
	/// <returns>The sql values.</returns>
	/// <param name="device">The device.</param>
	protected virtual QueryParameter[] CollectFields(DeviceInfo device)
	{
		QueryParameter[] columnValues =
			{
				new QueryParameter(OwnerIdColumnName, device.Owner.DatabaseID.ToString())
			};
		return columnValues;
	}

	/// <summary>
	/// Gets the sql values.
	/// </summary>
	/// <returns>The sql values.</returns>
	/// <param name="settings">The chart settings.</param>
	/// <param name="databaseId">The owner database identifier.</param>
	protected virtual QueryParameter[] CollectFields(IChartSettings settings, long databaseId)
	{
		// Rulers and scroll positions are ticks written as integers; rule values and the common Y
		// range are doubles written with numberFormat. TickUnit is written as its number.
		QueryParameter[] columnValues =
			{
				new QueryParameter(BottomRulePosValueColumnName,  settings.BottomRulePosValue.ToString(numberFormat)),
				new QueryParameter(CommonYMaxColumnName,  settings.CommonYMax.ToString(numberFormat)),
				new QueryParameter(CommonYMinColumnName,  settings.CommonYMin.ToString(numberFormat)),
				new QueryParameter(LeftRuleTickPositionColumnName,  settings.LeftRulerPosTick.ToString()),
				new QueryParameter(RightRuleTickPositionColumnName,  settings.RightRulerPosTick.ToString()),
				new QueryParameter(SampleRateColumnName,  settings.SampleRate.ToString()),
				new QueryParameter(ScrollTickPositionColumnName,  settings.ScrollPositionTick.ToString()),
				new QueryParameter(StartTimeColumnName,  settings.StartTime.ToString()),
				new QueryParameter(TickUnitColumnName, Convert.ToUInt32(settings.TickUnit).ToString()),
				new QueryParameter(TopRulePosValueColumnName,  settings.TopRulePosValue.ToString(numberFormat)),
				new QueryParameter(XAxisWidthTickColumnName,  settings.XAxisWidthTick.ToString()),
				new QueryParameter(ChartOwnerColumnName,  databaseId.ToString())
			};
		return columnValues;
	}

	protected virtual IList<QueryParameter> CollectFields(IEvent evt, ref IList<QueryParameter> columnValues, long databaseId)
	{
		// Appends to the caller's list and returns that same list, so the return value and
		// columnValues refer to one object.
		columnValues.Add(new QueryParameter(EventTickColumnName, evt.Tick.ToString()));
		columnValues.Add(new QueryParameter(EventTypeColumnName, Convert.ToUInt32(evt.Type).ToString()));
		columnValues.Add(new QueryParameter(EventDescriptionColumnName, evt.Description));
		columnValues.Add(new QueryParameter(EventOwnerColumnName, databaseId.ToString()));
		return columnValues;
	}
	#endregion private methods

	/// <summary>
	/// Determines if the connection is open.
	/// </summary>
	/// <returns><c>true</c>, if the connection is not closed, <c>false</c> otherwise.</returns>
	protected bool ConnectionIsOpen()
	{
		// Any state other than Closed counts as open. connection must be non-null, which means
		// SetConnection must have run first.
		if (connection.State != ConnectionState.Closed)
		{
			return true;
		}
		logger.Error("Database connection closed.");
		return false;
	}

	/// <summary>
	/// Escapes a value to be written into a sql string literal.
	/// </summary>
	private static string EscapeValue(string value)
	{
		// Doubles each single quote so that the value fits inside a '...' literal; for example,
		// it's becomes it''s. Null stays null, and concatenating null yields an empty literal ''.
		return value == null ? null : value.Replace("'", "''");
	}

	/// <summary>
	/// Splits a sequence into chunks of the given size.
	/// </summary>
	private static IEnumerable<IEnumerable<T>> Chunk<T>(IEnumerable<T> source, int size)
	{
		// A new list is started after each yield, so a chunk that has been handed out is never
		// changed again. For example, 1200 items with size 500 give chunks of 500, 500 and 200.
		List<T> chunk = new List<T>(size);
		foreach (T item in source)
		{
			chunk.Add(item);
			if (chunk.Count == size)
			{
				yield return chunk;
				chunk = new List<T>(size);
			}
		}
		if (chunk.Count > 0)
		{
			yield return chunk;
		}
	}

	/// <summary>
	/// Builds an insert statement for the specified rows.
	/// </summary>
	/// <returns>The insert statement.</returns>
	/// <param name="entity">The table.</param>
	/// <param name="parameters">The rows; the names of the first row define the columns.</param>
	protected string Format(string entity, List<QueryParameter[]> parameters)
	{
		// The column list comes from the first row only, so every row must have the same names in
		// the same order. Example: "insert into Info (Tick,Measure,Owner) select '5','1.5','3'
		// union select '6','1.7','3'".
		string sql = string.Format("insert into {0} (", entity);
		QueryParameter column;
		QueryParameter value;
		QueryParameter[] header = parameters[0];
		for (int i = 0; i < header.Length; i++)
		{
			column = header[i];
			sql = sql + column.Name + ",";
		}
		// Removes the trailing comma left by the loop. An empty header would instead remove the
		// "(".
		sql = sql.Remove(sql.Length - 1);
		sql += ")";

		for (int row = 0; row < parameters.Count; row++)
		{
			if (row > 0)
			{
				sql += " union";
			}
			sql += " select ";
			QueryParameter[] values = parameters[row];
			for (int i = 0; i < values.Length; i++)
			{
				value = values[i];
				// Every value is written as a quoted text literal after escaping; the table name
				// and column names are inserted as they are.
				sql = sql + "'" + EscapeValue(value.Value) + "',";
			}
			// Removes the trailing comma after the last value of the row.
			sql = sql.Remove(sql.Length - 1);
		}
		return sql;
	}

	/// <summary>
	/// Builds an insert statement for a single row.
	/// </summary>
	/// <returns>The insert statement.</returns>
	/// <param name="entity">The table.</param>
	/// <param name="columnValues">The row.</param>
	protected string Format(string entity, QueryParameter[] columnValues)
	{
		string format = entity;
		List<QueryParameter[]> parameters = new List<QueryParameter[]>();
		parameters.Add(columnValues);
		return Format(format, parameters);
	}

	/// <summary>
	/// Inserts the specified rows.
	/// </summary>
	/// <returns><c>true</c>, if all rows were inserted, <c>false</c> otherwise.</returns>
	protected bool ExecuteInsert(string table, List<QueryParameter[]> parameterValues)
	{
		List<string> statements = new List<string>();
		// Above 500 rows the insert is split so that each statement has at most 500 select terms,
		// which is SQLite's default limit on terms in one compound select.
		if (parameterValues.Count > 500)
		{
			foreach (IEnumerable<QueryParameter[]> chunk in Chunk(parameterValues, 500))
			{
				statements.Add(Format(table, chunk.ToList()));
			}
		}
		else
		{
			statements.Add(Format(table, parameterValues));
		}

		int rowsAdded = 0;
		foreach (string statement in statements)
		{
			// Each statement runs on its own with no surrounding transaction, so chunks that
			// already ran stay in the table if a later one fails.
			int count = ExecuteNonQuery(statement);
			// An error gives -1 rather than 0. It passes this check but lowers rowsAdded, so the
			// count comparison below fails.
			if (count == 0)
			{
				logger.Error("No row has been inserted.");
				return false;
			}
			rowsAdded += count;
		}

		// For example, 1200 rows split into chunks that report 500, 500 and 200 add up to 1200,
		// which gives true.
		if (rowsAdded == parameterValues.Count)
		{
			return true;
		}
		logger.Error("The number of inserted rows does not match.");
		return false;
	}

	/// <summary>
	/// Inserts the sample points within one transaction.
	/// </summary>
	/// <returns><c>true</c>, if all points were inserted, <c>false</c> otherwise.</returns>
	protected virtual bool InsertPoints(IList<ISamplePoint> points)
	{
		bool result = true;
		// Unlike the other writers, this method uses one prepared command with bound parameters
		// inside a transaction, so numbers are stored as typed values rather than as
		// culture-formatted text.
		string sql = "insert into " + PointTableName + " (" + TickColumnName + "," + PointValueColumnName + "," + OwnerColumnName + ") values (@Tick, @Value, @Owner)";
		try
		{
			using SQLiteTransaction transaction = connection.BeginTransaction();
			using SQLiteCommand command = new SQLiteCommand();
			command.Transaction = transaction;
			command.CommandText = sql;
			// The three parameter objects are created once and reused, with only their values
			// swapped for each point.
			SQLiteParameter tickParameter = new SQLiteParameter("@Tick");
			SQLiteParameter valueParameter = new SQLiteParameter("@Value");
			SQLiteParameter ownerParameter = new SQLiteParameter("@Owner");
			command.Parameters.Add(tickParameter);
			command.Parameters.Add(valueParameter);
			command.Parameters.Add(ownerParameter);

			foreach (ISamplePoint point in points)
			{
				// A point with no owner, or with an owner that is not cached, is skipped and makes
				// the result false; the other points are still inserted.
				if (point.Owner != null)
				{
					long ownerDatabaseId = GetDatabaseId(point.Owner);
					if (ownerDatabaseId != -1)
					{
						tickParameter.Value = point.Tick;
						valueParameter.Value = point.Value;
						ownerParameter.Value = ownerDatabaseId;
						command.ExecuteNonQuery();
					}
					else
					{
						logger.Error("Owner of a sample point is not in the database.");
						result = false;
					}
				}
				else
				{
					logger.Error("Sample point has no owner.");
					result = false;
				}
			}
			// Commit runs even when some points were skipped. An exception before this line rolls
			// the transaction back when it is disposed.
			transaction.Commit();
		}
		catch (SQLiteException e)
		{
			logger.FatalError("Inserting sample points failed.\nSQLiteException: " + e.Message + "\nErrorCode: " + e.ErrorCode, e);
			result = false;
			// The error code is kept for IsConnected, just as in ExecuteNonQuery.
			lastErrorCode = (SQLiteErrorCode)e.ErrorCode;
		}
		catch (Exception e)
		{
			logger.FatalError("Inserting sample points failed.\nException: " + e.Message, e);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Inserts a row.
	/// </summary>
	/// <returns><c>true</c>, if the row was inserted, <c>false</c> otherwise.</returns>
	/// <param name="table">The table.</param>
	/// <param name="parameterValues">The values of the row.</param>
	protected bool ExecuteInsert(string table, IList<QueryParameter> parameterValues)
	{
		// Copies the list into an array and inserts it as one row.
		return ExecuteInsert(table, parameterValues.ToArray());
	}

	/// <summary>
	/// Inserts a row.
	/// </summary>
	/// <returns><c>true</c>, if the row was inserted, <c>false</c> otherwise.</returns>
	/// <param name="table">The table.</param>
	/// <param name="parameterValues">The values of the row.</param>
	protected bool ExecuteInsert(string table, QueryParameter[] parameterValues)
	{
		string command = Format(table, parameterValues);

		// Success means exactly one row was inserted.
		if (ExecuteNonQuery(command) == 1)
		{
			return true;
		}
		else
		{
			logger.Error("Failed to execute insert command.");
			return false;
		}
	}

	/// <summary>
	/// Updates the row with the specified identifier.
	/// </summary>
	/// <returns><c>true</c>, if the row was updated, <c>false</c> otherwise.</returns>
	protected bool ExecuteUpdate(string table, QueryParameter[] parameterValues, long id)
	{
		// Example: "update Database set Description='x' where ID='7'".
		string sql = string.Format("update {0} set ", table);
		QueryParameter value;
		for (int i = 0; i < parameterValues.Length; i++)
		{
			value = parameterValues[i];
			sql = sql + value.Name + "='" + EscapeValue(value.Value) + "',";
		}
		// Removes the trailing comma after the last assignment.
		sql = sql.Remove(sql.Length - 1);
		sql = sql + " where " + IdColumnName + "='" + id + "'";

		// Success means exactly one row changed; an id that matches no row gives 0 and therefore
		// false.
		if (ExecuteNonQuery(sql) == 1)
		{
			return true;
		}
		logger.Error("Failed to execute update command.");
		return false;
	}

	/// <summary>
	/// Deletes the rows whose column has the specified value.
	/// </summary>
	/// <returns><c>true</c>, if at least one row was deleted, <c>false</c> otherwise.</returns>
	protected bool ExecuteDelete(string table, string column, string value)
	{
		// Only the value is escaped. Success means at least one row was deleted.
		string sql = string.Format("delete from {0} where {1} = '{2}'", table, column, EscapeValue(value));
		if (ExecuteNonQuery(sql) > 0)
		{
			return true;
		}
		logger.Error("Failed to execute delete command.");
		return false;
	}

	#region Public interface
	public string ConnectionLabel
	{
		get
		{
			// Shows the raw connection string, for example "Database: Data Source=...".
			return string.Format("Database: {0}", connectionString);
		}
	}

	public bool DatabaseIdentification(out IDatabaseLookup Id)
	{
		// Checks the connection before reading the version table.
		return DatabaseIdentification(out Id, true);
	}

	/// <summary>
	/// When checkConnection is false, the open-state check is skipped.
	/// </summary>
	private bool DatabaseIdentification(out IDatabaseLookup Id, bool checkConnection)
	{
		Id = null;
		if (!checkConnection || ConnectionIsOpen())
		{
			int resultCount = 0;
			string sql = "select * from {0}";
			sql = string.Format(sql, DatabaseName);

			try
			{
				using (var command = new SQLiteCommand(sql, connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							object owner = reader[LookupColumnName];
							// Only integer values, which the reader returns as long, produce a
							// lookup. Any other value leaves Id unset but still counts as a row.
							if (owner is long)
							{
								Id = new DatabaseLookup(Convert.ToInt32(owner));
							}
							resultCount++;
						}

						// Outcomes: more than one row gives a lookup of -1, no row gives 0, and
						// exactly one row returns true with the stored version.
						if (resultCount > 1)
						{
							logger.Error("Table " + DatabaseName + " holds more than one version entry!");
							Id = new DatabaseLookup(-1);
							return false;
						}
						else if (resultCount < 1)
						{
							logger.Error("Table " + DatabaseName + " holds no version entry!");
							Id = new DatabaseLookup(0);
							return false;
						}
						else
						{
							return true;
						}
					}
				}
			}
			catch (SQLiteException ex)
			{
				logger.FatalError(ex.Message + ".\nSQL: " + sql, ex);
				Id = new DatabaseLookup(-1);
				return false;
			}
			catch (Exception ex)
			{
				logger.FatalError("Can not retrieve database identification.\nMessage: " + ex.Message, ex);
				Id = new DatabaseLookup(-1);
				return false;
			}
		}
		// Reached only when the connection is closed; it reports a lookup of 0.
		Id = new DatabaseLookup(0);
		return false;
	}

	private bool InsertDatabase(IDatabase database)
	{
		if (ExecuteInsert(DatabaseTableName, CollectFields(database)))
		{
			// The id is set and the database becomes current before the id is checked, so even a
			// failed read (-1) leaves it as currentDatabase.
			database.DatabaseID = GetNextIdentifier();
			currentDatabase = database;
			if (currentDatabase.DatabaseID != -1)
			{
				return true;
			}
			logger.Error("Retrieving the identifier of the inserted database failed.");
			return false;
		}
		return false;
	}

	public bool TryLoadDatabases(out IList<IDatabase> databases)
	{
		databases = new List<IDatabase>();
		if (ConnectionIsOpen())
		{
			string sql = "select * from {0}";
			sql = string.Format(sql, DatabaseTableName);
			try
			{
				using (var command = new SQLiteCommand(sql, connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// Loads every row with its ID and the stored connection string;
							// currentDatabase is not changed.
							IDatabase database = new Database(Convert.ToInt64(reader[IdColumnName]), connectionString);
							database.Description = reader[DescriptionColumnName].ToString();
							databases.Add(database);
						}
					}
				}
			}
			catch (SQLiteException ex)
			{
				logger.FatalError("Loading databases failed.\nSQLiteException: " + ex.Message, ex);
				return false;
			}
			catch (Exception ex)
			{
				logger.FatalError("Loading databases failed.\nException: " + ex.Message, ex);
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds the specified variable in the database.
	/// </summary>
	/// <returns><c>true</c>, if the variable was added, <c>false</c> otherwise.</returns>
	public bool AddVariable(IVariable variable)
	{
		// Wraps the single variable in a list and goes through the top-level path with no owner.
		List<IVariable> variables = new List<IVariable>();
		variables.Add(variable);
		return AddVariables(variables);
	}

	private bool AddVariables(IVariable owner, IList<IVariable> variables)
	{
		// Works depth first: each variable is inserted and cached, then linked to its owner if
		// there is one, and then its Signals are added recursively with itself as the owner. The
		// first failure stops the whole walk, and rows written before it remain.
		foreach (IVariable variable in variables)
		{
			if (variable == null)
			{
				logger.Error("There is no variable -> Unable to insert into signal table.");
				return false;
			}
			if (variable.Device == null)
			{
				logger.Error("The variable has no device.");
				return false;
			}

			QueryParameter[] columnValues = null;
			try
			{
				// CollectFields throws when the variable's device is not cached; the exception is
				// logged here and turned into false.
				columnValues = CollectFields(variable);
			}
			catch (Exception e)
			{
				logger.FatalError("Retrieving variable columns failed.\nException: " + e.Message, e);
				return false;
			}

			bool inserted = ExecuteInsert(SignalTableName, columnValues);
			if (!inserted)
			{
				logger.Error("Execute variable insert command failed.");
				return inserted;
			}

			// The row id must be read here, before the link insert below changes
			// last_insert_rowid.
			long variableDatabaseId = GetNextIdentifier();
			if (variableDatabaseId == -1)
			{
				logger.Error("Retrieving the identifier of the inserted variable failed.");
				return false;
			}

			// The variable is cached before the link row is built, because CollectFields(owner,
			// variable) looks up the variable's id.
			CacheEntity(variable, variableDatabaseId);
			if (owner != null)
			{
				QueryParameter[] signalColumnValues = null;
				try
				{
					signalColumnValues = CollectFields(owner, variable);
				}
				catch (Exception e)
				{
					logger.FatalError("Retrieving variable link columns failed.\nException: " + e.Message, e);
					return false;
				}
				if (!ExecuteInsert(VariableSignalTableName, signalColumnValues))
				{
					logger.Error("Execute variable link insert command failed.");
					return false;
				}
			}

			// Moves on when there are no dependent variables or when they were all added;
			// otherwise the call fails.
			if (variable.Signals == null || variable.Signals.Count <= 0 || AddVariables(variable, variable.Signals))
			{
				continue;
			}
			logger.Error("Adding the dependent variables failed.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Adds the specified variables in the database.
	/// </summary>
	/// <returns><c>true</c>, if the variables were added, <c>false</c> otherwise.</returns>
	public bool AddVariables(IList<IVariable> variables)
	{
		// Top-level variables have no owner, so no link rows are written for them.
		return AddVariables(null, variables);
	}

	public long GetMinimumEntityTime()
	{
		// Always 0; the database is not queried.
		return 0;
	}

	public long GetMaximumEntityTime()
	{
		// Returns the largest sample tick over all variables, for example 300 when the variables
		// have maximum ticks 120 and 300. It returns 0 when the connection is closed, when there
		// are no variables, or when there are no points.
		long max = 0;

		if (ConnectionIsOpen())
		{
			string sqlCommand = string.Empty;
			List<long> deviceID;

			if (includeDeleted)
			{
				sqlCommand = string.Format("select {0} from {1}", IdColumnName, SignalTableName);
			}
			else
			{
				string format = "select {0} from {1} where {2} = '{3}'";

				// Unless includeDeleted is set, only variables with Deleted = '0' are taken into
				// account.
				sqlCommand = string.Format(format, IdColumnName, SignalTableName, DeletedColumnName, 0);
			}

			deviceID = new List<long>();

			try
			{
				using (var command = new SQLiteCommand(sqlCommand, connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							deviceID.Add(Convert.ToInt64(reader[0]));
						}
					}
				}
			}
			catch (Exception e)
			{
				// A failed id read is logged and leaves the list empty, so the method returns 0.
				logger.FatalError("Reading the variable identifiers failed.", e);
			}

			if (deviceID.Count > 0)
			{
				long time = 0;
				foreach (long id in deviceID)
				{
					// One max() query per variable; the arguments are placed by index, with {0}
					// being the variable id.
					string format = "select max({3}) from {2} where {1} = '{0}'";

					sqlCommand = string.Format(format, id, OwnerColumnName, PointTableName, TickColumnName);
					try
					{
						using (var command = new SQLiteCommand(sqlCommand, connection))
						{
							using (var reader = command.ExecuteReader())
							{
								while (reader.Read())
								{
									// max() gives NULL for a variable with no points, and such
									// variables are skipped.
									if (!reader.IsDBNull(0))
									{
										time = Convert.ToInt64(reader[0]);
										if (time > max)
										{
											max = time;
										}
									}
								}
							}
						}
					}
					catch (Exception e)
					{
						// A failed query for one variable is logged, and the other variables are
						// still checked.
						logger.FatalError("Reading the maximum tick failed for variable " + id, e);
					}
				}
			}
		}
		return max;
	}

	public bool TryLoadVariables(DeviceInfo device, out IList<IVariable> variables)
	{
		// Variables without a link row are collected in variables as top-level entries. Linked
		// ones are grouped under their parent's row id in dependentVariables and attached after
		// all rows have been read.
		Dictionary<long, IList<IVariable>> dependentVariables = new Dictionary<long, IList<IVariable>>();
		// GetDatabaseId returns -1 for null, so calling it before the null check does not throw.
		long deviceDatabaseId = GetDatabaseId(device);
		variables = new List<IVariable>();
		if (device == null)
		{
			logger.Error("No device to load the variables for.");
			return false;
		}
		if (deviceDatabaseId == -1)
		{
			logger.Error("Device is not in the database.");
			return false;
		}

		if (ConnectionIsOpen())
		{
			string sql = "select * from {0} where {1} = '{2}'";
			sql = string.Format(sql, SignalTableName, DeviceIdColumnName, deviceDatabaseId);

			try
			{
				using (var command = new SQLiteCommand(sql, connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							Variable variable = new Variable();
							variable.AuxLineFirstPosition = Convert.ToDouble(reader[AuxLineFirstColumnName]);
							variable.AuxLineSecondPosition = Convert.ToDouble(reader[AuxLineSecondColumnName]);
							variable.AuxLinesVisible = Convert.ToBoolean(reader[AuxLinesVisibleColumnName]);
							// Deleted is read first to decide whether the rest of the row is used;
							// rows that are skipped are not cached.
							variable.Deleted = Convert.ToBoolean(reader[DeletedColumnName]);

							if (includeDeleted || !variable.Deleted)
							{
								// The variable is cached before TryGetParentId, which searches the
								// link table by this row id.
								CacheEntity(variable, Convert.ToInt64(reader[IdColumnName]));

								variable.Color = Convert.ToInt32(reader[ColorColumnName]);
								variable.DataType = Convert.ToUInt32(reader[DataTypeColumnName]);
								variable.Decimals = Convert.ToUInt32(reader[DecimalsColumnName]);
								variable.Device = device;
								variable.Max = Convert.ToDouble(reader[MaxColumnName]);
								variable.Min = Convert.ToDouble(reader[MinColumnName]);
								variable.MonitorMax = Convert.ToDouble(reader[MonitorMaxColumnName]);
								variable.MonitorMin = Convert.ToDouble(reader[MonitorMinColumnName]);
								variable.Name = reader[NameColumnName].ToString();
								variable.Symbol = reader[SymbolColumnName].ToString();

								variable.Type = (VariableType)Convert.ToInt32(reader[TypeColumnName]);
								// An unknown type number stops the load and returns false, leaving
								// the variables read so far in the list.
								if (!CheckEnumTypeAndValues(default(VariableType), (int)variable.Type))
								{
									logger.Error("Value: " + (int)variable.Type + " is not a defined variable type.");
									return false;
								}

								variable.Unit = reader[UnitColumnName].ToString();
								variable.VariableID = Convert.ToUInt32(reader[VariableIdColumnName]);
								variable.VariableModule = Convert.ToUInt32(reader[VariableModuleColumnName]);
								variable.VariableRow = Convert.ToUInt32(reader[VariableRowColumnName]);
								variable.VariableTable = Convert.ToUInt32(reader[VariableTableColumnName]);
								variable.GridPosition = Convert.ToUInt32(reader[GridPositionColumnName]);

								long parentId = -1;
								IList<IVariable> siblings;

								// Besides giving the parent id, TryGetParentId sets
								// variable.Position from the link row.
								if (TryGetParentId(ref variable, out parentId))
								{
									if (parentId != -1)
									{
										if (dependentVariables.TryGetValue(parentId, out siblings))
										{
											siblings.Add(variable);
										}
										else
										{
											siblings = new List<IVariable>();
											siblings.Add(variable);
											dependentVariables.Add(parentId, siblings);
										}
									}
									else
									{
										variables.Add(variable);
									}
								}
								else
								{
									// A failed link lookup throws, and the catch below turns it
									// into false.
									throw new Exception("Exception while retrieving variables.");
								}
							}
						}

						// Dependents are attached only when at least one top-level variable
						// exists; otherwise they are dropped and the method still returns true.
						if (variables.Count > 0)
						{
							if (dependentVariables.Count > 0)
							{
								if (!AttachSignals(ref variables, dependentVariables))
								{
									throw new Exception("Exception while attaching dependent variables.");
								}
							}
						}
					}
				}
			}
			catch (SQLiteException ex)
			{
				logger.FatalError(ex.Message + ".\nSQL: " + sql, ex);
				return false;
			}
			catch (Exception ex)
			{
				logger.FatalError("Exception at retrieve: " + ex.Message, ex);
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Recursive: for each variable it finds the children stored under its row id, attaches their
	/// own children first, and then sets Signals. Example: A(1) with {B(2)} and B with {C(3)} gives
	/// A.Signals = [B] and B.Signals = [C].
	/// </summary>
	private bool AttachSignals(ref IList<IVariable> variables, Dictionary<long, IList<IVariable>> dependentVariables)
	{
		if (variables != null)
		{
			if (variables.Count != 0)
			{
				foreach (IVariable variable in variables)
				{
					IList<IVariable> signals = null;
					// The lists found here are always non-empty, so the recursive call never takes
					// the failure path below.
					if (dependentVariables.TryGetValue(GetDatabaseId(variable), out signals))
					{
						if (!AttachSignals(ref signals, dependentVariables))
						{
							logger.Error("Attaching dependent variables failed.");
							return false;
						}
						// Children keep the order in which they were read, not the order given by
						// Position.
						variable.Signals = signals;
					}
				}
				return true;
			}
		}
		logger.Error("No variables to attach the dependent variables to.");
		return false;
	}

	private bool TryGetParentId(ref Variable variable, out long parentId)
	{
		// Returns true with -1 when no link row exists (top level), true with the owner's id when
		// exactly one exists, and false when more than one exists or the query fails.
		parentId = -1;
		if (variable != null)
		{
			// The variable must already be cached, because the link table is searched by its row
			// id.
			if (GetDatabaseId(variable) != -1)
			{
				if (!ConnectionIsOpen())
				{
					return false;
				}

				string sql = "select * from {0} where {1} = '{2}'";
				sql = string.Format(sql, VariableSignalTableName, SignalOwnerColumnName, GetDatabaseId(variable));
				try
				{
					using (var command = new SQLiteCommand(sql, connection))
					{
						using (var reader = command.ExecuteReader())
						{
							int count = 0;
							while (reader.Read())
							{
								parentId = Convert.ToInt64(reader[SignalIdColumnName]);
								// Position comes from the link row; if there are several rows, the
								// values of the last one are kept.
								variable.Position = Convert.ToInt32(reader[SignalPositionColumnName]);
								count++;
							}
							if (count <= 1)
							{
								return true;
							}
							logger.Error("More than one owner variable found for one variable!");
							return false;
						}
					}
				}
				catch (SQLiteException ex)
				{
					logger.Error("Searching the owner variable failed.\nSQLiteException: " + ex.Message, ex);
					return false;
				}
				catch (Exception ex)
				{
					logger.FatalError("Searching the owner variable failed.\nException: " + ex.Message, ex);
					return false;
				}
			}
		}
		logger.Error("Variable is not in the database.");
		return false;
	}

	public bool UpdateVariable(IVariable variable)
	{
		List<IVariable> variables = new List<IVariable>();
		variables.Add(variable);
		// Updates only this variable's row; its Signals and link rows are left unchanged.
		return UpdateVariables(variables);
	}

	public bool UpdateVariables(IList<IVariable> variables)
	{
		return UpdateVariables(null, variables);
	}

	/// <summary>
	/// Updates the specified variables in the database.
	/// </summary>
	/// <returns><c>true</c>, if the variables were updated, <c>false</c> otherwise.</returns>
	public bool UpdateVariables(IVariable owner, IList<IVariable> variables)
	{
		if (variables != null)
		{
			foreach (IVariable variable in variables)
			{
				// Each variable must be cached. The first failure stops the loop, and updates made
				// before it remain.
				long variableDatabaseId = GetDatabaseId(variable);
				if (variableDatabaseId == -1)
				{
					logger.Error("Variable is not in the database.");
					return false;
				}
				// If the device is not cached, CollectFields throws, and this method does not
				// catch the exception.
				QueryParameter[] columnValues = CollectFields(variable);
				if (!ExecuteUpdate(SignalTableName, columnValues, variableDatabaseId))
				{
					logger.Error("Failed to update variable with ID " + variableDatabaseId);
					return false;
				}
			}
			return true;
		}
		logger.Error("No variables!");
		return false;
	}

	public bool AddPoint(ISamplePoint point)
	{
		List<ISamplePoint> points = new List<ISamplePoint>();
		points.Add(point);
		// Wraps the point in a list and inserts it through the transaction path in InsertPoints.
		return AddPoints(points);
	}

	public bool AddPoints(IList<ISamplePoint> points)
	{
		if (points != null)
		{
			// Only a null list is rejected here; per-point checks happen in InsertPoints.
			return InsertPoints(points);
		}
		logger.Error("No sample points!");
		return false;
	}

	public bool TryLoadPoints(IVariable variable, long fromTick, long toTick, out IList<ISamplePoint> points)
	{
		long variableDatabaseId = GetDatabaseId(variable);
		points = new List<ISamplePoint>();
		if (variable == null)
		{
			logger.Error("No variable to load the sample points for.");
			return false;
		}
		if (variableDatabaseId == -1)
		{
			logger.Error("Device is not in the database.");
			return false;
		}

		if (ConnectionIsOpen())
		{
			// between includes both ends: fromTick 10 and toTick 20 return ticks 10 through 20.
			// There is no order by clause, so rows come back in whatever order SQLite returns
			// them.
			string sql = "select * from {0} where {1} between {2} and {3} and {4} = {5}";
			sql = string.Format(sql, PointTableName, TickColumnName, fromTick, toTick, OwnerColumnName, variableDatabaseId);
			try
			{
				using (var command = new SQLiteCommand(sql, connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							SamplePoint point = new SamplePoint(Convert.ToInt64(reader[TickColumnName]), Convert.ToDouble(reader[PointValueColumnName]));
							// Each loaded point is tied to the variable object passed in, not to a
							// new instance.
							point.Owner = variable;
							points.Add(point);
						}
					}
				}
			}
			catch (SQLiteException ex)
			{
				logger.Error(ex.Message + ".\nSQL: " + sql, ex);
				return false;
			}
			catch (Exception ex)
			{
				logger.FatalError("Loading sample points failed.\nException: " + ex.Message, ex);
				return false;
			}
			return true;
		}
		return false;
	}

	public static bool CheckEnumTypeAndValues(Enum enumType, int value)
	{
		// Enum.GetValues returns an array of the enum type, which casts to int[] only when the
		// enum is backed by int. Example: defined values {0, 1, 2} with value 5 give false.
		int[] values = (int[])Enum.GetValues(enumType.GetType());
		for (int i = 0; i < values.Length; i++)
		{
			if (value == values[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds the device in database.
	/// </summary>
	/// <returns><c>true</c>, if device in database was added, <c>false</c> otherwise.</returns>
	/// <param name="device">Device.</param>
	public bool AddDevice(DeviceInfo device)
	{
		// Rejects a null device or one that is already cached. Otherwise it makes currentDatabase
		// the owner, inserts the device row, caches its row id, and then inserts all of its
		// identification entries.
		List<QueryParameter[]> columnValuesList = new List<QueryParameter[]>();
		if (device != null)
		{
			if (GetDatabaseId(device) == -1)
			{
				QueryParameter[] deviceColumnValues = null;
				try
				{
					device.Owner = currentDatabase;
					deviceColumnValues = CollectFields(device);
				}
				catch (Exception e)
				{
					logger.FatalError("Retrieving device columns failed.\nException: " + e.Message, e);
					return false;
				}
				columnValuesList.Add(deviceColumnValues);

				bool result = ExecuteInsert(DeviceTableName, columnValuesList);
				if (result)
				{
					// The row id must be read before the identification inserts, which change
					// last_insert_rowid.
					long deviceDatabaseId = GetNextIdentifier();
					if (deviceDatabaseId != -1)
					{
						CacheEntity(device, deviceDatabaseId);
						// InsertIdentification needs the device's row id, so the device is cached
						// first.
						result = InsertIdentification(device, device.Identification);
						if (!result)
						{
							logger.Error("Inserting the device identification failed.");
						}
					}
				}
				else
				{
					logger.Error("Execute device insert command failed.");
				}
				return result;
			}
		}
		logger.Error("No device or device already in the database.");
		return false;
	}

	public bool UpdateDevice(DeviceInfo device)
	{
		// Only the identification rows are written; the device row itself is not changed.
		if (ConnectionIsOpen())
		{
			return UpdateIdentification(device);
		}
		return false;
	}

	public bool TryLoadDevices(out IList<DeviceInfo> devices)
	{
		devices = new List<DeviceInfo>();
		if (ConnectionIsOpen())
		{
			string sql = "select * from {0} where {1} = '{2}'";
			// Only devices owned by the current database are loaded.
			sql = string.Format(sql, DeviceTableName, OwnerIdColumnName, currentDatabase.DatabaseID);
			try
			{
				using (var command = new SQLiteCommand(sql, connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							Device device = new Device();
							// The device is cached before TryLoadIdentification, which needs its
							// row id.
							CacheEntity(device, Convert.ToInt64(reader[IdColumnName]));
							device.Owner = currentDatabase;
							Dictionary<uint, string> identification = null;
							if (TryLoadIdentification(device, out identification))
							{
								device.Identification = identification;
								// Adds values for keys 1 and 2 to the loaded dictionary when they
								// are missing.
								CompleteIdentification(device, identification);
							}
							else
							{
								logger.Error("Loading the device identification failed.");
								// One failed identification load aborts the whole call, leaving
								// the devices read so far in the list.
								return false;
							}
							devices.Add(device);
						}
					}
				}
			}
			catch (SQLiteException ex)
			{
				logger.Error(ex.Message + ".\nSQL: " + sql, ex);
				return false;
			}
			catch (Exception ex)
			{
				logger.FatalError("Loading devices failed.\nException: " + ex.Message, ex);
				return false;
			}
			return true;
		}
		return false;
	}

	private void CompleteIdentification(Device device, Dictionary<uint, string> identification)
	{
		IChartSettings settings;
		// When key 1 is missing, it is filled with the chart settings' StartTime as text; if the
		// chart settings cannot be loaded, nothing is added.
		if (!identification.ContainsKey(1))
		{
			logger.Warning("The identification has no start time, taking it from the chart settings.");
			settings = null;
			if (TryLoadChartSettings(out settings))
			{
				identification.Add(1, settings.StartTime.ToString());
			}
		}

		string value;
		if (!identification.ContainsKey(2))
		{
			logger.Warning("The identification misses an entry, taking it from the device.");
			// When key 2 is missing, it is taken from the device if the device can provide it.
			if (device.TryGetIdentification(out value, 2))
			{
				identification.Add(2, value);
				return;
			}
			logger.Warning("The device does not provide the missing identification entry.");
		}
	}

	public bool AddChartSettings(IChartSettings settings)
	{
		if (settings != null)
		{
			// The table must be empty; an error from CountRows (-1) also leads to rejection.
			if (CountRows(ChartSettingsTableName) == 0)
			{
				QueryParameter[] columnValues = null;
				try
				{
					// The settings row is owned by the current database, the same id that
					// TryLoadChartSettings filters on.
					columnValues = CollectFields(settings, currentDatabase.DatabaseID);
				}
				catch (Exception e)
				{
					logger.FatalError("Retrieving chart settings columns failed.\nException: " + e.Message, e);
					return false;
				}
				List<QueryParameter[]> columnValuesList = new List<QueryParameter[]>();
				columnValuesList.Add(columnValues);
				return ExecuteInsert(ChartSettingsTableName, columnValuesList);
			}
			logger.Error("Chart settings are already in the database.");
			return false;
		}
		logger.Error("No chart settings to add.");
		return false;
	}

	public bool UpdateChartSettings(IChartSettings settings)
	{
		if (settings != null)
		{
			// Exactly one row must exist before an update is allowed.
			if (CountRows(ChartSettingsTableName) == 1)
			{
				QueryParameter[] columnValues = null;
				try
				{
					columnValues = CollectFields(settings, currentDatabase.DatabaseID);
				}
				catch (Exception e)
				{
					logger.FatalError("Retrieving chart settings columns failed.\nException: " + e.Message, e);
					return false;
				}
				// The row is addressed by ID 1. If the single row has a different ID, no row
				// changes and the result is false.
				return ExecuteUpdate(ChartSettingsTableName, columnValues, 1);
			}
			logger.Error(ChartSettingsTableName + " does not hold exactly one entry.");
			return false;
		}
		logger.Error("No chart settings to update.");
		return false;
	}

	public virtual bool TryLoadChartSettings(out IChartSettings settings)
	{
		// settings is always a new non-null object, even when the method returns false.
		settings = new ChartSettings();
		if (ConnectionIsOpen())
		{
			// A database id of -1 means no current database row is known, so nothing is read.
			if (currentDatabase.DatabaseID != -1)
			{
				string sql = "select * from {0} where {1} = '{2}'";
				sql = string.Format(sql, ChartSettingsTableName, ChartOwnerColumnName, currentDatabase.DatabaseID);
				try
				{
					using (var command = new SQLiteCommand(sql, connection))
					{
						using (var reader = command.ExecuteReader())
						{
							int count = 0;
							while (reader.Read())
							{
								settings.BottomRulePosValue = Convert.ToDouble(reader[BottomRulePosValueColumnName]);
								settings.CommonYMax = Convert.ToDouble(reader[CommonYMaxColumnName]);
								settings.CommonYMin = Convert.ToDouble(reader[CommonYMinColumnName]);
								settings.LeftRulerPosTick = Convert.ToInt64(reader[LeftRuleTickPositionColumnName]);
								settings.RightRulerPosTick = Convert.ToInt64(reader[RightRuleTickPositionColumnName]);
								settings.SampleRate = Convert.ToUInt32(reader[SampleRateColumnName]);
								settings.ScrollPositionTick = Convert.ToInt64(reader[ScrollTickPositionColumnName]);
								((ChartSettings)settings).StartTime = Convert.ToUInt32(reader[StartTimeColumnName]);
								settings.TickUnit = (TickUnit)Convert.ToUInt32(reader[TickUnitColumnName]);
								// An unknown tick unit stops the load with false; the fields read
								// so far stay set on settings.
								if (!CheckEnumTypeAndValues(default(TickUnit), (int)settings.TickUnit))
								{
									logger.Error("Value: " + (int)settings.TickUnit + " is not a defined tick unit.");
									return false;
								}
								settings.TopRulePosValue = Convert.ToDouble(reader[TopRulePosValueColumnName]);
								settings.XAxisWidthTick = Convert.ToUInt64(reader[XAxisWidthTickColumnName]);
								count++;
							}

							// Only exactly one matching row counts as success; zero or several
							// rows give false.
							if (count == 1)
							{
								return true;
							}
							if (count < 1)
							{
								logger.Error("No chart settings in the database.");
								return false;
							}
							if (count > 1)
							{
								logger.Error("More than one chart settings entry in the database.");
								return false;
							}
						}
					}
				}
				catch (SQLiteException ex)
				{
					logger.FatalError(ex.Message + ".\nSQL: " + sql, ex);
					return false;
				}
				catch (Exception ex)
				{
					logger.FatalError("Loading chart settings failed.\nException: " + ex.Message, ex);
					return false;
				}
				return false;
			}
		}
		return false;
	}

	public bool AddEvent(IEvent evt)
	{
		List<IEvent> events = new List<IEvent>();
		events.Add(evt);
		return AddEvents(events);
	}

	public bool AddEvents(IList<IEvent> events)
	{
		// A failed insert is only recorded, as the existing comment says. A failed id read or an
		// exception stops the loop at once.
		bool result = true;
		foreach (IEvent evt in events)
		{
			try
			{
				IList<QueryParameter> columnValues = new List<QueryParameter>();
				// The owner column of the event row gets currentDatabase.DatabaseID.
				IList<QueryParameter> eventColumnValues = CollectFields(evt, ref columnValues, currentDatabase.DatabaseID);
				bool inserted = ExecuteInsert(EventTableName, eventColumnValues);
				if (inserted)
				{
					long eventDatabaseId = GetNextIdentifier();
					if (eventDatabaseId != -1)
					{
						// Caching the row id is what later allows RemoveEvent to delete this
						// event.
						CacheEntity(evt, eventDatabaseId);
					}
					else
					{
						logger.Error("Retrieving the identifier of the inserted event failed.");
						return false;
					}
				}
				else
				{
					// A failed insert is logged, and the loop goes on with the next event. The
					// method then returns false.
					logger.Error("Execute event insert command failed: " + (evt.Description ?? ""));
					result = false;
				}
			}
			catch (Exception e)
			{
				logger.FatalError("Adding event failed.\nException: " + e.Message, e);
				return false;
			}
		}
		return result;
	}

	public virtual bool TryLoadRecords(DeviceInfo device, out IList<IEvent> events)
	{
		events = new List<IEvent>();
		long deviceDatabaseId = GetDatabaseId(device);
		if (deviceDatabaseId == -1)
		{
			logger.Error("Device is not in the database, unable to load its events.");
			return false;
		}

		if (ConnectionIsOpen())
		{
			if (currentDatabase.DatabaseID != -1)
			{
				string sql = "select * from {0} where {1} = '{2}'";
				sql = string.Format(sql, EventTableName, EventOwnerColumnName, currentDatabase.DatabaseID);
				try
				{
					using (var command = new SQLiteCommand(sql, connection))
					{
						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								Event evt = new Event();
								evt.Device = device;
								// ReadRecord is virtual, so a subclass may read more columns from
								// the same row.
								ReadRecord(ref evt, reader);
								events.Add(evt);
								// The event is cached so that RemoveEvent can later delete it by
								// row id.
								CacheEntity(evt, Convert.ToInt64(reader[IdColumnName]));
							}
						}
					}
				}
				catch (SQLiteException ex)
				{
					logger.FatalError(ex.Message + ".\nSQL: " + sql, ex);
					return false;
				}
				catch (Exception ex)
				{
					logger.FatalError("Loading events failed.\nException: " + ex.Message, ex);
					return false;
				}
				return true;
			}
		}
		return false;
	}

	protected virtual void ReadRecord(ref Event evt, SQLiteDataReader reader)
	{
		evt.Tick = Convert.ToInt64(reader[EventTickColumnName]);
		evt.Type = (EventType)Convert.ToInt32(reader[EventTypeColumnName]);
		// Unlike unknown variable types and tick units, an unknown event type only logs a warning
		// and the event is still returned.
		if (!CheckEnumTypeAndValues(default(EventType), (int)evt.Type))
		{
			logger.Warning("Value: " + (int)evt.Type + " is not a defined event type.");
		}
		evt.Description = reader[EventDescriptionColumnName].ToString();
	}

	public bool RemoveEvent(IEvent evt)
	{
		if (ConnectionIsOpen())
		{
			if (evt != null)
			{
				// Only cached events can be removed, because the delete uses their row id.
				long eventDatabaseId = GetDatabaseId(evt);
				if (eventDatabaseId != -1)
				{
					if (ExecuteDelete(EventTableName, IdColumnName, eventDatabaseId.ToString()))
					{
						// After the row is deleted, the result is whether the entity could be
						// removed from the cache.
						return RemoveEntity(evt);
					}
					logger.Error("Execute event delete command failed.");
					return false;
				}
				logger.Error("Event is not in the database.");
				return false;
			}
		}
		logger.Error("Unable to remove the event.");
		return false;
	}

	/// <summary>
	/// Closes the connection to the database.
	/// </summary>
	public void CloseConnection()
	{
		// Closes the connection and then polls State for up to 5 seconds. Only a confirmed Closed
		// state sets the field to null; otherwise it is kept and a warning is logged.
		if (connection != null)
		{
			if (connection.State != ConnectionState.Closed)
			{
				connection.Close();
				Stopwatch watch = Stopwatch.StartNew();
				TimeSpan waitForSeconds = TimeSpan.FromSeconds(5);

				ConnectionState state;
				// A busy wait with no sleep; the time check at the top is the only way out while
				// the state stays open.
				do
				{
					if (watch.Elapsed >= waitForSeconds)
					{
						break;
					}
					state = connection.State;
				} while (state != ConnectionState.Closed);

				if (connection.State != ConnectionState.Closed)
				{
					logger.Warning("Closing database connection failed!");
					return;
				}
				connection = null;
				return;
			}
		}
		// Reached both when connection is null and when it is already closed.
		logger.Warning("ClosConnection at ClientDBUtils not possible, becaus connection is null.");
	}

	/// <summary>
	/// Sets a connection to the database.
	/// </summary>
	/// <returns><c>true</c>, if the connection was set, <c>false</c> otherwise.</returns>
	public bool SetConnection()
	{
		return SetConnection(false);
	}

	/// <summary>
	/// Sets a connection to the database.
	/// </summary>
	/// <returns><c>true</c>, if the connection was set, <c>false</c> otherwise.</returns>
	/// <param name="includeDeleted">if set to <c>true</c> deleted variables are read as well.</param>
	public bool SetConnection(bool includeDeleted)
	{
		// The flag is stored before opening, so it is set even when the open fails.
		this.includeDeleted = includeDeleted;
		var mutableConnectionString = connectionString;
		connection = new SQLiteConnection(mutableConnectionString);

		try
		{
			// The first open uses the stored string as it is. The connection is then reopened from
			// the same string with the exact text "New=True;" removed; other spellings are left in
			// place.
			connection.Open();
			mutableConnectionString = mutableConnectionString.Replace("New=True;", "");
			connection.Close();
			connection = new SQLiteConnection(mutableConnectionString);
			connection.Open();
		}
		catch (SQLiteException ex)
		{
			logger.Error("Error during opening the sqlite database", ex);
			return false;
		}
		catch (Exception ex)
		{
			logger.FatalError("Error during opening the sqlite database", ex);
			return false;
		}

		return true;
	}

	public bool IsConnected
	{
		get
		{
			// After a Locked or Busy error, the getter probes the version table; if that succeeds,
			// it closes and reopens the connection and clears the error code. The reopen goes
			// through SetConnection(), which resets includeDeleted to false.
			if (lastErrorCode == SQLiteErrorCode.Locked || lastErrorCode == SQLiteErrorCode.Busy)
			{
				IDatabaseLookup id = null;
				if (DatabaseIdentification(out id, true))
				{
					CloseConnection();
					if (SetConnection())
					{
						lastErrorCode = SQLiteErrorCode.Ok;
						return true;
					}
					return false;
				}
				return false;
			}
			// Without a pending lock error, the result is simply whether a connection exists and
			// is not closed.
			if (connection != null)
			{
				if (connection.State != ConnectionState.Closed)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool UpdateDatabase()
	{
		// Writes the description of currentDatabase back into the row that has its DatabaseID.
		if (currentDatabase != null)
		{
			QueryParameter[] columnValues = null;
			try
			{
				columnValues = CollectFields(currentDatabase);
			}
			catch (Exception e)
			{
				logger.FatalError("Retrieving database columns failed.\nException: " + e.Message, e);
				return false;
			}
			if (!ExecuteUpdate(DatabaseTableName, columnValues, currentDatabase.DatabaseID))
			{
				logger.Error("Failed to update database with ID " + currentDatabase.DatabaseID);
				return false;
			}
			return true;
		}
		logger.Error("No current database to update.");
		return false;
	}

	/// <summary>
	/// Creates the database file and its schema from the specified resource script.
	/// </summary>
	/// <returns><c>true</c>, if the database was created, <c>false</c> otherwise.</returns>
	public virtual bool CreateDatabase(string path, string sqlRes, IDatabase database)
	{
		// Steps: load the script resource, require an existing directory and a file that does not
		// exist yet, create the empty file, connect, run the whole script as one command, write
		// the version, insert the database row (which becomes current), and close. An existing
		// file makes the method return false without touching that file.
		Stream stream = GetStream(sqlRes, logger);
		if (stream == null)
		{
			logger.Error("Unable to create database, resource " + sqlRes + " not found.");
			return false;
		}

		// For a bare file name, GetDirectoryName gives an empty string, Directory.Exists returns
		// false, and the method fails.
		if (Directory.Exists(Path.GetDirectoryName(path)))
		{
			if (!File.Exists(path))
			{
				try
				{
					// Creates an empty file and closes the handle at once, so the connection opens
					// an existing path.
					File.Create(path).Close();
				}
				catch (UnauthorizedAccessException e)
				{
					logger.FatalError(e.Message, e);
					return false;
				}

				SetConnection();
				StreamReader reader = new StreamReader(stream);
				string sql = reader.ReadToEnd();
				reader.Close();

				// A script made only of create statements changes no rows, so 0 marks success; an
				// error gives -1, and a script that also inserts rows gives a nonzero count.
				if (ExecuteNonQuery(sql) == 0)
				{
					if (!InsertVersion())
					{
						CloseConnection();
						logger.Error("Writing the database version failed.");
						return false;
					}
					if (!InsertDatabase(database))
					{
						CloseConnection();
						logger.Error("Inserting the database failed.");
						return false;
					}
					CloseConnection();
					return true;
				}
				CloseConnection();
				return false;
			}
		}
		// Reached when the directory is missing or the file already exists; if no connection was
		// ever set, CloseConnection only logs a warning.
		CloseConnection();
		return false;
	}
	#endregion
}
