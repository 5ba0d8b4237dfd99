/*
 * Lists the drives whose parameters can be compared against a source drive and prepares each
 * drive's parameter data while the window opens. The constructor first filters drives by software
 * version, where IsCompatible may ask the user through a modal dialog or throw. For each remaining
 * drive it then either starts a download through the drive's communication object or, when there
 * is none, builds a parameter payload offline from the item list. Download completion arrives
 * through OnValuesLoadedToDrive, which shares loadedDrives and the driveItems lock with
 * FillDriveList, so a row becomes ready whether the event fires before or after the list is
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using GalbeVan;
using RendaNia;
using RendaNia.UIComponents;

namespace App.Drives
{
	/// <summary>
	/// Interaction logic for CompareDriveParametersWindow.xaml
	/// </summary>
	public partial class DriveCompareWindow : Window
	{
		const int COLUMN_MIN_WIDTH = 20;

		/// <summary>
		/// Bound to the list view as its ItemsSource, and also the lock object guarding both this
		/// collection and loadedDrives.
		/// </summary>
		ObservableCollection<DriveViewModel> driveItems;
        /// <summary>
        /// Source drive; btnCompare_Click opens every comparison view from this drive's window.
        /// </summary>
        Drive mainDrive;
        /// <summary>
        /// When true, IsCompatible throws on a version mismatch with a non-TCP target instead of
        /// asking the user.
        /// </summary>
        private bool throwOnIncompatible;
        /// <summary>
        /// Drives whose ValuesLoadedToDrive event has fired; kept so FillDriveList can mark rows
        /// ready for notifications that arrived before those rows existed.
        /// </summary>
        private readonly List<Drive> loadedDrives = new List<Drive>();
        
        /// <summary>
        /// Default path: compatibility is checked, and a mismatch is settled by asking the user
        /// instead of throwing.
        /// </summary>
        public DriveCompareWindow(Drive sourceDrive,List<Drive> drives, List<Item> items)
            : this(sourceDrive,drives, items, false, false)
        {
        }

        /// <summary>
        /// Any exception raised here, including the mismatch exception from IsCompatible, is
        /// rethrown as a new Exception whose message carries the window name as a prefix; the
        /// original exception object and its stack trace are not kept.
        /// </summary>
        public DriveCompareWindow(Drive sourceDrive, List<Drive> drives, List<Item> items, bool throwOnIncompatible, bool skipCompatibilityCheck)
        {
            this.throwOnIncompatible = throwOnIncompatible;
            try
            {
                this.InitializeComponent();

                // Must follow InitializeComponent, because it writes to the named elements that
                // call creates.
                this.ApplyLocalization(AppSettings.MessageCatalog);

                this.mainDrive = sourceDrive;

                driveItems = new ObservableCollection<DriveViewModel>();

                // Bound while still empty, so the Clear and Add calls in FillDriveList show up in
                // the view.
                this.driveList.ItemsSource = driveItems;

                // Removes the matching items from the caller's own list, so the caller also sees
                // the shorter list; every buffer and payload below is built without them.
                items.RemoveAll(delegate(Item candidate)
                {
                    return (candidate.ItemID == (ushort)Xml_Version.Second_Processor_ID_ItemID);
                }); 
        
                // The cast throws if the main window is of another type; the window manager on it
                // is used to reach each drive's window below.
                MainWindow3 mainWindow = (MainWindow3)Application.Current.MainWindow;

                if (!skipCompatibilityCheck)
                {
                    // Filtering runs before any subscription or download, so a drive that is
                    // rejected here, or refused by the user, gets no event handler, buffer or row.
                    // This call can show one modal dialog per mismatching non-TCP drive.
                    drives = this.FilterCompatibleDrives(sourceDrive, drives);
                }

	            List<DriveViewModel> list = new List<DriveViewModel>();

                foreach (Drive drive in drives)
                {
                    // Get Values
                    
                    if (mainWindow.WindowManager.Windows[drive].DriveCommunicationObject != null)
                    {
                        // Connected branch: parameters come from the drive itself through its
                        // communication object.
                        MainWindow4 communicationLayer = mainWindow.WindowManager.Windows[drive].DriveCommunicationObject;
                        // Subscribed before the download starts so that completion is not missed;
                        // completions that come before FillDriveList runs are held in
                        // loadedDrives.
                        communicationLayer.ValuesLoadedToDrive += new MainWindow4.DriveEventHandler(this.OnValuesLoadedToDrive);
                        
                        if (drive.ParameterPassword.PasswordCorrect == false)
                        {
                            // Shown only while the drive's password is not accepted. The dialog is
                            // modal, and its return value is ignored; the password flag is read
                            // again afterwards instead.
                            DriveDialogWindow passwordCheckWindow = new DriveDialogWindow(drive);
                            passwordCheckWindow.Owner = Application.Current.MainWindow as MainWindow3;
                            passwordCheckWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            bool? flag = passwordCheckWindow.ShowDialog();

                            if (drive.ParameterPassword.PasswordCorrect == false)
                            {
                                // The drive is left out: it keeps the ValuesLoadedToDrive
                                // subscription but gets no buffer, no download and no row.
                                continue;
                            }
                        }

                        // Assigned to the drive before StartDownloadItems is called; the same
                        // buffer instance also goes into the row's view model.
                        DownloadBuffer downloadItems = new DownloadBuffer(items, false, true);
                        drive.DownloadItemsBuffer = downloadItems; ;
                        communicationLayer.StartDownloadItems();

	                    list.Add(new DriveViewModel(drive, downloadItems));
                    }
                    else
                    {	// There is not the device connected

						// No communication object: a parameter payload is built offline and handed
						// to the drive's session view instead of downloading.
						ParameterCopyView parameterView = mainWindow.WindowManager.Windows[drive].CommunicationSession;
						try
						{
							// The header identity is read from the source drive's TCP device
							// version info, not from the current drive. UInt16.Parse throws on
							// empty or non-numeric text and on values above 65535 (e.g. "70000").
							// The throw lands in the catch below, so this drive gets no row.
							ApplicationHeader header = new ApplicationHeader();

							//Fill the Device Info
							header.AppID = UInt16.Parse(sourceDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.AppSWID);
							header.AppVersion = UInt16.Parse(sourceDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.AppSWVersion);
							header.SystemID = UInt16.Parse(sourceDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.SystemSWID);
							header.SystemVersion = UInt16.Parse(sourceDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.SystemSWVersion);
							header.ControlType = (byte)sourceDrive.CommunicationSettings.Connection_TCPDevice.DeviceType;
							
							// Separate items
	                        ApplicationParameters applicationParameters = new ApplicationParameters(new System.Collections.Generic.List<ParameterItem>());
	                        SystemParameters systemParameters = new SystemParameters(new System.Collections.Generic.List<ParameterItem>());
							// Each item goes to at most one collection, and the application flag
							// wins when both flags are set; items with neither flag are only
							// written to the console and left out of the payload.
							foreach( Item item in items)
							{
								if (item.IsApplicationItem == true)
								{
	                                ((IParameterCollection)applicationParameters).Parameters.Add(new ParameterItem((ushort)item.ItemID, (byte)item.ItemIECType, item.ItemValue, (IParameterCollection)applicationParameters));
								}
								else if(item.IsSystemItem == true)
								{
	                                ((IParameterCollection)systemParameters).Parameters.Add(new ParameterItem((ushort)item.ItemID, (byte)item.ItemIECType, item.ItemValue, (IParameterCollection)systemParameters));
								}
								else
								{	// Undefined for TrafficPackage
									Console.WriteLine("Undefine for TrafficPackage " + item.ItemName);
								}
							}

							// The counts are read after sorting, so the header matches what the
							// payload actually holds.
							header.ApplicationParameterCount = (ushort)((IParameterCollection)applicationParameters).Parameters.Count;
							header.SystemParameterCount = (ushort)((IParameterCollection)systemParameters).Parameters.Count;

							// Unlike the connected branch, this buffer is not assigned to the
							// drive and no download is started here; the row becomes ready only if
							// ValuesLoadedToDrive reports this drive.
							DownloadBuffer downloadBuffer = new DownloadBuffer(items, false, true);
							parameterView.SetParameterSet(new ParameterPayload(header, systemParameters, applicationParameters));
	                        list.Add(new DriveViewModel(drive, downloadBuffer));
						}
						catch (Exception ex)
						{
							// Logged under the drive's name; the loop then goes on with the next
							// drive.
							ErrorLog.Write(new LogEntry(TextHelper.PrefixText("") + TextHelper.FormatMessage(ex.Message), drive.DriveName, LogEntry.LogSeverity.Error));
						}
                    }
                }
                
                // Rows are added only here, after every drive has been handled, so completions
                // that arrived earlier are picked up from loadedDrives.
                this.FillDriveList(list);
            }
            catch (Exception ex)
            {
                throw new Exception("CompareDriveParametersWindow: " + ex.Message);
            }
        }

		/// <summary>
		/// Columns are addressed by position, so reordering the columns in the XAML changes which
		/// header gets which text; only the first three columns get a header here.
		/// </summary>
		private void ApplyLocalization(LocalizationManager localizer)
		{
			this.Title									= localizer.LookupText("CompareDriveParametersWindow_Title");
			this.headerText.Text						= localizer.LookupText("CompareDriveParametersWindow_LastDrives");
			((System.Windows.Controls.GridView)this.driveList.View).Columns[0].Header = localizer.LookupText("CommonPhrases_DriveNumber");
			((System.Windows.Controls.GridView)this.driveList.View).Columns[1].Header = localizer.LookupText("CompareDriveParametersWindow_DriveName");
			((System.Windows.Controls.GridView)this.driveList.View).Columns[2].Header = localizer.LookupText("DriveCommunicationForm_Field_CommunicationStatus");
			this.okButton.Content							= localizer.LookupText("CommonPhrases_OK");
		}
        
        /// <summary>
        /// Replaces the bound rows with the given view models and marks as ready each row whose
        /// drive is already in loadedDrives. Failures are rethrown as a new Exception with the
        /// window-name prefix.
        /// </summary>
        private void FillDriveList(List<DriveViewModel> drives)
        {
		    try
		    {
                // Holds the same lock as OnValuesLoadedToDrive, so a completion cannot be recorded
                // between the check below and the row being added.
                lock (driveItems)
                {
                    driveItems.Clear();

	                foreach (DriveViewModel drive in drives)
	                {
		                // Example: if drive B's download finished during the constructor, B is in
		                // loadedDrives, so its row is added with Ready already set.
		                if (loadedDrives.Exists(delegate(Drive loaded) { return loaded == drive.DriveObject; }))
		                {
			                drive.Ready = true;
		                }
		                driveItems.Add(drive);
	                }
                }
		    }
		    catch (Exception ex)
		    {
			    throw new Exception("CompareDriveParametersWindow: " + ex.Message);
		    }
        }
		
		/// <summary>
		/// Returns true for an empty list, and false as soon as one row is not ready.
		/// </summary>
		private bool AreAllDrivesReady()
		{
            // Check if all is ready.
            foreach (DriveViewModel drive in this.driveItems)
            {
                if (!drive.Ready)
                {
	                return false;
                }
            }
            return true;
		}
        

        /// <summary>
        /// NaN makes a WPF GridViewColumn size itself to its content; the last two columns get
        /// fixed widths instead.
        /// </summary>
        private void ConfigureColumnWidths()
        {
            // Configure the widths of columns.
            ((System.Windows.Controls.GridView)this.driveList.View).Columns[0].Width = double.NaN;
            ((System.Windows.Controls.GridView)this.driveList.View).Columns[1].Width = double.NaN;
            ((System.Windows.Controls.GridView)this.driveList.View).Columns[2].Width = 550;
            ((System.Windows.Controls.GridView)this.driveList.View).Columns[3].Width = 50;
        }

        /// <summary>
        /// Returns a new list holding only the drives that IsCompatible accepts; the caller's list
        /// is left unchanged.
        /// </summary>
        private List<Drive> FilterCompatibleDrives(Drive sourceDrive, List<Drive> drives)
        {
            // The copy is what gets edited, because removing from the list being iterated would
            // make foreach throw. When a drive appears twice, each pass removes one occurrence.
            List<Drive> result = new List<Drive>(drives);

            foreach (Drive targetDrive in drives)
            {
                if (!IsCompatible(sourceDrive, targetDrive))
                {
                    result.Remove(targetDrive);
                }

            }
            return result;
        }

        /// <summary>
        /// Compares four version fields of the two drives, which are application ID and version and
        /// system ID and version. It returns true when all four match or when the target uses TCP.
        /// For a mismatch with a non-TCP target it either throws or returns the user's dialog
        /// choice, with a closed dialog counting as false.
        /// </summary>
        private bool IsCompatible(Drive sourceDrive, Drive targetDrive)
        {
            // Despite its name, this records whether any field differs, not whether the drives are
            // compatible.
            bool result = false;

            List<CompareRow> rows = new List<CompareRow>();
            string keyName = string.Empty;
            string sWID = string.Empty;
            string sWID_target = string.Empty;

            // The source's connection type decides which version-info block is read for both
            // drives; the target's type is checked only later.
            if (sourceDrive.CommunicationSettings.ConnectionType != ConnectionType.TCP)
            {
                sWID			= sourceDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.AppSWID;
                sWID_target		= targetDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.AppSWID;
                keyName			= AppSettings.MessageCatalog.LookupText("DriveCommunicationForm_Field_ApplicationSoftwareID");
                // Empty values are swapped for the same localized text on both sides, so two empty
                // fields count as equal. Example: source "12" against target "" becomes "12"
                // against that text, which differs, so a row is added.
                this.ReplaceEmptyValues(ref sWID, ref sWID_target);
	            if (sWID != sWID_target)
	            {
                    rows.Add(new CompareRow(keyName, sWID, sWID_target));
		            result = true;
	            }

                sWID            = sourceDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.AppSWVersion;
                sWID_target     = targetDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.AppSWVersion;
                keyName         = AppSettings.MessageCatalog.LookupText("DriveCommunicationForm_Field_ApplicationSoftwareVersion");
                this.ReplaceEmptyValues(ref sWID, ref sWID_target);
	            if (sWID != sWID_target)
	            {
                    rows.Add(new CompareRow(keyName, sWID, sWID_target));
		            result = true;
	            }

                sWID            = sourceDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.SystemSWID;
                sWID_target     = targetDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.SystemSWID;
                keyName         = AppSettings.MessageCatalog.LookupText("DriveCommunicationForm_Field_SystemSoftwareID");
                this.ReplaceEmptyValues(ref sWID, ref sWID_target);
	            if (sWID != sWID_target)
	            {
                    rows.Add(new CompareRow(keyName, sWID, sWID_target));
		            result = true;
	            }

                sWID            = sourceDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.SystemSWVersion;
                sWID_target     = targetDrive.CommunicationSettings.Connection_TCPDevice.MicroVersionInfos.SystemSWVersion;
                keyName         = AppSettings.MessageCatalog.LookupText("DriveCommunicationForm_Field_SystemSoftwareVersion");
                this.ReplaceEmptyValues(ref sWID, ref sWID_target);
	            if (sWID != sWID_target)
	            {
                    rows.Add(new CompareRow(keyName, sWID, sWID_target));
		            result = true;
	            }
            }
            else
            {
                sWID			= sourceDrive.CommunicationSettings.Connection_TCPDevice.MondeoVersionInfos.AppSWID;
                sWID_target		= targetDrive.CommunicationSettings.Connection_TCPDevice.MondeoVersionInfos.AppSWID;
                keyName			= AppSettings.MessageCatalog.LookupText("DriveCommunicationForm_Field_ApplicationSoftwareID");
                this.ReplaceEmptyValues(ref sWID, ref sWID_target);
	            if (sWID != sWID_target)
	            {
                    rows.Add(new CompareRow(keyName, sWID, sWID_target));
		            result = true;
	            }

                sWID            = sourceDrive.CommunicationSettings.Connection_TCPDevice.MondeoVersionInfos.AppSWVersion;
                sWID_target     = targetDrive.CommunicationSettings.Connection_TCPDevice.MondeoVersionInfos.AppSWVersion;
                keyName         = AppSettings.MessageCatalog.LookupText("DriveCommunicationForm_Field_ApplicationSoftwareVersion");
                this.ReplaceEmptyValues(ref sWID, ref sWID_target);
	            if (sWID != sWID_target)
	            {
                    rows.Add(new CompareRow(keyName, sWID, sWID_target));
		            result = true;
	            }

                sWID            = sourceDrive.CommunicationSettings.Connection_TCPDevice.MondeoVersionInfos.SystemSWID;
                sWID_target     = targetDrive.CommunicationSettings.Connection_TCPDevice.MondeoVersionInfos.SystemSWID;
                keyName         = AppSettings.MessageCatalog.LookupText("DriveCommunicationForm_Field_SystemSoftwareID");
                this.ReplaceEmptyValues(ref sWID, ref sWID_target);
	            if (sWID != sWID_target)
	            {
                    rows.Add(new CompareRow(keyName, sWID, sWID_target));
		            result = true;
	            }

                sWID            = sourceDrive.CommunicationSettings.Connection_TCPDevice.MondeoVersionInfos.SystemSWVersion;
                sWID_target     = targetDrive.CommunicationSettings.Connection_TCPDevice.MondeoVersionInfos.SystemSWVersion;
                keyName         = AppSettings.MessageCatalog.LookupText("DriveCommunicationForm_Field_SystemSoftwareVersion");
                this.ReplaceEmptyValues(ref sWID, ref sWID_target);
	            if (sWID != sWID_target)
	            {
                    rows.Add(new CompareRow(keyName, sWID, sWID_target));
		            result = true;
	            }
            
            }

            if (result)
            {
                // A TCP target accepts any version differences without prompting.
                if (targetDrive.CommunicationSettings.ConnectionType != ConnectionType.TCP)
                {
                    System.Nullable<bool> dialogResult;

                    dialogResult = null;
                    if (this.throwOnIncompatible == true)
                    {
                        // The message names both drives, followed by one line per row whose
                        // Differences flag is set.
                        string messageResult = string.Format(AppSettings.MessageCatalog.LookupText("Update_CompareDrivesError"), sourceDrive.DriveName, targetDrive.DriveName);
                        foreach (CompareRow row in rows)
                        {
                            if (row.Differences == true)
                            {
                                messageResult += Environment.NewLine + string.Format(AppSettings.MessageCatalog.LookupText("Update_CompareDrivesErrorDetected"), row.Name, row.OldValue, row.NewValue);
                            }
                        }

                        throw new Exception(messageResult);
                    }
                    else
                    {

                        // The dialog has to be created on this window's thread; when called from
                        // another thread, Dispatcher.Invoke runs it there synchronously and
                        // returns its result.
                        if (this.Dispatcher.CheckAccess())
                        {
                            dialogResult = ShowCompareDialog(sourceDrive.DriveName, targetDrive.DriveName, rows);
                        }
                        else
                        {
                            dialogResult = (bool?)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new CompareDialogInvoker(this.ShowCompareDialog), sourceDrive.DriveName, targetDrive.DriveName, rows);
                        }

                        // A dialog that is closed without a choice returns null, which is treated
                        // as rejecting the drive.
                        if (!dialogResult.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return dialogResult.Value;
                        }
                    }
                    
                }
            }

            // Reached when no field differs or when the target uses TCP.
            return true;
        }


        /// <summary>
        /// Builds the mismatch dialog from localized texts, with the second drive's name heading
        /// the message and both names passed for the columns.
        /// </summary>
        private CompareDialogWindow CreateCompareDialog(string firstDriveName, string secondDriveName)
        {
            CompareDialogWindow dialog = new CompareDialogWindow(
                                                                            secondDriveName + Environment.NewLine + Environment.NewLine +
                                                                            AppSettings.MessageCatalog.LookupText("Main_Drive_Param_Are_Not_Compatible"),
                                                                            AppSettings.MessageCatalog.LookupText("Update_Are_You_Want_To_Continue"),
                                                                            string.Empty,
                                                                             firstDriveName,
                                                                            secondDriveName,
                                                                            AppSettings.MessageCatalog.LookupText("Yes"),
                                                                            AppSettings.MessageCatalog.LookupText("No"),
                                                                            AppSettings.MessageCatalog.LookupText("Update_Parameter_Name"),
                                                                            AppSettings.MessageCatalog.LookupText("Update_DeviceName_Cell_1st"),
                                                                            AppSettings.MessageCatalog.LookupText("CommonPhrases_OK"),
                                                                            AppSettings.MessageCatalog.LookupText("Update_Parameter_Yes"));

            // The as cast gives null if the main window is not a MainWindow3, and reading Icon
            // would then throw; this code assumes it is one.
            MainWindow3 owner = Application.Current.MainWindow as MainWindow3;
            dialog.Owner = owner;
            dialog.Icon = owner.Icon;
            return dialog;
        }

        /// <summary>
        /// Copies the rows into the dialog and shows it modally; returns ShowDialog's result, which
        /// may be null.
        /// </summary>
        private System.Nullable<bool> ShowCompareDialog(string firstDriveName, string secondDriveName, List<CompareRow> rows)
        {
            CompareDialogWindow dialog = this.CreateCompareDialog(firstDriveName, secondDriveName);
            
            foreach (CompareRow compare in rows)
            {
                dialog.CompareRowsData.Add(compare);
            }

            return dialog.ShowDialog();
        }

        /// <summary>
        /// Has the same signature as ShowCompareDialog, so that method can be passed to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate System.Nullable<bool> CompareDialogInvoker(string firstColumnHeader, string secondColumnHeader, List<CompareRow> rows);

        /// <summary>
        /// Only the exact empty string is replaced; null values are left as they are.
        /// </summary>
        private void ReplaceEmptyValues(ref string value, ref string targetValue)
        {
            if (value == string.Empty)
            {
                value = AppSettings.MessageCatalog.LookupText("Diff_Value");
            }
            if (targetValue == string.Empty)
            {
                targetValue = AppSettings.MessageCatalog.LookupText("Diff_Value");
            }
        }


        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
			{
				// Setting DialogResult only works while the window is shown through ShowDialog;
				// otherwise WPF throws, and the catch rethrows with the message only.
				this.DialogResult = true;
	            this.Close();
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
        }
        
	    private void btnCompare_Click(object sender, RoutedEventArgs e)
	    {
		    Button button = sender as Button;
		    if(button != null)
		    {
			    // Each row's button has that row's view model as its DataContext, which decides
			    // the drive to compare against.
			    DriveViewModel drive = button.DataContext as DriveViewModel;

			    // Create the Device Window.
			    DriveComparisonView window = ((MainWindow3)Application.Current.MainWindow).WindowManager.Windows[this.mainDrive].CreateComparisonView(drive.DriveObject);
			    ((MainWindow3)Application.Current.MainWindow).WindowManager.Windows[this.mainDrive].RefreshWindows();
			    // The comparison view is created on the source drive's window, and the windows are
			    // refreshed before this view is brought to the front.
			    window.BringToFront();
		    }
	    }

        /// <summary>
        /// Drives are matched by reference. A notification for a drive not yet in the list is
        /// remembered so its row is marked ready when added, and several rows with the same
        /// drive would all be marked ready.
        /// </summary>
        private void OnValuesLoadedToDrive(object sender, Drive loadedDrive)
        {
            // The same lock as FillDriveList, so recording a drive and filling the rows never
            // interleave.
            lock (driveItems)
            {
                loadedDrives.Add(loadedDrive);
                foreach (DriveViewModel drive in driveItems)
                {
                    if (drive.DriveObject == loadedDrive)
                    {
                        // Successully Set Up
                        drive.Ready = true;
                    }
                }
            }
        }
    }
}
