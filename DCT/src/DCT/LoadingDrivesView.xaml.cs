/*
 * Shows a dialog that lists the drives taking a parameter download copied from a parent drive, and
 * tracks when each one has its values loaded. The constructor first filters the drives: any drive
 * whose version information differs from the parent's opens a modal comparison window, and only
 * the drives the user accepts are kept. Each kept drive gets its own download buffer built from
 * the filtered items, is subscribed through its parameter browser, has ActiveDownloadSelected
 * called, and becomes a DriveListItem in the observable list bound to the view. The browser's
 * ValuesLoadedToDrive event marks the matching row ready, and row status changes re-size the
 * columns.
 */
using System.Collections.Generic;
using System.Windows;
using GalbeVan;
using RendaNia.UIComponents;

namespace DCT
{
    /// <summary>
    /// Interaction logic for LoadingDrivesView.xaml
    /// </summary>
    public partial class LoadingDrivesView
    {
        /// <summary>
        /// Temporary fixed width assigned in UpdateListView just before switching a column back to
        /// auto width.
        /// </summary>
        private const int COLUMN_MIN_WIDTH = 20;
        /// <summary>
        /// Rows shown in DrivesListView; the view is bound to this instance, so adding or clearing
        /// here updates the list on screen. SaveItems locks on it while refilling it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<global::DCT.DriveListItem> m_listDrives;
        /// <summary>
        /// Parent drive; its drive window is the one asked to open parameter comparison views in
        /// btnCompare_Click.
        /// </summary>
        private global::GalbeVan.Drive m_drive;
        /// <summary>
        /// Drives window constructor.
        /// </summary>
        /// <param name="parent">Parent drive for drives window.</param>
        /// <param name="drives">List of drives to include in drive window.</param>
        public LoadingDrivesView(global::GalbeVan.Drive parent, System.Collections.Generic.List<global::GalbeVan.Drive> drives, System.Collections.Generic.List<global::GalbeVan.Item> items)
        {
            // Any failure while building the window is rethrown as a plain Exception whose message
            // is a fixed prefix followed by the original message.
            try
            {
                this.InitializeComponent();
                // Localized texts are applied before the list is bound or filled.
                this.SetLanguageData(global::DCT.App.Language);

                this.m_drive = parent;

                this.m_listDrives = new System.Collections.ObjectModel.ObservableCollection<global::DCT.DriveListItem>();
                // Binding happens before any rows exist, so rows added later by SaveItems show up
                // without rebinding.
                this.DrivesListView.ItemsSource = this.m_listDrives;
                // Both RemoveAll calls change the caller's items list in place, so the caller also
                // sees these items dropped.
                items.RemoveAll(i => i.ParameterValueNotSavedOverPowerOff);
                items.RemoveAll(i => i.ItemID == 0);

                global::DCT.MainWindow m = (global::DCT.MainWindow)global::System.Windows.Application.Current.MainWindow;
                // May show one modal comparison dialog per mismatching drive; drives the user
                // rejects are left out of the loop below.
                drives = this.CompareDriveInfos(parent, drives);
                System.Collections.Generic.List<global::DCT.DriveListItem> dlis = new System.Collections.Generic.List<global::DCT.DriveListItem>();
                foreach (global::GalbeVan.Drive drive in drives)
                {
                    // Indexing DriveWindows throws if a kept drive has no drive window registered,
                    // and the catch above turns that into the window-creation failure.
                    global::DCT.ParameterBrowserView pbv = m.WindowManager.DriveWindows[drive].ParameterBrowser;
                    pbv.ValuesLoadedToDrive += new global::DCT.ParameterBrowserView.ValuesLoadedEventHandler(this.p_ValuesLoadedToDrive);
                    // A new DLList is built for every drive, so each drive gets its own download
                    // buffer from the same filtered item list.
                    global::GalbeVan.DLList itemDL = new global::GalbeVan.DLList(items, true, true);
                    // The buffer is assigned to the drive before ActiveDownloadSelected is called
                    // on its browser.
                    drive.DownloadItemsBuffer = itemDL;
                    pbv.ActiveDownloadSelected();
                    dlis.Add(new global::DCT.DriveListItem(drive, itemDL));
                }
                // The row list is filled only after every drive has been set up, and SaveItems
                // also hooks each row's events.
                this.SaveItems(dlis);
            }
            catch (System.Exception exception)
            {
                throw new System.Exception("Failed to create drive loading progress window. Reason: " + exception.Message);
            }
	    }
		
		/// <summary>
        /// Sets language data.
        /// </summary>
        /// <param name="languageManager">Language manager object.</param>
        private void SetLanguageData(global::DCT.LanguageManager languageManager)
        {
            // Each text is looked up by its language-file ID; the header lines below need the list
            // view to use a GridView with at least three columns.
            this.Title = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0331");
            this.DrivesTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0332");         
            ((global::System.Windows.Controls.GridView)this.DrivesListView.View).Columns[0].Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0119");
            ((global::System.Windows.Controls.GridView)this.DrivesListView.View).Columns[1].Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0293");
            ((global::System.Windows.Controls.GridView)this.DrivesListView.View).Columns[2].Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0064");
            this.OKButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0146");
        }

        /// <summary>
        /// Saves items to drives window.
        /// </summary>
        /// <param name="drives">List of drives with drive list items.</param>
        private void SaveItems(System.Collections.Generic.List<global::DCT.DriveListItem> drives)
        {
            // Failures are rethrown as a plain Exception with a fixed prefix in front of the
            // original message.
            try
            {
                lock (this.m_listDrives)
                {
                    // Clearing first means a second call replaces the rows rather than appending
                    // to them.
                    this.m_listDrives.Clear();
                    foreach (global::DCT.DriveListItem item in drives)
                    {
                        // The ready event goes to an empty handler; the status-change event is the
                        // one that re-sizes the columns.
                        item.DriveListItemReadyEvent += new global::DCT.DriveListItem.DriveListItemReadyDelegate(this.DLI_DriveListItemReadyEvent);
                        item.DriveListItemStatusChangesEvent += new global::DCT.DriveListItem.DriveListItemStatusChangesDelegate(this.DLI_DriveListItemStatusChangesEvent);
                        this.m_listDrives.Add(item);
                    }
                }
            }
            catch (System.Exception exception)
            {
                throw new System.Exception("Failed to save items. Reason: " + exception.Message);
            }
        }

        /// <summary>
		/// Check is all items ready.
		/// </summary>
		/// <returns>True if all items are ready.</returns>
		private bool AreAllItemsReady()
        {
            // Returns true when the list is empty, because no item can fail the check; otherwise
            // it returns false at the first item whose Ready flag is false.
            foreach (global::DCT.DriveListItem item in this.m_listDrives)
            {
                if (!item.Ready)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates ListView content.
        /// </summary>
        private void UpdateListView()
        {
            ((System.Windows.Controls.GridView)this.DrivesListView.View).Columns[0].Width = COLUMN_MIN_WIDTH;
            ((System.Windows.Controls.GridView)this.DrivesListView.View).Columns[0].Width = double.NaN;
            ((System.Windows.Controls.GridView)this.DrivesListView.View).Columns[1].Width = COLUMN_MIN_WIDTH;
            ((System.Windows.Controls.GridView)this.DrivesListView.View).Columns[1].Width = double.NaN;
        }
        /// <summary>
        /// Check infos and compare. Remove added drive if incorect
        /// </summary>
        /// <param name="parent">parent drive </param>
        /// <param name="drives">drive list to download</param>
        /// <returns>drive list without the incorrect drives</returns>
        private List<Drive> CompareDriveInfos(Drive parent, List<Drive> drives)
        {
            // Despite its name, this copy holds the drives to keep. The loop reads the original
            // list and removes rejected drives only from the copy, so the list being iterated is
            // never changed.
            List<Drive> toRemove = new List<Drive>(drives);


            foreach (Drive drive in drives)
            {
                if (!IsDriveOK(parent, drive))
                {
                    // Remove drops only the first matching entry; a drive listed twice is checked,
                    // and may be asked about, once per entry.
                    toRemove.Remove(drive);
                }
            }

            return toRemove;
        }

        /// <summary>
        /// Compares parent drive and added drive by MicroVersionInfo tag - ApplicationID and ApplicationRevision
        /// </summary>
        /// <param name="parent">parent drive</param>
        /// <param name="second">added drive</param>
        /// <returns> if drives are same true is returned</returns>
        bool IsDriveOK(Drive parent, Drive second)
        {
            // Only the parent's model picks which four fields are compared, and the second drive
            // is read through the same info set. Each mismatch adds a row holding the localized
            // field name, the parent's value and the second drive's value.
            bool isIncorrect = false;
            List<CompareRow> rows = new List<CompareRow>();
            string columnHeader = string.Empty;
            string val1 = string.Empty;
            string val2 = string.Empty;

            // Non-Mondeo models compare ApplicationID, ApplicationRevision, APISWID and
            // APISWVersion from MicroVersionInfos; the Mondeo branch compares ApplicationID,
            // ApplicationRevision, SWPackageID and SWPackageVersion from MondeoVersionInfos.
            if (parent.CommunicationSettings.Model != DriveModel.Mondeo)
            {
                val1 = parent.CommunicationSettings.Info.MicroVersionInfos.ApplicationID;
                val2 = second.CommunicationSettings.Info.MicroVersionInfos.ApplicationID;
                columnHeader = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0130");
                // CheckNA runs before the comparison. For example, parent "" and second "" both
                // become the N/A text and match; parent "" and second "A1" give a row with the N/A
                // text and "A1".
                this.CheckNA(ref val1, ref val2);
                // This is an ordinal string comparison, so values that differ only in case or
                // spacing count as a mismatch.
                if (val1 != val2)
                {
                    CompareRow cr1 = new CompareRow(columnHeader, val1, val2);

                    rows.Add(cr1);
                    isIncorrect = true;
                }

                val1 = parent.CommunicationSettings.Info.MicroVersionInfos.ApplicationRevision;
                val2 = second.CommunicationSettings.Info.MicroVersionInfos.ApplicationRevision;
                columnHeader = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0131");
                this.CheckNA(ref val1, ref val2);
                if (val1 != val2)
                {
                    CompareRow cr2 = new CompareRow(columnHeader, val1, val2);

                    rows.Add(cr2);
                    isIncorrect = true;
                }

                val1 = parent.CommunicationSettings.Info.MicroVersionInfos.APISWID;
                val2 = second.CommunicationSettings.Info.MicroVersionInfos.APISWID;
                columnHeader = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0338");
                this.CheckNA(ref val1, ref val2);
                if (val1 != val2)
                {
                    CompareRow cr3 = new CompareRow(columnHeader, val1, val2);

                    rows.Add(cr3);
                    isIncorrect = true;
                }

                val1 = parent.CommunicationSettings.Info.MicroVersionInfos.APISWVersion;
                val2 = second.CommunicationSettings.Info.MicroVersionInfos.APISWVersion;
                columnHeader = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0126");
                this.CheckNA(ref val1, ref val2);
                if (val1 != val2)
                {
                    CompareRow cr4 = new CompareRow(columnHeader, val1, val2);

                rows.Add(cr4);
                    isIncorrect = true;
                }

            }
            else
            {
                // Same four-step pattern as the branch above, reading MondeoVersionInfos instead.
                val1 = parent.CommunicationSettings.Info.MondeoVersionInfos.ApplicationID;
                val2 = second.CommunicationSettings.Info.MondeoVersionInfos.ApplicationID;
                columnHeader = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0130");
                this.CheckNA(ref val1, ref val2);
                if (val1 != val2)
                {
                    CompareRow cr1 = new CompareRow(columnHeader, val1, val2);

                    rows.Add(cr1);
                    isIncorrect = true;
                }

                val1 = parent.CommunicationSettings.Info.MondeoVersionInfos.ApplicationRevision;
                val2 = second.CommunicationSettings.Info.MondeoVersionInfos.ApplicationRevision;
                columnHeader = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0131");
                this.CheckNA(ref val1, ref val2);
                if (val1 != val2)
                {
                    CompareRow cr2 = new CompareRow(columnHeader, val1, val2);

                    rows.Add(cr2);
                    isIncorrect = true;
                }

                val1 = parent.CommunicationSettings.Info.MondeoVersionInfos.SWPackageID;
                val2 = second.CommunicationSettings.Info.MondeoVersionInfos.SWPackageID;
                columnHeader = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0122");
                this.CheckNA(ref val1, ref val2);
                if (val1 != val2)
                {
                    CompareRow cr3 = new CompareRow(columnHeader, val1, val2);

                    rows.Add(cr3);
                    isIncorrect = true;
                }

                val1 = parent.CommunicationSettings.Info.MondeoVersionInfos.SWPackageVersion;
                val2 = second.CommunicationSettings.Info.MondeoVersionInfos.SWPackageVersion;
                columnHeader = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0123");
                this.CheckNA(ref val1, ref val2);
                if (val1 != val2)
                {
                    CompareRow cr4 = new CompareRow(columnHeader, val1, val2);
                    rows.Add(cr4);
                    isIncorrect = true;
                }
            }

            //Show compareView and get its result for is its ok to download
            if (isIncorrect)
            {
                // With at least one mismatch, the user decides whether the drive is kept. The
                // dialog must run on the window's UI thread, so a call from another thread is sent
                // through the dispatcher with Invoke, which waits for the dialog to close and
                // returns its result.
                bool? result = null;

                if (Dispatcher.CheckAccess())
                {
                    result = ShowCompareView(parent.DriveName, second.DriveName, rows);
                }
                else
                {
                    result = (bool?)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ShowCompareViewDelegate(ShowCompareView), parent.DriveName, second.DriveName, rows);
                }
                
                // A null dialog result counts as a rejection, so the drive is kept only when the
                // dialog returns true.
                return result ?? false;
            }

            // When all four fields match, the drive is accepted without any dialog.
            return true;
        }

        /// <summary>
        /// Initiates CompareView window
        /// </summary>
        /// <param name="firstColumnHeader">parent name</param>
        /// <param name="secondColumnHeader">added drive name</param>
        /// <returns>CompareView with which drive infos can be compared.</returns>
        private global::RendaNia.UIComponents.CompareView InitCompareView(string firstColumnHeader, string secondColumnHeader)
        {
            // The window title is the added drive's name followed by a localized suffix; the
            // parent and added drive names become the two value column headers.
            global::RendaNia.UIComponents.CompareView cv = new global::RendaNia.UIComponents.CompareView(
                    secondColumnHeader + " " + global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_0350"),
                    global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_event_COMP3"),
                    string.Empty,
                    firstColumnHeader,
                    secondColumnHeader,
                    global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_compare_0012"),
                    global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_compare_0013"),
                    global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_compare_0015"),
                    global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_0351"),
                    global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_0146"),
                    global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_0147"));

            MainWindow wnd = Application.Current.MainWindow as MainWindow;

            // Setting Owner keeps the comparison window tied to the main window; the icon is
            // copied from the main window as well.
            cv.Owner = wnd;

            cv.Icon = wnd.Icon;

            return cv;
        }

        /// <summary>
        /// Shows CompareView
        /// </summary>
        /// <param name="firstColumnHeader">parent name</param>
        /// <param name="secondColumnHeader"> added drive name</param>
        /// <param name="rows"> list of rows that shoud be shown in compareView </param>
        /// <returns>dialog result of the CompareView</returns>
        private bool? ShowCompareView(string firstColumnHeader, string secondColumnHeader, List<CompareRow> rows)
        {  
            // A new CompareView is made for each call, filled with the mismatch rows collected by
            // IsDriveOK.
            global::RendaNia.UIComponents.CompareView cv = InitCompareView(firstColumnHeader, secondColumnHeader);

            foreach (CompareRow cr in rows)
            {
                cv.CompareRowsData.Add(cr);
            }

            // Modal: this blocks until the user closes the window and returns its DialogResult,
            // which IsDriveOK uses to keep or drop the drive.
            return cv.ShowDialog();
        }

        /// <summary>
        /// Replaces empty string value with N/A.
        /// </summary>
        private void CheckNA(ref string value1, ref string value2)
        {
            // Only an exact empty string is replaced. Both values get the same localized text, so
            // two empty values still compare equal in IsDriveOK.
            if (value1 == string.Empty)
            {
                value1 = global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_0076");
            }
            if (value2 == string.Empty)
            {
                value2 = global::DCT.App.Language.GetValueFromLanguageFileByID("lang_text_dct_0076");
            }
        }

        /// <summary>
        /// Called when drive list item was ready.
        /// </summary>
        private void DLI_DriveListItemReadyEvent()
        {

        }

        /// <summary>
        /// Called when drive list item status changes.
        /// </summary>
        private void DLI_DriveListItemStatusChangesEvent()
        {
            // Status text in a row can change width, so the first two columns are re-sized to fit
            // it.
            this.UpdateListView();
        }

        /// <summary>
        /// Called when OK button is clicked.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult to true is what the code that opened this dialog receives
                // as its ShowDialog result.
                this.DialogResult = true;
                this.Close();
            }
            catch (System.Exception exception)
            {
                // The rethrown exception keeps only the original message, not its type or stack
                // trace.
                throw new System.Exception(exception.Message);
            }
        }

        /// <summary>
        /// Parameter compare view open handle
        /// </summary>
        /// <param name="sender"> control invoker</param>
        /// <param name="e"> Event arguments</param>
        private void btnCompare_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button sits in a list row, so its DataContext is that row's DriveListItem; if
            // the sender is not a Button, the click does nothing.
            System.Windows.Controls.Button btn_clicked = sender as System.Windows.Controls.Button;

            if (btn_clicked != null)
            {
                DriveListItem item = btn_clicked.DataContext as DriveListItem;

                // The comparison view is created in the parent drive's window and compares against
                // the drive of the clicked row; that window's drive tab is then selected.
                global::App.Drives.DriveComparisonView cv = ((MainWindow)Application.Current.MainWindow).WindowManager.DriveWindows[m_drive].CreateParameterCompareView(item.DriveObject);

                ((MainWindow)Application.Current.MainWindow).WindowManager.DriveWindows[m_drive].SelectDriveTab();

                // Brings the comparison view into view after the tab switch.
                cv.BringToScreen();

            }
        }

        /// <summary>
        /// Pasrameter values loaded to drive.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void p_ValuesLoadedToDrive(object sender, GalbeVan.Drive drive)
        {
            // Every row whose DriveObject equals the drive named by the event is marked ready;
            // rows for other drives are left as they are.
            foreach (DCT.DriveListItem item in this.m_listDrives)
            {
                if (item.DriveObject == drive)
                    item.Ready = true;
            }
        }

        #region Delegates
        /// <summary>
        /// Matches ShowCompareView so that IsDriveOK can pass that method to Dispatcher.Invoke when
        /// it runs off the UI thread.
        /// </summary>
        private delegate bool? ShowCompareViewDelegate(string firstColumnHeader, string secondColumnHeader, List<CompareRow> rows);
        #endregion
    }
}
