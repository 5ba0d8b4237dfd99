/*
 * Opens a user-chosen file as one or more drive tabs in the main window, and uses the lowercased
 * file extension to decide how to read it. The file is first checked for existence and added to
 * the recent-file list. If it parses as XML, its target information is read from a file stream up
 * front; otherwise it is opened as a zipped archive through a DCTFileProvider. A lazily built
 * extension table yields a case number, and each case builds a Drive, fills in its file properties
 * and target info, adds a tab, and hands the data to the matching window method. Every failure,
 * including a missing file or an unrecognised extension, is logged and turned into a null result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using GalbeVan;
using GalbeVan.DriveProperties;
using FileHandler.Archive;
using FileHandler.DCTArchiveFile;

namespace App.Drives
{
    public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget, IComponentConnector
    {
        /// <summary>
        /// Returns the Drive whose tab was opened. It returns null when target info cannot be read,
        /// when any exception occurs, and always for the exported-archive case, even after tabs
        /// were added there. A null result therefore does not always mean nothing was opened.
        /// </summary>
        public Drive OpenDriveFile(string filePath)
        {
            // Holds the XML file stream opened up front. It stays open through the switch so the
            // monitoring case can pass it on, and the outer finally disposes it on every exit
            // path.
            Stream stream = null;
            try
            {
                if (!File.Exists(filePath))
                {
                    // Thrown only to reach the catch at the end, which logs it together with the
                    // path; the caller gets null, not an exception.
                    throw new Exception(StringPool.ReadString(32777));
                }
                // Added before the extension is checked, so a file with an unrecognised extension
                // or unreadable content still enters the recent-file list.
                this.recentFileManager.AddRecentFile(filePath);
                string extension = Path.GetExtension(filePath);
                // Chooses between the two read paths used by most cases: XML files are read
                // directly as streams, and anything else is treated as an archive opened through
                // the provider.
                bool isXml = this.IsValidXml(filePath);
                TargetInfo targetInfo = null;
                // Lowercased with a culture built from pooled values rather than the current
                // thread culture, so the dictionary lookup below does not follow the user's
                // locale.
                string lowerExtension = extension.ToLower(new CultureInfo(StringPool.ReadString(23085), ConstantPool.ReadInt32(6248) != 0));
                if (isXml)
                {
                    try
                    {
                        // Only the monitoring case passes this stream on; the other XML branches
                        // open the file a second time.
                        stream = new FileStream(filePath, (FileMode)ConstantPool.ReadInt32(6252), (FileAccess)ConstantPool.ReadInt32(6256));
                        // A false result ends the open with null and nothing logged; the outer
                        // finally still disposes the stream.
                        if (!this.ReadTargetInfo(stream, out targetInfo))
                        {
                            return null;
                        }
                    }
                    catch (Exception readError)
                    {
                        // A read error is rethrown to the outer handler unless the extension
                        // equals this one string, which is also a key of the lookup table. For
                        // that extension the open continues with targetInfo still null.
                        if (lowerExtension != StringPool.ReadString(11590))
                        {
                            throw readError;
                        }
                    }
                }
                // Attributes are read once and copied onto each single-file drive; the drives
                // built for exported archive entries get neither these attributes nor a file path.
                FileAttributes attributes = File.GetAttributes(filePath);
                // Only the cases that call OpenFile use the provider. Cases 5, 6 and 7 call it
                // even when the file is XML.
                DCTFileProvider provider = new DCTFileProvider(new ZipArchiveProvider(this.archiveSource), this.archiveSource);
                string lookupKey;
                if ((lookupKey = lowerExtension) != null)
                {
                    // Built on first use and kept in the shared LookupTables field, so later calls
                    // reuse it. It maps eight extensions to pooled numbers that select a case
                    // below, with 6 and 7 sharing one branch.
                    if (LookupTables.NameLookup == null)
                    {
                        LookupTables.NameLookup = new Dictionary<string, int>(ConstantPool.ReadInt32(6260))
                        {
                            { StringPool.ReadString(32808), ConstantPool.ReadInt32(6264) },
                            { StringPool.ReadString(32817), ConstantPool.ReadInt32(6268) },
                            { StringPool.ReadString(11590), ConstantPool.ReadInt32(6272) },
                            { StringPool.ReadString(11101), ConstantPool.ReadInt32(6276) },
                            { StringPool.ReadString(32826), ConstantPool.ReadInt32(6280) },
                            { StringPool.ReadString(32835), ConstantPool.ReadInt32(6284) },
                            { StringPool.ReadString(32844), ConstantPool.ReadInt32(6288) },
                            { StringPool.ReadString(32853), ConstantPool.ReadInt32(6292) }
                        };
                    }
                    int fileKind;
                    // An extension missing from the table, or one whose number matches no case,
                    // leaves the switch and reaches the exception after these blocks.
                    if (LookupTables.NameLookup.TryGetValue(lookupKey, out fileKind))
                    {
                        switch (fileKind)
                        {
                            case 0:
                                // Starts as the outer XML stream, which is null on the archive
                                // path. Each branch below replaces it, and the finally disposes
                                // whichever stream it holds at the end.
                                Stream parameterStream = stream;
                                Drive parameterDrive;
                                try
                                {
                                    if (!isXml)
                                    {
                                        // On the archive path, the parameter entry is loaded into
                                        // memory and target info is taken from that entry rather
                                        // than from the file itself.
                                        DCTFileVersion0 parameterArchive = provider.OpenFile(filePath);
                                        parameterDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6296), parameterArchive);
                                        parameterStream = new MemoryStream(parameterArchive.ParameterFile.Content);
                                        if (!this.ReadTargetInfo(parameterStream, out targetInfo))
                                        {
                                            // Returns with the Drive already built but no tab
                                            // added; the finally disposes the memory stream.
                                            return null;
                                        }
                                        parameterDrive.CommunicationSettings.TargetInfo = targetInfo;
                                    }
                                    else
                                    {
                                        // On the XML path a fresh stream positioned at the start
                                        // of the file is opened, while the target info read
                                        // earlier from the outer stream is reused.
                                        parameterStream = new FileStream(filePath, (FileMode)ConstantPool.ReadInt32(6300), (FileAccess)ConstantPool.ReadInt32(6304));
                                        parameterDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6308));
                                        parameterDrive.CommunicationSettings.TargetInfo = targetInfo;
                                    }
                                    parameterDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6312);
                                    parameterDrive.DriveProperties.Attributes = attributes;
                                    parameterDrive.DriveProperties.FilePath = filePath;
                                    parameterDrive.DriveName = this.GetBaseFileName(filePath);
                                    // The Drive is added as a tab first, and its window is then
                                    // looked up in driveWindows.Windows using the Drive itself as
                                    // the key.
                                    AddDriveTab(parameterDrive);
                                    // The finally disposes the stream as soon as this call
                                    // returns, so OpenParameters has to be done with it by then;
                                    // the returned window is not kept.
                                    MainWindow4 parameterWindow = this.driveWindows.Windows[parameterDrive].OpenParameters(parameterDrive, parameterStream);
                                }
                                finally
                                {
                                    if (parameterStream != null)
                                    {
                                        parameterStream.Dispose();
                                    }
                                }
                                return parameterDrive;
                            case 1:
                                // Same stream handling as the parameter case, but the content
                                // comes from the archive's user-set entry and is still shown
                                // through OpenParameters.
                                Stream userSetStream = stream;
                                Drive userSetDrive;
                                try
                                {
                                    if (!isXml)
                                    {
                                        DCTFileVersion0 userSetArchive = provider.OpenFile(filePath);
                                        userSetDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6316), userSetArchive);
                                        userSetStream = new MemoryStream(userSetArchive.UserSetFile.Content);
                                        if (!this.ReadTargetInfo(userSetStream, out targetInfo))
                                        {
                                            return null;
                                        }
                                        userSetDrive.CommunicationSettings.TargetInfo = targetInfo;
                                    }
                                    else
                                    {
                                        userSetStream = new FileStream(filePath, (FileMode)ConstantPool.ReadInt32(6320), (FileAccess)ConstantPool.ReadInt32(6324));
                                        userSetDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6328));
                                        userSetDrive.CommunicationSettings.TargetInfo = targetInfo;
                                    }
                                    // Unlike the parameter case, the user-set drive has its item
                                    // group cleared to null before its properties are filled in.
                                    userSetDrive.SetItemGroup(null);
                                    userSetDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6332);
                                    userSetDrive.DriveProperties.Attributes = attributes;
                                    userSetDrive.DriveProperties.FilePath = filePath;
                                    userSetDrive.DriveName = this.GetBaseFileName(filePath);
                                    AddDriveTab(userSetDrive);
                                    MainWindow4 userSetWindow = this.driveWindows.Windows[userSetDrive].OpenParameters(userSetDrive, userSetStream);
                                }
                                finally
                                {
                                    if (userSetStream != null)
                                    {
                                        userSetStream.Dispose();
                                    }
                                }
                                return userSetDrive;
                            case 2:
                                // Stays null on the XML path, and that null later decides whether
                                // the monitoring window gets the archive or the outer stream.
                                DCTFileVersion0 monitoringArchive = null;
                                Drive monitoringDrive;
                                if (!isXml)
                                {
                                    monitoringArchive = provider.OpenFile(filePath);
                                    monitoringDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6336), monitoringArchive);
                                    // An archive without a monitoring entry is still opened, but
                                    // its drive gets no target info from it.
                                    if (monitoringArchive.MonitoringFile != null)
                                    {
                                        if (!this.ReadTargetInfo(new MemoryStream(monitoringArchive.MonitoringFile.Content), out targetInfo))
                                        {
                                            return null;
                                        }
                                        monitoringDrive.CommunicationSettings.TargetInfo = targetInfo;
                                    }
                                }
                                else
                                {
                                    // On the XML path the target info comes from the earlier outer
                                    // read, and the outer stream itself is handed on below.
                                    monitoringDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6340));
                                    monitoringDrive.CommunicationSettings.TargetInfo = targetInfo;
                                }
                                monitoringDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6344);
                                monitoringDrive.DriveProperties.Attributes = attributes;
                                monitoringDrive.DriveProperties.FilePath = filePath;
                                monitoringDrive.DriveName = this.GetBaseFileName(filePath);
                                AddDriveTab(monitoringDrive);
                                if (monitoringArchive != null)
                                {
                                    this.driveWindows.Windows[monitoringDrive].OpenMonitoring(monitoringDrive, monitoringArchive);
                                }
                                else
                                {
                                    // The outer stream has already been read once by
                                    // ReadTargetInfo and is passed as it is. The outer finally
                                    // disposes it when this method returns.
                                    this.driveWindows.Windows[monitoringDrive].OpenMonitoringStream(monitoringDrive, stream);
                                }
                                return monitoringDrive;
                            case 3:
                                // Ignores isXml and the outer stream: target info is read straight
                                // from the path using a pooled flag, and the data log window is
                                // later given the path as well.
                                if (!this.ReadTargetInfoFromFile(filePath, out targetInfo, ConstantPool.ReadInt32(6348) != 0))
                                {
                                    return null;
                                }
                                else
                                {
                                    Drive dataLogDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6352));
                                    dataLogDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6356);
                                    dataLogDrive.DriveProperties.Attributes = attributes;
                                    dataLogDrive.DriveProperties.FilePath = filePath;
                                    dataLogDrive.DriveName = this.GetBaseFileName(filePath);
                                    dataLogDrive.CommunicationSettings.TargetInfo = targetInfo;
                                    AddDriveTab(dataLogDrive);
                                    this.driveWindows.Windows[dataLogDrive].OpenDataLog(dataLogDrive, filePath);
                                    return dataLogDrive;
                                }
                            case 4:
                                // Same stream pattern as the parameter case, reading the archive's
                                // fault entry. Here target info is assigned once after both
                                // branches, so the XML path uses the value from the outer read.
                                Stream faultStream = stream;
                                Drive faultDrive;
                                try
                                {
                                    if (!isXml)
                                    {
                                        DCTFileVersion0 faultArchive = provider.OpenFile(filePath);
                                        faultDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6360), faultArchive);
                                        faultStream = new MemoryStream(faultArchive.FaultFile.Content);
                                        if (!this.ReadTargetInfo(faultStream, out targetInfo))
                                        {
                                            return null;
                                        }
                                    }
                                    else
                                    {
                                        faultStream = new FileStream(filePath, (FileMode)ConstantPool.ReadInt32(6364), (FileAccess)ConstantPool.ReadInt32(6368));
                                        faultDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6372));
                                    }
                                    faultDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6376);
                                    faultDrive.DriveProperties.Attributes = attributes;
                                    faultDrive.DriveProperties.FilePath = filePath;
                                    faultDrive.DriveName = this.GetBaseFileName(filePath);
                                    faultDrive.CommunicationSettings.TargetInfo = targetInfo;
                                    AddDriveTab(faultDrive);
                                    FaultTreeWindow faultWindow = this.driveWindows.Windows[faultDrive].OpenFaultLog(faultDrive, faultStream);
                                }
                                finally
                                {
                                    if (faultStream != null)
                                    {
                                        faultStream.Dispose();
                                    }
                                }
                                return faultDrive;
                            case 5:
                                // Always opens the file as an archive, whatever isXml says. The
                                // trend window then receives the path rather than the archive
                                // content.
                                DCTFileVersion0 trendArchive = provider.OpenFile(filePath);
                                Drive trendDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6380), trendArchive);
                                trendDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6384);
                                trendDrive.DriveProperties.Attributes = attributes;
                                trendDrive.DriveProperties.FilePath = filePath;
                                trendDrive.DriveName = this.GetBaseFileName(filePath);
                                AddDriveTab(trendDrive);
                                this.driveWindows.Windows[trendDrive].OpenTrendFile(trendDrive, filePath);
                                return trendDrive;
                            case 6:
                            case 7:
                                // An exported archive can hold several datalogger entries plus
                                // optional fault and parameter entries. Each entry that is found
                                // gets its own tab, and the case then returns null.
                                DCTFileVersion0 exportedArchive = provider.OpenFile(filePath);
                                if (exportedArchive != null)
                                {
                                    // Indices start at a pooled value and advance by a pooled
                                    // step; the loop stops at the first index for which
                                    // GetDataloggerFile returns null.
                                    for (uint index = (uint)ConstantPool.ReadInt32(6388); index < (uint)((int)index + ConstantPool.ReadInt32(6404)); index += (uint)ConstantPool.ReadInt32(6400))
                                    {
                                        byte[] dataloggerContent = exportedArchive.GetDataloggerFile(index);
                                        if (dataloggerContent == null)
                                        {
                                            break;
                                        }
                                        Drive dataloggerDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6392), exportedArchive);
                                        dataloggerDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6396);
                                        // Each tab name is a translated label, a separator string
                                        // and the entry index, so the index is what tells the
                                        // entries apart.
                                        dataloggerDrive.DriveName = string.Concat(AppSettings.MessageCatalog.Translate(StringPool.ReadString(32232)), StringPool.ReadString(5255), index.ToString());
                                        AddDriveTab(dataloggerDrive);
                                        // OpenTrendFile takes a path, so the entry bytes are
                                        // written to a temporary file first and the file is
                                        // deleted once the call returns.
                                        string tempFile = Path.GetTempFileName();
                                        FileContentReader.WriteFile(tempFile, dataloggerContent);
                                        this.driveWindows.Windows[dataloggerDrive].OpenTrendFile(dataloggerDrive, tempFile);
                                        File.Delete(tempFile);
                                    }
                                    // A fault entry whose target info cannot be read is skipped
                                    // without a tab, and the open moves on to the parameter entry
                                    // instead of returning null as case 4 would.
                                    if (exportedArchive.FaultFile != null)
                                    {
                                        Stream faultLogStream = null;
                                        try
                                        {
                                            faultLogStream = new MemoryStream(exportedArchive.FaultFile.Content);
                                            if (this.ReadTargetInfo(faultLogStream, out targetInfo))
                                            {
                                                Drive faultLogDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6408), exportedArchive);
                                                faultLogDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6412);
                                                faultLogDrive.DriveName = AppSettings.MessageCatalog.Translate(StringPool.ReadString(32862));
                                                faultLogDrive.CommunicationSettings.TargetInfo = targetInfo;
                                                AddDriveTab(faultLogDrive);
                                                FaultTreeWindow faultLogWindow = this.driveWindows.Windows[faultLogDrive].OpenFaultLog(faultLogDrive, faultLogStream);
                                            }
                                        }
                                        finally
                                        {
                                            if (faultLogStream != null)
                                            {
                                                faultLogStream.Dispose();
                                            }
                                        }
                                    }
                                    // Handled like the fault entry above: skipped when unreadable.
                                    // This read overwrites targetInfo, so each drive keeps only
                                    // the value assigned to it.
                                    if (exportedArchive.ParameterFile != null)
                                    {
                                        Stream exportParameterStream = null;
                                        try
                                        {
                                            exportParameterStream = new MemoryStream(exportedArchive.ParameterFile.Content);
                                            if (this.ReadTargetInfo(exportParameterStream, out targetInfo))
                                            {
                                                Drive exportDrive = new Drive((DriveKind)ConstantPool.ReadInt32(6416), exportedArchive);
                                                exportDrive.DriveProperties.TypeOfFile = (FileType)ConstantPool.ReadInt32(6420);
                                                exportDrive.DriveName = AppSettings.MessageCatalog.Translate(StringPool.ReadString(32899));
                                                exportDrive.CommunicationSettings.TargetInfo = targetInfo;
                                                AddDriveTab(exportDrive);
                                                MainWindow4 exportWindow = this.driveWindows.Windows[exportDrive].OpenParameters(exportDrive, exportParameterStream);
                                            }
                                        }
                                        finally
                                        {
                                            if (exportParameterStream != null)
                                            {
                                                exportParameterStream.Dispose();
                                            }
                                        }
                                    }
                                }
                                // Reached whether or not any tab was added, and also when OpenFile
                                // returned null.
                                return null;
                        }
                    }
                }
                // The message is the lowercased extension followed by a pooled string. The catch
                // below logs it, so an unknown extension yields null, not an exception.
                throw new Exception(string.Concat(extension.ToLower(new CultureInfo(StringPool.ReadString(23085), ConstantPool.ReadInt32(6424) != 0)), StringPool.ReadString(32936)));
            }
            catch (Exception error)
            {
                // Every exception raised in the try ends here, including the two thrown on purpose
                // above. It is logged with the path and its message at a pooled severity, and the
                // method then falls through to return null.
                ErrorLog.ReportError(new LogEntry(string.Concat(TextHelper.PrefixText(StringPool.ReadString(32987)), filePath, TextHelper.FormatMessage(error.Message)), (LogEntry.LogSeverity)ConstantPool.ReadInt32(6428)));
            }
            finally
            {
                // Disposes the up-front XML stream on every exit path, including the early null
                // returns and the monitoring case that borrowed it.
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
            return null;
        }
    }
}
