/*
 * Part of the main window that manages the side tab strip and the drive collection, and reads
 * target information from streams or files. Tabs are created from a state value, which picks a
 * placement and a header bound by XPath into the "Strings" resource, and are later found by header
 * or by placement. Drives are filtered by the mode of their side tab, their own mode, or their
 * drive and file type, always through the shared drives and driveWindows objects. Removing a drive
 * closes it, detaches its tabs, writes a communication transcript into the log folder and
 * refreshes the comparison views of the drives that remain. The target-info readers apply the
 * device allow-list unless brand checking is switched off.
 */
#region Usings

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DCT.CommandImpl;
using GalbeVan;
using Utils.Core.Log;
using Utils.GUI.Common.MVVM;
using System.IO;
#endregion
using DCT;
using MultiMonitor;
using Utils.Core.GUI.Trending;
using Utils.GUI.Common.Controls;
using Utils.Core.GUI.Tools.ErrorReporting;
using Utils.Core.GUI.Security;
using System;
using Utils.Core.CommTest.Device;
using System.Windows.Shapes;
using System.Management;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget
    {
        #region Private Methods

        /// <summary>
        /// Matches by comparing the given tab with each drive's side tab in driveWindows. Returns
        /// null when drives is null or no drive owns the tab.
        /// </summary>
        private Drive FindDriveByTab(TabItemWithClose tab)
        {
            if (drives != null)
            {
                foreach (var drive in drives.Items)
                {
                    if (tab == driveWindows.Windows[drive].SideTab)
                        return drive;
                }
            }
            return null;
        }

        private void InitializeTabs()
        {
            try
            {
                // Idle and Checking tabs are always added, in that order; the Completed tab is
                // added only in command-line mode.
                AddTab(CheckState.Idle);

                AddTab(CheckState.Checking);

                if (AppSettings.IsCommandLineMode)
                {
                    AddTab(CheckState.Completed);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("TabItems konnten nicht angezeigt werden.\n\nDetails: " + ex.Message);
            }
        }

        private void AddTab(CheckState tabId)
        {
            // Each state maps to one placement and one XPath: Idle gives Download_Tab with
            // "gui/tabitems/downloads", Checking gives Files_Tab, Completed gives CommandLine_Tab.
            // Any other state throws before a tab is created.
            PlacedTabItem.PlacementMode placement =
                PlacedTabItem.PlacementMode.None;

            System.Windows.Data.Binding headerBinding = new System.Windows.Data.Binding();
            // FindResource throws if no "Strings" resource can be found, so the header binding
            // needs that resource in scope.
            headerBinding.Source = this.FindResource("Strings");

            switch (tabId)
            {
                case CheckState.Idle:
                    placement = PlacedTabItem.PlacementMode.Download_Tab;
                    headerBinding.XPath = "gui/tabitems/downloads";
                    break;
                case CheckState.Checking:
                    placement = PlacedTabItem.PlacementMode.Files_Tab;
                    headerBinding.XPath = "gui/tabitems/files";
                    break;
                case CheckState.Completed:
                    placement = PlacedTabItem.PlacementMode.CommandLine_Tab;
                    headerBinding.XPath =  "gui/tabitems/commandline";
                    break;
                default:
                    throw new Exception("Missing case!");
            }

            PlacedTabItem tabItem = new PlacedTabItem(placement);

            // The header is bound rather than set, so its text comes from the node that the XPath
            // selects in the Strings source.
            System.Windows.Data.BindingExpressionBase bindingExpression =
                tabItem.SetBinding(
                HeaderedContentControl.HeaderProperty, headerBinding);

            int index = SideTabs.Items.Add(tabItem);
        }

        private int FindTabIndexByHeader(string header)
        {
            // Every item is cast to TabItem, so an item of any other type ends the search with an
            // InvalidCastException. Returns the first matching index, or -1.
            for (int i = 0; i < SideTabs.Items.Count; i++)
            {
                if (((TabItem)SideTabs.Items[i]).Header.Equals(header))
                    return i;
            }
            return -1;
        }

        private int FindTabIndexByData(PlacedTabItem.PlacementMode placement)
        {
            // Items that are not PlacedTabItem are skipped; returns the index of the first tab
            // with the given placement, or -1.
            for (int i = 0; i < SideTabs.Items.Count; i++)
            {
                if (SideTabs.Items[i] is PlacedTabItem)
                {
                    if (((PlacedTabItem)SideTabs.Items[i]).Placement == placement)
                        return i;
                }
            }
            return -1;
        }

        private List<Drive> GetVersionedDrives()
        {
            List<Drive> result = new List<Drive>();

            // A drive is kept only when all three hold: its side tab is in WRITING mode, the
            // drive's Mode equals TabMode.Write, and its device info has VersionInfos.
            foreach (Drive drive in drives.Items)
            {
                if ((int)driveWindows.Windows[drive].SideTab.TabMode == (int)TemplateWindowTabModes.WRITING)
                {
                    if (drive.Mode == (int)TabMode.Write)
                    {
                        if (drive.CommunicationSettings.DeviceInfo.VersionInfos != null)
                            result.Add(drive);
                    }
                }
            }

            return result;
        }

        private List<Drive> GetSideTabDrives()
        {
            List<Drive> result = new List<Drive>();

            foreach (Drive drive in drives.Items)
            {
                // Keeps drives whose side tab is in COMMUNICATION mode; the drive's own Mode is
                // not checked here.
                if ((int)driveWindows.Windows[drive].SideTab.TabMode == (int)TemplateWindowTabModes.COMMUNICATION)
                {
                    result.Add(drive);
                }
            }

            return result;
        }

        private List<Drive> GetDrivesByFileType()
        {
            List<Drive> result = new List<Drive>();

            foreach (Drive drive in drives.Items)
            {
                // Plain File drives always qualify; Guard drives qualify only when their file type
                // is Parameterset or DynossParameterset. For example, a Guard drive holding any
                // other file type is left out.
                if ((int)drive.DriveProperties.Type == (int)DriveProperties.DriveTypes.File ||
                     ((int)drive.DriveProperties.Type == (int)DriveProperties.DriveTypes.Guard &&
                     ((int)drive.DriveProperties.TypeOfFile == (int)File.FileType.Parameterset ||
                     (int)drive.DriveProperties.TypeOfFile == (int)File.FileType.DynossParameterset)))
                {
                    result.Add(drive);
                }
            }
            return result;
        }

        private bool HasDrives()
        {
            // Returns true only when drives and drives.Items are both non-null and hold at least
            // one entry, so callers need no null checks.
            bool result = false;

            if (drives != null)
            {
                if (drives.Items != null)
                {
                    if (drives.Items.Count > 0)
                        result = true;
                }
            }

            return result;
        }

        private void RemoveDrive(Drive drive)
        {
            // The drive is closed first; the side tab is taken from its window entry before
            // RemoveDriveTab is called and before the drive leaves drives.Items.
            bool closed = drive.Close();

            SideTabs.Items.Remove(driveWindows.Windows[drive].SideTab);
            driveWindows.RemoveDriveTab(drive);
            bool removed = drives.Items.Remove(drive);
            // Any exception from writing the transcript is caught here, so removal still goes on
            // to refresh the other drives.
            try
            {
                SendDriveReport(drive);
            }
            catch (Exception ex)
            {
            }

            // Comparison views of the remaining drives reload their drive selectors after the
            // removed drive has left drives.Items.
            foreach (Drive otherDrive in drives.Items)
            {
                List<DriveComparisonView> comparisonViews = driveWindows.Windows[otherDrive].ComparisonViews;
                foreach (DriveComparisonView comparisonView in comparisonViews)
                {
                    comparisonView.LoadDriveSelector();
                }
            }
        }

        private void SendDriveReport(Drive drive)
        {
            // Drives without a DriveCommunication produce no report at all.
            if (drive.DriveCommunication != null)
            {
                // The transcript is a header line, a timestamp, the tab tooltip, then one line per
                // table row with each cell followed by "; ". For example, a row with cells A and B
                // becomes "A; B; ".
                string transcript = "------------------ Drive Comm Transcript ------------------" + System.Environment.NewLine;

                transcript += DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss") + System.Environment.NewLine;

                transcript += drive.TabTooltip + System.Environment.NewLine;

                var table = drive.DriveCommunication.GetTranscript() as System.Data.DataTable;
                if (table != null)
                {
                    foreach (System.Data.DataRow row in table.Rows)
                    {
                        foreach (System.Data.DataColumn column in table.Columns)
                        {
                            transcript = transcript + row[column].ToString() + "; ";
                        }
                        transcript += System.Environment.NewLine;
                    }
                }

                // The text is written to a temporary UTF-8 file, copied into the log directory
                // under a hashed name built from prefix, drive name, separator, a new GUID and
                // ".csv", and the temporary file is then deleted.
                var tempFile = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(tempFile, transcript, System.Text.Encoding.UTF8);

                var sourceFile = tempFile;
                var targetDirectory = AttachmentFolder.LogDirectoryPath;
                var prefix = "TranscriptFile";
                var driveName = drive.DriveName;
                var separator = "; ";
                var id = Guid.NewGuid();
                var extension = ".csv";
                AttachmentFolder.CopyFile(sourceFile, System.IO.Path.Combine(targetDirectory, FileNameHasher.Hash(prefix + driveName + separator + id + extension)));

                System.IO.File.Delete(tempFile);
            }
        }

        private bool ReadTargetInfo(Stream stream, out TargetInfo targetInfo)
        {
            bool result = false;

            ITargetInfoReader reader = new DefaultTargetReader();

            TargetInfo info = reader.Read(stream);

            // The stream is rewound right after reading, before the null check, so callers can
            // read the same stream again; this requires a seekable stream.
            stream.Position = 0;

            if (info == null)
                throw new Exception(TextHelper.Translate("SCRIPT_CANT_READ_TARGETINFO"));

            // When IgnoreBrand is off, a device missing from the allow-list logs a warning and
            // yields false, but targetInfo is still returned to the caller.
            if (!AppSettings.AppConfig.AppOptions.IgnoreBrand)
            {
                if (!DeviceScan.DeviceList.IsDeviceAllowed(info.DriveModelType, info.Brand, info.MCode, (int)info.DeviceType))
                {
                    ErrorLog.Report(new LogEntry(TextHelper.Translate("NOTIFY_WRONG_DEVICE_ADD_TO_DB"), LogEntry.LogSeverity.Warning));
                    result = false;
                }
                else
                    result = true;
            }
            else
                result = true;

            targetInfo = info;
            return result;
        }

        private bool ReadTargetInfoFromFile(string filePath, out TargetInfo targetInfo, bool wrapped)
        {
            bool result = false;

            ITargetInfoReader reader = null;

            // Unwrapped files use the default reader; wrapped files are read through an archive
            // reader. A null result throws in both cases.
            if(!wrapped)
                reader = new DefaultTargetReader();
            else
                reader = new WrappedTargetReader(new ArchiveReader(new MessageLogger()));

            TargetInfo info = reader.Read(filePath);

            if (info == null)
                throw new Exception(TextHelper.Translate("SCRIPT_CANT_READ_TARGETINFO"));

            if (!AppSettings.AppConfig.AppOptions.IgnoreBrand)
            {
                if (!DeviceScan.DeviceList.IsDeviceAllowed(info.DriveModelType, info.Brand, info.MCode, (int)info.DeviceType))
                {
                    // A device not on the allow-list is still accepted if its model is WIDEANGLE,
                    // its brand is BRAND_SEW_ONLY or its type is OTHER. For example, an unlisted
                    // device of type OTHER returns true; only when none of the three match does
                    // the method return false, and unlike the stream version it logs nothing.
                    if ((info.DriveModelType != Device.DriveModel.WIDEANGLE.ToString()) &&
                        (info.Brand != Brand.BRAND_SEW_ONLY.ToString()) &&
                        ((int)info.DeviceType != (int)Device.DeviceTypes.OTHER))
                    {
                        result = false;
                    }
                    else
                        result = true;
                }
                else
                    result = true;
            }
            else
                result = true;

            targetInfo = info;
            return result;
        }
        public bool IsValidXml(string filePath)
        {
            try
            {
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                // With no resolver, external resources referenced by the document are not fetched
                // while loading.
                document.XmlResolver = null;
                document.Load(filePath);
                return true;
            }
            catch
            {
                // Any exception from reading or parsing, including a missing file, makes the
                // method return false.
                return false;
            }
        }
        #endregion
    }
}
