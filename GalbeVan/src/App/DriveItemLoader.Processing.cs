/*
 * Turns the communication data gathered from a drive into saved package documents and supplies
 * data-point lists read from the drive's data source. ProcessCommunications takes one of two
 * paths: the micro handlers if any exist, otherwise the Mondeo communication object. It runs on
 * its own thread, started by StartProcessing, which also turns on the same flag that
 * LoggingSuppressed exposes and that the private WriteLog checks. The Get...Entries and
 * GetTertiaryItems methods share one pattern: only for Snap communication, they return a filled
 * field or start a BackgroundWorker and return the field's current value. LoadEntriesFromTable and
 * ReadEntryAt turn table rows into DataPoint objects, and ReadEntryAt follows link rows across
 * tables.
 */
namespace App
{
    using CommUtils;
    using Communication;
    using DataLogger;
    using GalbeVan;
    using EMI;
    using FileHandler;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Threading;

    public partial class DriveItemLoader
    {
        /// <summary>
        /// Any exception ends the run, and it is logged only when Debug is set. That log call goes
        /// straight to Logger, so it is not affected by the suppression flag.
        /// </summary>
        public void ProcessCommunications()
        {
            try
            {
                List<TableArchive> pendingHandlers;
                PackageDocument microPackage;
                RENLATORIdentification microIdentification;
                bool createApplication, createSystemSoftware;
                PackageDocument mondeoPackage;
                RENLATORIdentification mondeoIdentification;
                // The micro path takes priority: the Mondeo branch runs only when there are no
                // micro handlers.
                if (MicroCommunicationHandlers.Count > 0)
                {
                    pendingHandlers = new List<TableArchive>();
                    // Handlers that already carry a package are saved as they are. Only handlers
                    // without one go on to be built into a new combined package.
                    foreach (TableArchive handler in MicroCommunicationHandlers)
                    {
                        if (handler.Package != null)
                        {
                            RenlatorFileCache.SavePackage(handler.Package);
                        }
                        else
                        {
                            pendingHandlers.Add(handler);
                        }
                    }
                    if (pendingHandlers.Count > 0)
                    {
                        // One identification and one package are shared by every pending handler,
                        // so each module type adds its own identification fields to the same
                        // object.
                        microPackage = new PackageDocument();
                        microIdentification = new RENLATORIdentification();
                        microIdentification.MCode = drive.CommunicationSettings.DeviceInfo.MCode;
                        microIdentification.DeviceType = new ushort?(drive.CommunicationSettings.DeviceInfo.DeviceType);
                        microPackage.RENLATORFile = new RENLATOR(microIdentification);
                        foreach (TableArchive pending in pendingHandlers)
                        {
                            // A handler with no cached files adds neither a module folder nor
                            // files to the package.
                            if (pending.CachedFiles.Count > 0)
                            {
                                MicroModuleType moduleType = pending.Module;
                                switch (moduleType)
                                {
                                    case MicroModuleType.APP:
                                        // If the version info for a module is missing, continue
                                        // skips the rest of this handler. Its folder and files
                                        // then stay out of the package, while other handlers still
                                        // go in.
                                        if ((drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.MicroAppId == null) || (drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.ApplicationId == string.Empty) || (drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.ApplicationRevision == string.Empty))
                                        {
                                            continue;
                                        }
                                        microIdentification.MicroAppId = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.MicroAppId;
                                        microIdentification.ApplicationID = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.ApplicationId;
                                        microIdentification.ApplicationRevision = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.ApplicationRevision;
                                        break;

                                    case MicroModuleType.APIS:
                                        if ((drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.ApisSwId == string.Empty) || (drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.ApisSwVersion == string.Empty))
                                        {
                                            continue;
                                        }
                                        microIdentification.APISWID = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.ApisSwId;
                                        microIdentification.APISWVersion = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.ApisSwVersion;
                                        break;

                                    case MicroModuleType.FB:
                                        if ((drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb1 == string.Empty) || (drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb2 == string.Empty) || (drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb3 == string.Empty) || (drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb4 == string.Empty) || (drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb5 == string.Empty))
                                        {
                                            continue;
                                        }
                                        microIdentification.FB1 = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb1;
                                        microIdentification.FB2 = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb2;
                                        microIdentification.FB3 = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb3;
                                        microIdentification.FB4 = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb4;
                                        microIdentification.FB5 = drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Fb5;
                                        break;
                                }
                                // A module type not matched by the switch still reaches this point
                                // and adds its folder and files without adding identification
                                // fields. Folder names are the base address as text, so a
                                // BaseAddress of 3 gives folder "3", and each file is keyed by its
                                // ID text.
                                microPackage.RENLATORFile.IdentificationInfo.ModuleFolderList.Add(new ModuleFolderPair(pending.Module, pending.BaseAddress.ToString()));
                                foreach (FileSession session in pending.CachedFiles.Values)
                                {
                                    microPackage.RENLATORFile.AddFile(pending.BaseAddress.ToString(), session.File.ID.ToString(), session.File);
                                }
                            }
                        }
                        // The combined package is saved only if at least one file was added. If
                        // every pending handler was skipped, nothing is written.
                        if (microPackage.RENLATORFile.FileCount > 0)
                        {
                            RenlatorFileCache.SavePackage(microPackage);
                        }
                    }
                }
                else if (MondeoCom != null)
                {
                    createApplication = false;
                    createSystemSoftware = false;
                    // A Mondeo communication that already has a package is saved directly. A
                    // missing package marks that kind as one to create.
                    if (MondeoCom.ApplicationFileCommunication != null)
                    {
                        RenlatorFileCache.SavePackage(MondeoCom.ApplicationFileCommunication);
                    }
                    else
                    {
                        createApplication = true;
                    }
                    if (MondeoCom.SystemSWFileCommunication != null)
                    {
                        RenlatorFileCache.SavePackage(MondeoCom.SystemSWFileCommunication);
                    }
                    else
                    {
                        createSystemSoftware = true;
                    }
                    // When both packages already exist, no new package is built.
                    if (createApplication || createSystemSoftware)
                    {
                        mondeoPackage = new PackageDocument();
                        mondeoIdentification = new RENLATORIdentification();
                        mondeoIdentification.MCode = drive.CommunicationSettings.DeviceInfo.MCode;
                        mondeoIdentification.DeviceType = new ushort?(drive.CommunicationSettings.DeviceInfo.DeviceType);
                        if (createApplication)
                        {
                            mondeoIdentification.DefineVDB = drive.CommunicationSettings.DeviceInfo.MondeoVersionInfos.DefineVDB;
                            // Without a DefineVDB value the application package is dropped. Its
                            // identification field simply stays null.
                            if (mondeoIdentification.DefineVDB == null)
                            {
                                createApplication = false;
                            }
                        }
                        if (createSystemSoftware)
                        {
                            mondeoIdentification.UUID = drive.CommunicationSettings.DeviceInfo.MondeoVersionInfos.Uuid;
                            mondeoIdentification.SWPackageID = drive.CommunicationSettings.DeviceInfo.MondeoVersionInfos.SwPackageId;
                            mondeoIdentification.SWPackageVersion = drive.CommunicationSettings.DeviceInfo.MondeoVersionInfos.SwPackageVersion;
                            // The system software package is dropped only when both the package ID
                            // and the version are empty. If just one of them is empty, it is still
                            // created.
                            if ((mondeoIdentification.SWPackageID == string.Empty) && (mondeoIdentification.SWPackageVersion == string.Empty))
                            {
                                createSystemSoftware = false;
                            }
                        }
                        mondeoPackage.RENLATORFile = new RENLATOR(mondeoIdentification);
                        // All cached files go into the package whichever kinds are being created.
                        // The outer key becomes the folder name as text, and the inner key is used
                        // as the file key.
                        foreach (ushort folder in MondeoCom.CachedFiles.Keys)
                        {
                            foreach (string fileKey in MondeoCom.CachedFiles[folder].Keys)
                            {
                                mondeoPackage.RENLATORFile.AddFile(folder.ToString(), fileKey, MondeoCom.CachedFiles[folder][fileKey].File);
                            }
                        }
                        // Saving needs at least one kind still to be created and at least one
                        // file.
                        if ((createApplication || createSystemSoftware) && (mondeoPackage.RENLATORFile.FileCount > 0))
                        {
                            RenlatorFileCache.SavePackage(mondeoPackage);
                        }
                        // These assignments happen even when the package was not saved because it
                        // had no files. When both flags are true, the same package object is
                        // stored as both the application and the system software package.
                        if (createApplication)
                        {
                            MondeoCom.ApplicationFileCommunication = mondeoPackage;
                        }
                        if (createSystemSoftware)
                        {
                            MondeoCom.SystemSWFileCommunication = mondeoPackage;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (Debug)
                {
                    Logger.WriteLog(new LogEntry("An exception occoured while generating Micro RENLATOR file\r\nException Message: " + exception.Message, LogEntry.LogLevel.Error));
                }
            }
        }

        /// <summary>
        /// Setting cancelled to true makes LoggingSuppressed report true, and from then on WriteLog
        /// drops its entries. The new thread is a foreground thread by default, so the process
        /// stays alive until ProcessCommunications returns. The poll timer is disposed right after
        /// the thread starts and is not waited on.
        /// </summary>
        public void StartProcessing()
        {
            cancelled = true;
            Thread processingThread = new Thread(new ThreadStart(this.ProcessCommunications));
            processingThread.Start();
            if (pollTimer != null)
            {
                pollTimer.Dispose();
            }
        }

        /// <summary>
        /// Reads and writes the same flag that StartProcessing sets, so callers can turn WriteLog
        /// output back on or off.
        /// </summary>
        public bool LoggingSuppressed
        {
            get
            {
                return cancelled;
            }
            set
            {
                cancelled = value;
            }
        }

        /// <summary>
        /// Entries are dropped when the flag is true. Otherwise they are passed to the shared
        /// Logger.
        /// </summary>
        private void WriteLog(LogEntry entry)
        {
            if (!cancelled)
            {
                Logger.WriteLog(entry);
            }
        }

        /// <summary>
        /// Each call returns a new channel that uses this loader's shared protocol object.
        /// </summary>
        public SessionChannel CreateChannel(byte channelId)
        {
            return new SessionChannel(channelId, protocol);
        }

        /// <summary>
        /// Returns null for any communication type other than Snap. A non-null filteredEntries
        /// field is returned as it is, so the list is loaded at most once while the field stays
        /// set.
        /// </summary>
        internal SortedList<string, DataPoint> GetPrimaryEntries()
        {
            if (drive.CommunicationSettings.CommunicationType != CommType.Snap)
            {
                return null;
            }
            if (filteredEntries != null)
            {
                return filteredEntries;
            }
            // While the worker is still busy, the call returns null instead of starting a second
            // load.
            if (primaryWorker != null)
            {
                if (primaryWorker.IsBusy)
                {
                    return null;
                }
                primaryWorker = null;
            }
            // The worker runs LoadFilteredEntries in the background and gets this loader as its
            // argument. The method then returns whatever filteredEntries holds right now, which is
            // null unless it was set in the meantime, so a caller that gets null must call again
            // later.
            primaryWorker = new BackgroundWorker();
            primaryWorker.DoWork += new DoWorkEventHandler(this.LoadFilteredEntries);
            primaryWorker.RunWorkerAsync(this);
            return filteredEntries;
        }

        /// <summary>
        /// Works the same way as GetPrimaryEntries, but uses groupedEntries, secondaryWorker and
        /// LoadGroupedEntries. It returns null for non-Snap communication or while a load is
        /// running.
        /// </summary>
        internal SortedList<string, DataPoint> GetSecondaryEntries()
        {
            if (drive.CommunicationSettings.CommunicationType != CommType.Snap)
            {
                return null;
            }
            if (groupedEntries != null)
            {
                return groupedEntries;
            }
            if (secondaryWorker != null)
            {
                if (secondaryWorker.IsBusy)
                {
                    return null;
                }
                secondaryWorker = null;
            }
            secondaryWorker = new BackgroundWorker();
            secondaryWorker.DoWork += new DoWorkEventHandler(this.LoadGroupedEntries);
            secondaryWorker.RunWorkerAsync(this);
            return groupedEntries;
        }

        private List<DataPoint> LoadEntriesFromTable(int module, int table)
        {
            List<DataPoint> entries = new List<DataPoint>();
            DataTable rows = dataSource.GetItems(module, table, drive.CommunicationSettings.UseCache, Guid.NewGuid());
            if (rows != null)
            {
                int index = 0;
                // Rows are taken one at a time, so every row of the table is read.
                while (index < rows.Rows.Count)
                {
                    // ReadEntryAt takes one-based row numbers, so index 0 reads row 1, which is
                    // Rows[0].
                    DataPoint entry = this.ReadEntryAt(module, table, index + 1);
                    if ((entry != null) && (!entry.Label2.StartsWith("@ASPECTID") && (!entry.Label2.StartsWith("ASPECTID") && typeConverter.IsSupportedType((int) entry.Type))))
                    {
                        entries.Add(entry);
                    }
                    index += 1;
                }
            }
            return entries;
        }

        /// <summary>
        /// The row must be between 1 and the table's row count, or the Rows indexer throws. The
        /// parse calls throw when a cell is not numeric.
        /// </summary>
        private DataPoint ReadEntryAt(int module, int table, int row)
        {
            DataTable rows = dataSource.GetItems(module, table, drive.CommunicationSettings.UseCache, Guid.NewGuid());
            if (rows != null)
            {
                DataPoint entry;
                // Tables 2 and 0x65 hold the variable rows themselves. The name, type and address
                // come from the DVSNAME, TYPE and DVSADDR columns, and the entry records the
                // module, table and row it came from.
                if ((table == 2) || (table == 0x65))
                {
                    entry = new Variable();
                    entry.Label2 = rows.Rows[row - 1]["DVSNAME"].ToString();
                    entry.Type = short.Parse(rows.Rows[row - 1]["TYPE"].ToString());
                    entry.Address = uint.Parse(rows.Rows[row - 1]["DVSADDR"].ToString());
                    entry.Module = module;
                    entry.Table = table;
                    entry.Row = row;
                    return entry;
                }
                // Any other table is read as a link row that points to another location.
                int controllerId = int.Parse(rows.Rows[row - 1]["CONTROLLERID"].ToString());
                int characteristicId = int.Parse(rows.Rows[row - 1]["CHRID"].ToString());
                int linkedRow = int.Parse(rows.Rows[row - 1]["ROW"].ToString());
                // The link is followed only when all three values are non-zero, and they are used
                // as module, table and row in the next call. For example, CONTROLLERID 5, CHRID 2
                // and ROW 7 read row 7 of module 5, table 2 as a Variable. If any of the three is
                // zero, the result is null.
                if ((((controllerId != 0) && (characteristicId != 0)) && (linkedRow != 0)))
                {
                    return this.ReadEntryAt(controllerId, characteristicId, linkedRow);
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing unless the communication type is Snap.
        /// </summary>
        public void PreloadTables()
        {
            if (drive.CommunicationSettings.CommunicationType != CommType.Snap)
            {
                return;
            }
            int[] tables = new int[] { 8, 0x19 };
            int[] modules = new int[] { 
                0x13, 0x15, 0x16, 20, 0x18, 30, 0x1a, 0x1b, 0x1d, 0x2d, 
                0x2e, 0x2f, 0x30 };
            // Makes one GetItems call for each of the 13 modules and each of the 2 tables, 26
            // calls in all. The returned tables are not used here.
            foreach (int module in modules)
            {
                foreach (int table in tables)
                {
                    try
                    {
                        DataTable loaded = dataSource.GetItems(module, table, drive.CommunicationSettings.UseCache, Guid.NewGuid());
                    }
                    catch (Exception exception)
                    {
                        // A failure on one module and table pair is logged, and the loop goes on
                        // with the next pair. This call goes straight to Logger, so it is not
                        // affected by the suppression flag.
                        Logger.WriteLog(new LogEntry(string.Format(StringResources.ReadString(4698), module, table, exception), LogEntry.LogLevel.Error));
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same lazy-load pattern as the entry getters, using pendingMessages,
        /// monitorWorker and LoadRecords. It gives null for non-Snap communication or while the
        /// worker is busy, and otherwise gives the field's current value, which may still be null
        /// right after the load starts.
        /// </summary>
        internal List<TableItem> GetTertiaryItems()
        {
            if (drive.CommunicationSettings.CommunicationType != CommType.Snap)
            {
                return null;
            }
            if (pendingMessages != null)
            {
                return pendingMessages;
            }
            if (monitorWorker != null)
            {
                if (monitorWorker.IsBusy)
                {
                    return null;
                }
                monitorWorker = null;
            }
            monitorWorker = new BackgroundWorker();
            monitorWorker.DoWork += new DoWorkEventHandler(this.LoadRecords);
            monitorWorker.RunWorkerAsync(this);
            return pendingMessages;
        }
    }
}
