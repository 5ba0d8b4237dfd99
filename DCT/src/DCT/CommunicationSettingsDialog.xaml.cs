/*
 * A WPF dialog that lets the user choose a drive, pick serial or Ethernet and set its connection
 * details, either by hand or through a device scan. The constructor loads localized texts first,
 * then fills the drive, media, COM port and baud rate combo boxes; selection-change handlers
 * refill them and show or hide the serial and Ethernet detail grids. OK runs ExitView without scan
 * data, which copies the control values into the chosen Drive, while a successful scan builds
 * Drive objects itself and calls ExitView with scan data. Both paths save the final settings as
 * global preferences before closing, and the caller then reads the result through IsNewDrive,
 * GetSelectedDrive and GetAdditionalDrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using GalbeVan;
using RendaNia;
using DCT.Help;
using RendaNia.Converters;
using RendaNia.EventReporting;




namespace DCT
{
    /// <summary>
    /// Interaction logic for CommunicationSettingsDialog.xaml
    /// </summary>
    public partial class CommunicationSettingsDialog : Window
    {
        /// <summary>
        /// The drive whose settings are edited and later returned by GetSelectedDrive; selection
        /// changes, OK and a scan can each replace it.
        /// </summary>
        Drive m_drive;
        /// <summary>
        /// Set by ExitView or Scan when the result is a freshly created Drive, meaning the "new
        /// drive" entry was selected.
        /// </summary>
        bool m_isNewDrive;
        /// <summary>
        /// Fixed by the constructor; when true, the drive selector is hidden and Loaded may start
        /// an automatic scan.
        /// </summary>
        bool m_createNewDrive;

        /// <summary>
        /// Holds the second and later drives picked in a scan, since m_drive can hold only the
        /// first.
        /// </summary>
        List<Drive> m_additionalDrives = new List<Drive>();

        /// <summary>
        /// Text of the first drive combo entry, whose Drive is null and which stands for a new
        /// drive; SetLanguageBindings fills it before the constructor uses it.
        /// </summary>
        private string NEW_DRIVE_NAME = string.Empty;
        /// <summary>
        /// The three media texts are compared against combo item contents across the dialog, so
        /// they must stay identical to what PopulateMediaComboBox inserts.
        /// </summary>
        private string m_serialText = "XSerial";
        private string m_ethernetText = "XEthernet";
        private string m_serialEthernetText = "XSerial / Ethernet";

        /// <summary>
        /// Routed command for OK; onOKCanExecute decides when it is enabled and onOKExecute runs
        /// it.
        /// </summary>
        public static RoutedCommand onOKCmd = new RoutedCommand("OK", typeof(CommunicationSettingsDialog));

        public CommunicationSettingsDialog(Drive drive, bool createNewDrive)
        {
            // Controls must exist before the language texts and combo boxes below are set.
            InitializeComponent();


            // Set the drive
            if (drive != null)
                m_drive = drive;
            else
                m_drive = new Drive( DriveProperties.DriveType.Servo, global::App.Drives.AppSettings.CommunicationTimeout );
            // Kept unchanged after the constructor, so later code can tell whether the dialog was
            // opened to create a drive.
            m_createNewDrive = createNewDrive;


            // Set language resources
            SetLanguageBindings( App.Language );

            // Set icon for the view
            string updateDialogFilePath = System.AppDomain.CurrentDomain.BaseDirectory;
            // The icon path is built from the application base directory rather than the current
            // working directory.
            this.Icon = WPFTools.LoadIconFromFile( Path.Combine( updateDialogFilePath, "Images\\customize.png" ) );


            // Populate drive combobox from manager otherwise create new item
            DriveComboBoxItem comboItem = new DriveComboBoxItem();
            // Added first and selected by default; its Drive stays null, which ExitView, Scan and
            // comboDrive_SelectionChanged read as "create a new drive".
            comboItem.Content = NEW_DRIVE_NAME;
            comboDrive.Items.Add( comboItem );
            comboDrive.SelectedItem = comboItem;

            // When creating a new drive we remove the old one from the drive manager so
            // do not show any devices in the drives combobox
            if (!m_createNewDrive)
            {
                // Only servo drives held by the main window's drive manager are offered; other
                // drive types are left out of the list.
                foreach (Drive d in (((MainWindow)System.Windows.Application.Current.MainWindow)).DriveManager.Drives)
                {
                    if (d.DriveProperties.Type == DriveProperties.DriveType.Servo)
                    {
                        comboItem = new DriveComboBoxItem();
                        comboItem.Content = d.DriveName;
                        comboItem.Drive = d;
                        comboDrive.Items.Add(comboItem);

                        // Preselects the entry for the drive passed in, so editing an existing
                        // drive opens with that drive chosen instead of the new-drive entry.
                        if (d == drive)
                            comboDrive.SelectedItem = comboItem;
                    }
                }
            }
            else
            {
                // The drive label is hidden along with the combo box, so the new-drive entry stays
                // selected without the user seeing it.
                comboDrive.Visibility = Visibility.Hidden;
                tbDrive.Visibility = Visibility.Hidden;
            }


            // Hide the serial settings grid
            gridSerial.Visibility = System.Windows.Visibility.Hidden;

            // Populate media & comport comboboxes
            PopulateMediaComboBox();
            // Runs after PopulateMediaComboBox and, like the baud rate list, uses m_drive's
            // current settings to choose the preselected item.
            PopulateComPorts();
            PopulateSerialBaudRates();


            // change Moxas TO 4wire mode if possible
            try
            {
                // Failures here are swallowed so the dialog still opens when the serial interfaces
                // cannot be reset.
                global::App.SerialInterfaceRegistry.ResetSerialInterfaces();
            }
            catch (Exception)
            {
                //do nothing
            }

            // Handlers are attached last, so Loaded, which can start an automatic scan, only runs
            // once all combo boxes are filled.
            Loaded += CommunicationSettingsDialog_Loaded;
            PreviewKeyUp += CommunicationSettingsDialog_PreviewKeyUp;
        }

        /// <summary>
        /// Opens the scan view to autoscan for devices.
        /// </summary>
        private void Scan(bool serial, bool ethernet)
        {
            // These two entries are passed straight to the scan view.
            List<string> list = new List<string>(new string[] { "0", "1" });

            DeviceScan.VisibleColumns visibleColumns = (DeviceScan.VisibleColumns)Application.Current.Resources["DeviceScanVisibleColumns"];
            // The serial and ethernet flags decide which transports the scan view searches.
            var view = new DeviceScan.DeviceScanView(global::App.Drives.AppSettings.CommunicationTimeout, null, Style, true, list, DeviceScan.DeviceList.SupportedDevices, visibleColumns,
                (System.Windows.Data.XmlDataProvider)Application.Current.MainWindow.FindResource("Language"), ethernet, serial);
            // Errors raised inside the scan view are logged as events through
            // view_ThrowExceptionEvent instead of being thrown here.
            view.ThrowExceptionEvent += view_ThrowExceptionEvent;

            view.Owner = Application.Current.MainWindow;
            // Blocks until the scan view closes; a scan that is cancelled leaves every field of
            // this dialog unchanged.
            view.ShowDialog();

            if (view.DialogResult == true)
            {
                // Earlier scan results are dropped so only drives from this scan are returned.
                m_additionalDrives.Clear();
                for (int i = 0; i < view.SelectedList.Count; i++)
                {
                    Drive tmpDrive = new Drive(DriveProperties.DriveType.Servo, global::App.Drives.AppSettings.CommunicationTimeout);
                    // Only the first selected device is tied to the drive combo box; every later
                    // device always becomes a fresh Drive.
                    if (i == 0)
                    {
                        m_isNewDrive = true;
                        // If an existing drive is selected, the first scanned device overwrites
                        // that Drive object's settings instead of creating a new one, and
                        // m_isNewDrive becomes false.
                        if (((DriveComboBoxItem)comboDrive.Items[comboDrive.SelectedIndex]).Drive == null)
                            tmpDrive = new Drive(DriveProperties.DriveType.Servo, global::App.Drives.AppSettings.CommunicationTimeout);
                        else
                        {
                            tmpDrive = ((DriveComboBoxItem)comboDrive.Items[comboDrive.SelectedIndex]).Drive;
                            m_isNewDrive = false;
                        }
                    }

                    tmpDrive.CommunicationManager.SetConnection(view.SelectedList[i].Connection);
                    // The model type picks a fixed baud rate; for example a JalravoMi device gets
                    // 57600. Devices of any other model type hit continue and are skipped, so they
                    // end up neither in m_drive nor in m_additionalDrives.
                    switch (view.SelectedList[i].DriveModelType)
                    {
                        case (int)DriveProperties.DriveModelType.JalravoRS2:
                            tmpDrive.CommunicationSettings.Baudrate = 9600;
                            break;
                        case (int)DriveProperties.DriveModelType.JalravoMi:
                            tmpDrive.CommunicationSettings.Baudrate = 57600;
                            break;
                        case (int)DriveProperties.DriveModelType.JalravoRCM:
                            tmpDrive.CommunicationSettings.Baudrate = 115200;
                            break;
                        default:
                            continue;
                    }
                    // Identity data reported by the scan is stored with the drive's communication
                    // settings.
                    tmpDrive.CommunicationSettings.Info = new TargetInfo(
                        view.SelectedList[i].DriveModelType,
                        view.SelectedList[i].DriveName,
                        view.SelectedList[i].Brand,
                        view.SelectedList[i].DriveType,
                        view.SelectedList[i].MCode,
                        view.SelectedList[i].DeviceType);
                    // Connection.Port means different things by transport: the COM port for
                    // serial, the IP address for Ethernet, where the numeric EthernetPort is
                    // stored as text.
                    if (view.SelectedList[i].Connection.Type == DeviceScan.Connection.ConnectionType.Serial)
                    {
                        tmpDrive.CommunicationSettings.Media = GalbeVan.CommunicationSettings.CommunicationType.Serial;
                        tmpDrive.CommunicationSettings.ComPort = view.SelectedList[i].Connection.Port;
                    }
                    else if (view.SelectedList[i].Connection.Type == DeviceScan.Connection.ConnectionType.Ethernet)
                    {
                        tmpDrive.CommunicationSettings.Media = GalbeVan.CommunicationSettings.CommunicationType.Ethernet;
                        tmpDrive.CommunicationSettings.IP = view.SelectedList[i].Connection.Port;
                        tmpDrive.CommunicationSettings.Port = view.SelectedList[i].Connection.EthernetPort.ToString();
                    }
                    tmpDrive.CommunicationSettings.Device = view.SelectedList[i].Connection.Device;
                    // The first device becomes the main result and the others are queued as
                    // additional drives.
                    if (i == 0)
                        m_drive = tmpDrive;
                    else
                        m_additionalDrives.Add(tmpDrive);
                }

                // Passing true makes ExitView skip reading the controls, because the scan has
                // already filled m_drive.
                ExitView(true); // Exit the dialog
            }
        }

        /// <summary>
        /// Turns an exception from the scan view into an error event in the shared event storage,
        /// so the scan dialog keeps running.
        /// </summary>
        void view_ThrowExceptionEvent(Exception exc)
        {
            // Only the exception message is kept.
            DCTEvent exception = new DCTEvent(exc.Message, DCTEvent.EventType.Error);
            EventStorage.AddEvent(exception);
        }

        /// <summary>
        /// Exit the view
        /// </summary>
        /// <param name="fromScan">Defines if the function was called from the scan function</param>
        private void ExitView(bool fromScan)
        {
            // When called from OK, every setting comes from the controls; after a scan this block
            // is skipped and m_drive keeps the scanned values.
            if (!fromScan)
            {
                // Defaults used when a control has no selection; for example comPort stays empty
                // if no COM port item is selected.
                string media = string.Empty;
                int baudrate = 0;
                string comPort = string.Empty;
                string ip = string.Empty;
                string port = string.Empty;


                // The selected drive entry decides the target: the null-Drive entry creates a new
                // servo drive, and any other entry edits that entry's existing Drive.
                if (((DriveComboBoxItem)comboDrive.Items[comboDrive.SelectedIndex]).Drive == null)
                {
                    m_drive = new Drive(DriveProperties.DriveType.Servo, global::App.Drives.AppSettings.CommunicationTimeout);
                    m_isNewDrive = true;
                }
                else
                {
                    m_drive = ((DriveComboBoxItem)comboDrive.Items[comboDrive.SelectedIndex]).Drive;
                    m_isNewDrive = false;
                }


                // Assumes media and baud items are selected, which onOKCanExecute requires before
                // OK can run for serial. Baud items hold ints, so their content goes through
                // ToString before parsing.
                media = (string)((ComboBoxItem)comboMedia.Items[comboMedia.SelectedIndex]).Content;
                baudrate = Int32.Parse(((ComboBoxItem)comboBauds.Items[comboBauds.SelectedIndex]).Content.ToString());
                // The combo box shows friendly names, which are turned back into a port name
                // before storing.
                if (comboComports.SelectedIndex != -1)
                    comPort = m_drive.CommunicationSettings.GetSerialPortName((string)((ComboBoxItem)comboComports.Items[comboComports.SelectedIndex]).Content);
                // IP and port text is copied whatever the media, so a serial drive also takes
                // whatever the hidden Ethernet boxes contain.
                ip = textIP.Text;
                port = textPort.Text;


                // The combined serial/Ethernet text matches neither branch, which leaves the
                // drive's Media unchanged.
                if (media.Equals(m_serialText))
                    m_drive.CommunicationSettings.Media = GalbeVan.CommunicationSettings.CommunicationType.Serial;
                else if (media.Equals(m_ethernetText))
                    m_drive.CommunicationSettings.Media = GalbeVan.CommunicationSettings.CommunicationType.Ethernet;

                // These are written for both paths only through the controls; the shared
                // preference saving below then runs for scans as well.
                m_drive.CommunicationSettings.ComPort = comPort;
                m_drive.CommunicationSettings.Baudrate = baudrate;
                m_drive.CommunicationSettings.IP = ip;
                m_drive.CommunicationSettings.Port = port;
                // The HMI server option is for drives reached over Ethernet.
                m_drive.CommunicationSettings.UseHMIServer = m_drive.CommunicationSettings.Media == GalbeVan.CommunicationSettings.CommunicationType.Ethernet && App.Options.CommOptions.UseHMIServer;

            }

            // Save preferences
            App.Options.CommOptions.BaudRate = m_drive.CommunicationSettings.Baudrate;
            // Saved values become the fallback selections the Populate methods and
            // comboMedia_SelectionChanged use next time.
            App.Options.CommOptions.ComPort = m_drive.CommunicationSettings.ComPort;
            // Media is saved as the enum name, not as the localized combo text.
            App.Options.CommOptions.Media = m_drive.CommunicationSettings.Media.ToString();
            // Empty IP and port values are not saved, so a serial drive does not wipe the last
            // Ethernet preferences.
            if (m_drive.CommunicationSettings.IP != string.Empty) {
                App.Options.CommOptions.IP = m_drive.CommunicationSettings.IP;
            }
            // Same rule for the port: only non-empty text replaces the saved value.
            if (m_drive.CommunicationSettings.Port != string.Empty) {
                App.Options.CommOptions.Port = m_drive.CommunicationSettings.Port;
            }

            // Close the view
            this.DialogResult = true;
            // DialogResult is set to true first so the caller can tell an accepted dialog from
            // Cancel.
            this.Close();
        }

        /// <summary>
        /// Fills the window and control captions and the texts the combo logic compares against; it
        /// must run before PopulateMediaComboBox and before the new-drive entry is created.
        /// </summary>
        private void SetLanguageBindings( LanguageManager languageManager )
        {
            try
            {
                // Each caption is looked up by its ID in the language file.
                this.Title = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0154");
                this.BasicSettingsGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0155");
                NEW_DRIVE_NAME = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0167");
                m_serialText = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0168");
                m_ethernetText = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0169");
                // The combined option is built from the two single texts so that btnScan_Click and
                // the media comparisons keep matching in any language.
                m_serialEthernetText = m_serialText + " / " + m_ethernetText;

                this.MediaTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0160");
                this.tbDrive.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0162");
                this.DetailedSettingsGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0163");
                this.ComPortTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0165");
                this.BaudRateTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0166");
                this.IPTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0158");
                this.PortTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0159");
                this.btnScan.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0164");
            }
            catch (Exception ex)
            {
                // Any lookup failure is rethrown as a generic Exception whose message adds a
                // prefix to the original one, which means the dialog cannot be built.
                throw new Exception("Failed to set language specific data. " + ex.Message);
            }
        }

        /// <summary>
        /// Populates the media combobox with available Media types
        /// </summary>
        private void PopulateMediaComboBox()
        {
            // Rebuilds the media list each time it runs, and is called again whenever the drive
            // selection changes.
            try
            {
                comboMedia.Items.Clear();
                // Items are added in this order: combined, Ethernet, serial. Index 0, the
                // fallback, is therefore the combined option.
                string[] media = new string[3] { m_serialEthernetText, m_ethernetText, m_serialText };
                string prefix = string.Empty;

                // prefix holds the drive's own media as display text, or stays empty when its
                // Media is neither Ethernet nor serial.
                if (m_drive != null)
                {
                    if (m_drive.CommunicationSettings.Media == CommunicationSettings.CommunicationType.Ethernet)
                        prefix = m_ethernetText;
                    else if (m_drive.CommunicationSettings.Media == CommunicationSettings.CommunicationType.Serial)
                        prefix = m_serialText;
                }

                // The drive's own media wins over the saved global media. Example: drive Media is
                // Serial and the saved preference matches the Ethernet text; Ethernet is met first
                // and selected, then the serial item matches prefix and replaces it.
                bool itemSettingFound = false;
                bool itemGlobalFound = false;
                foreach (string item in media)
                {
                    ComboBoxItem newItem = new ComboBoxItem();
                    newItem.Content = item;
                    comboMedia.Items.Add(newItem);

                    if (item == prefix)
                    {
                        itemSettingFound = true;
                        comboMedia.SelectedItem = newItem;
                    }

                    // The saved global media is only checked while no drive match has been found
                    // in an earlier item.
                    if (item == App.Options.CommOptions.Media && !itemSettingFound)
                    {
                        itemGlobalFound = true;
                        comboMedia.SelectedItem = newItem;
                    }
                }

                // With no match at all, the first item, the combined option, is selected.
                if (!itemGlobalFound && !itemSettingFound)
                {
                    if (comboMedia.Items.Count > 0)
                        comboMedia.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown with a message prefix, the same way SetLanguageBindings
                // does.
                throw new Exception("Failed to populate media combobox. " + ex.Message);
            }
        }

        /// <summary>
        /// Populates the serial baudrates combobox
        /// </summary>
        private void PopulateSerialBaudRates()
        {
            // Rebuilds the baud list from the rates that m_drive's settings offer.
            comboBauds.Items.Clear();

            bool itemFoundUser = false;
            bool itemFoundGlobal = false;
            // Selection priority matches the media list: the drive's baud rate first, then the
            // saved global rate, then the first entry.
            int[] baudrates = m_drive.CommunicationSettings.GetAvailableBaudrates();
            foreach (int baudrate in baudrates)
            {
                ComboBoxItem item = new ComboBoxItem();
                // The content is the int itself, which is why ExitView parses Content.ToString().
                item.Content = baudrate;
                comboBauds.Items.Add(item);

                if (baudrate == m_drive.CommunicationSettings.Baudrate)
                {
                    itemFoundUser = true;
                    comboBauds.SelectedItem = item;
                }

                if (baudrate == App.Options.CommOptions.BaudRate && !itemFoundUser)
                {
                    itemFoundGlobal = true;
                    comboBauds.SelectedItem = item;
                }
            }

            // With no match, the first rate is selected.
            if (!itemFoundGlobal && !itemFoundUser)
            {
                if (comboMedia.Items.Count > 0)
                    comboBauds.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Enables or disables the comboboxes and textboxes depending on the initial input
        /// </summary>
        /// <param name="modelIsSelected">Did the models collection get loaded</param>
        private void EnableDisableControls(bool modelIsSelected)
        {
            // When true, it enables media and drive selection and shows the serial grid only if
            // serial is the current media; when false, both are disabled and the serial grid is
            // hidden.
            if (modelIsSelected)
            {
                comboMedia.IsEnabled = true;
                comboDrive.IsEnabled = true;

                if (comboMedia.SelectedIndex != -1)
                {
                    string media = (string)((ComboBoxItem)comboMedia.Items[comboMedia.SelectedIndex]).Content;
                    if (media == m_serialText)
                        gridSerial.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                comboMedia.IsEnabled = false;
                comboDrive.IsEnabled = false;
                gridSerial.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Populates the serial com port combobox with available Com Ports
        /// </summary>
        private void PopulateComPorts()
        {
            // Lists ports by friendly name but matches them to the stored port name, so the
            // preselection works while users see readable names.
            comboComports.Items.Clear();

            bool itemFoundUser = false;
            bool itemFoundGlobal = false;
            // Same priority as the other lists: the drive's port, then the saved global port, then
            // the first entry.
            string[] comports = m_drive.CommunicationSettings.GetSerialPortFriendlyNames();
            foreach (string item in comports)
            {
                // The port name behind the friendly name is what gets compared with the stored
                // ComPort values.
                string tmpPortName = m_drive.CommunicationSettings.GetSerialPortName(item);
                ComboBoxItem newItem = new ComboBoxItem();
                newItem.Content = item;
                comboComports.Items.Add(newItem);

                if (tmpPortName == m_drive.CommunicationSettings.ComPort)
                {
                    itemFoundUser = true;
                    comboComports.SelectedItem = newItem;
                }

                if (tmpPortName == App.Options.CommOptions.ComPort && !itemFoundUser)
                {
                    itemFoundGlobal = true;
                    comboComports.SelectedItem = newItem;
                }
            }

            // With no match, the first port is selected.
            if (!itemFoundGlobal && !itemFoundUser)
            {
                if (comboMedia.Items.Count > 0)
                    comboComports.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns is the selected drive is a new drive
        /// </summary>
        /// <returns></returns>
        public bool IsNewDrive()
        {
            // Meant to be read after the dialog closes; the value comes from the last ExitView or
            // Scan.
            return m_isNewDrive;
        }

        /// <summary>
        /// Returns the selected Drive
        /// </summary>
        /// <returns></returns>
        public Drive GetSelectedDrive()
        {
            // After a scan this is the first scanned device; after OK it is the drive chosen in
            // the combo box with the control values applied.
            return m_drive;
        }

        /// <summary>
        /// Returns a list of additional drives
        /// </summary>
        /// <returns></returns>
        public List<Drive> GetAdditionalDrives()
        {
            // The live list is returned, not a copy; it is empty unless a scan selected more than
            // one supported device.
            return m_additionalDrives;
        }

        #region Events

        /// <summary>
        /// Runs once the window is shown, so an automatic scan opens over a visible dialog.
        /// </summary>
        private void CommunicationSettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Points the help system at this dialog's page.
            App.Help.UpdatePage(HelpManager.HelpPages.CommunicationSettings);
            // Do an Autosearch only for new drives
            if (m_createNewDrive && App.Options.CommOptions.AutoScanOn == true)
            {
                // Scans both transports, since the user has not chosen a media yet.
                Scan(true, true);
            }
        }

        /// <summary>
        /// Key-up preview on the window means F1 opens help whichever control has focus.
        /// </summary>
        private void CommunicationSettingsDialog_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                App.Help.OpenPage(HelpManager.HelpPages.CommunicationSettings);
            }
        }

        /// <summary>
        /// On OK Execute code
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void onOKExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing false makes ExitView read every setting from the controls.
            ExitView(false);
        }

        /// <summary>
        /// On OK CanExecute code
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void onOKCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // OK stays disabled unless the chosen media has complete details; the combined
            // serial/Ethernet option never enables it.
            bool ok = false;

            if (comboMedia.SelectedIndex != -1)
            {
                string media = (string)((ComboBoxItem)comboMedia.Items[comboMedia.SelectedIndex]).Content;

                // Serial needs both a baud rate and a COM port selected.
                if (media == m_serialText && comboBauds.SelectedIndex != -1 && comboComports.SelectedIndex != -1)
                    ok = true;

                if (media == m_ethernetText)
                {
                    System.Net.IPAddress temp;
                    ushort p;
                    // Ethernet needs a parsable IP address and a port that fits in 0 to 65535; for
                    // example "502" passes, while "70000" or an empty box fails.
                    if (System.Net.IPAddress.TryParse(textIP.Text, out temp))
                    {
                        if (ushort.TryParse(textPort.Text, out p))
                            ok = true;
                    }
                }
            }

            // WPF requeries this, so OK is enabled or disabled as the inputs change.
            e.CanExecute = ok;
        }

        /// <summary>
        /// On cancel click code
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result tells the caller to ignore the dialog's drive data.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// On scan click code
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            // The selected media limits the scan: serial only, Ethernet only, or both for the
            // combined option.
            if (Convert.ToString(((ComboBoxItem)comboMedia.Items[comboMedia.SelectedIndex]).Content).Equals(m_serialText))
                Scan(true, false);
            else if (Convert.ToString(((ComboBoxItem)comboMedia.Items[comboMedia.SelectedIndex]).Content).Equals(m_ethernetText))
                Scan(false, true);
            else if (Convert.ToString(((ComboBoxItem)comboMedia.Items[comboMedia.SelectedIndex]).Content).Equals(m_serialEthernetText))
                Scan(true, true);
        }

        /// <summary>
        /// Combo drive selection changed code
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void comboDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The new-drive entry has a null Drive, so choosing it keeps the current m_drive; its
            // settings still drive the list defaults.
            if (((DriveComboBoxItem)comboDrive.Items[comboDrive.SelectedIndex]).Drive != null)
                m_drive = ((DriveComboBoxItem)comboDrive.Items[comboDrive.SelectedIndex]).Drive;

            // The lists are refilled so their preselections follow the newly chosen drive.
            PopulateMediaComboBox();
            PopulateComPorts();
            PopulateSerialBaudRates();
        }

        /// <summary>
        /// Combo media index changed event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void comboMedia_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the empty list that exists while PopulateMediaComboBox clears and
            // refills the items.
            if (comboMedia.Items.Count > 0)
            {
                string media = (string)((ComboBoxItem)comboMedia.Items[comboMedia.SelectedIndex]).Content;

                // Both grids are hidden first, so the combined option leaves both hidden.
                gridEthernet.Visibility = System.Windows.Visibility.Hidden;
                gridSerial.Visibility = System.Windows.Visibility.Hidden;

                if (media == m_serialText)
                    gridSerial.Visibility = System.Windows.Visibility.Visible;

                if (media == m_ethernetText)
                {
                    // Shows the drive's own IP and port when set, otherwise the last saved
                    // preferences.
                    if (m_drive.CommunicationSettings.IP != string.Empty)
                        textIP.Text = m_drive.CommunicationSettings.IP;
                    else
                        textIP.Text = App.Options.CommOptions.IP;

                    if (m_drive.CommunicationSettings.Port != string.Empty)
                        textPort.Text = m_drive.CommunicationSettings.Port;
                    else
                        textPort.Text = App.Options.CommOptions.Port;

                    gridEthernet.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// IP Textbox got focus
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void textIP_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marking the event handled and selecting all text lets typing replace the whole IP
            // address.
            e.Handled = true;
            textIP.SelectAll();
        }

        /// <summary>
        /// IP Textbox got mouse capture
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void textIP_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Also handled on mouse capture, so a click into the box selects all the text as well.
            e.Handled = true;
            textIP.SelectAll();
        }

        /// <summary>
        /// Port Textbox got focus
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void textPort_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same select-all behaviour for the port box when it gets keyboard focus.
            e.Handled = true;
            textPort.SelectAll();
        }

        /// <summary>
        /// Port Textbox got mouse capture
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void textPort_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Same select-all behaviour for the port box when it is clicked.
            e.Handled = true;
            textPort.SelectAll();
        }

        #endregion Events
    }

    #region Special ComboBoxItem-Class

    /// <summary>
    /// A combo box item that carries the Drive it stands for; a null Drive marks the new-drive
    /// entry.
    /// </summary>
    class DriveComboBoxItem : ComboBoxItem
    {
        public DriveComboBoxItem()
        {
        }

        /// <summary>
        /// Stays null unless it is set; the constructor sets it for every existing servo drive it
        /// lists.
        /// </summary>
        public Drive Drive
        {
            get;
            set;
        }
    }

    #endregion
}
