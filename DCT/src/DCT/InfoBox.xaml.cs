/*
 * Builds a tree of drive information for one drive, shows it in a window and, for a live device,
 * keeps the values refreshed in the background. The constructor calls Init, which prepares the
 * drive's DriveInfoManager with the window title. When the window loads, Start fills the manager's
 * root group with target rows plus either model-specific device rows or file rows, and puts that
 * root into the tree view. For devices a worker thread then reads every readable item once, and
 * after that re-reads the items marked for update every two seconds. The worker holds lock(this)
 * around each read, and Stop aborts the thread under the same lock when the window closes; item
 * lists are copied while the manager's DriveInfos collection is locked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalbeVan;
using RendaNia;
using System.Threading;
using RendaNia.EventReporting;
using System.IO;
using CommUtils;

namespace DCT
{
    /// <summary>
    /// Interaction logic for InfoBox.xaml
    /// </summary>
    public partial class InfoBox : Window
    {
        /// <summary>
        /// Holds the background reader; it stays null for File and Monitor drives, because Start
        /// only creates it for devices, and Stop checks for that.
        /// </summary>
        private Thread m_updateThread = null;
        /// <summary>
        /// The drive whose CommunicationSettings, DriveProperties and DriveCommunication every
        /// method here reads; it is assigned once, in the constructor.
        /// </summary>
        private Drive m_drive = null;

        /// <summary>
        /// With a null drive the constructor returns before InitializeComponent and Init, so the
        /// window is left without its XAML content and without an initialised info manager.
        /// </summary>
        public InfoBox(Drive drive)
        {
            if (drive == null)
                return;
            m_drive = drive;
            // InitializeComponent must come before Init, because Init writes to BorderImage and
            // textTitle, which exist only after the XAML has been loaded.
            this.InitializeComponent();
            Init();
        }

        private void Init()
        {
            // The window icon and the border image are both loaded from Images\logo.ico under the
            // application base directory, so they do not depend on the current working directory.
            this.Icon = WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\logo.ico"));
            this.BorderImage.Source = WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\logo.ico"));
            String title = App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0115);
            this.Title = title;
            this.textTitle.Text = this.Title;

            // Passes the localised title to the drive's info manager before Start adds any groups
            // to its root group.
            m_drive.CommunicationSettings.DriveInfoManager.Init(this.Title);
        }

        /// <summary>
        /// Creates the group of three local rows (drive name, brand, drive type) with ids -1, -2
        /// and -3. Their values are taken from the drive now and written again by UpdateInfos on
        /// each pass, looked up by those same ids. Because they are clsID values that are not above
        /// zero, the read lists never hand them to the drive.
        /// </summary>
        private DriveInfoGroup AddTargetInfos()
        {
            DriveInfoGroup targetGroup = new DriveInfoGroup(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0196));
            targetGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0119), m_drive.CommunicationSettings.Info.DriveName, new clsID(-1), false));
            targetGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0120), m_drive.CommunicationSettings.Info.Brand, new clsID(-2), false));
            targetGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0118), m_drive.CommunicationSettings.Info.DriveType, new clsID(-3), false));
            
            return targetGroup;
        }

        /// <summary>
        /// Chooses the label and value for the communication row from the connection media: for
        /// Ethernet the IP, for Serial the COM port.
        /// </summary>
        private void GetCommunicationInfo(out string communicationName, out string communicationValue)
        {
            switch (m_drive.CommunicationSettings.Media)
            {
                case GalbeVan.CommunicationSettings.CommunicationType.Ethernet:
                    communicationName = App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0116);
                    communicationValue = m_drive.CommunicationSettings.IP;
                    break;
                case GalbeVan.CommunicationSettings.CommunicationType.Serial:
                    communicationName = App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0117);
                    communicationValue = m_drive.CommunicationSettings.ComPort;
                    break;
                // Any other media gives an empty label and an empty value, so the row still gets
                // added, just blank.
                default:
                    communicationName = string.Empty;
                    communicationValue = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Builds the model-specific groups and attaches them, together with the given target
        /// group, to the manager's root group. Rows with an empty value and a positive clsID, or
        /// with a clsMtr identifier, are placeholders that the worker fills from the drive. Rows
        /// with clsID(0) keep the value given here.
        /// </summary>
        private void AddDeviceSpecificInfos(DriveInfoGroup generalGroup)
        {
            DriveInfoGroup firmwareInfos = new DriveInfoGroup(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0195));
            DriveInfoGroup mcaSWVersions = new DriveInfoGroup(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0129));
            DriveInfoGroup dspInfos = new DriveInfoGroup(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0355));

            String commName;
            String commValue;
            // A model that is not listed adds nothing, and not even generalGroup is attached to
            // the root in that case.
            switch (m_drive.CommunicationSettings.Model)
            {
                case DriveModel.NT_0150_V103:
                case DriveModel.NT_0300_V103:
                    // Generelles
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0130), string.Empty, new clsID(837), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0131), string.Empty, new clsID(838), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0127), m_drive.CommunicationSettings.Info.MicroVersionInfos.APIFirmwareInterface, new clsID(0), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0338), string.Empty, new clsID(2314), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0126), string.Empty, new clsID(835), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0339), string.Empty, new clsID(2315), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0128), string.Empty, new clsID(834), false));

                    // MCA/MCSW-Version
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0340), m_drive.CommunicationSettings.Info.MicroVersionInfos.MCASWID, new clsID(0), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0341), m_drive.CommunicationSettings.Info.MicroVersionInfos.MCASWVersion, new clsID(0), false));

                    // MCA-Compilation-Date/-Time
                    DriveInfoItem microDate = new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0344), m_drive.CommunicationSettings.Info.MicroVersionInfos.Date, new clsID(0), false);
                    microDate.FailedToRead = true;
                    mcaSWVersions.AddElement(microDate);
                    DriveInfoItem microTime = new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0346), m_drive.CommunicationSettings.Info.MicroVersionInfos.Time, new clsID(0), false);
                    microTime.FailedToRead = true;
                    mcaSWVersions.AddElement(microTime);

                    // Only the dspInfos rows pass true as the fourth constructor argument in this
                    // method; every other row passes false.
                    dspInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0132), string.Empty, new clsID(839), true));
                    dspInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0133), string.Empty, new clsID(827), true));
                    dspInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0134), string.Empty, new clsID(828), true));
                    dspInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0135), string.Empty, new clsID(829), true));

                    // Communication
                    GetCommunicationInfo(out commName, out commValue);
                    dspInfos.AddElement(new DriveInfoItem(commName, commValue, new clsID(-4), false));

                    DriveInfoGroup additionalVersion = new DriveInfoGroup(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0356));
                    additionalVersion.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0357), string.Empty, new clsID(2360), false));
                    additionalVersion.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0358), string.Empty, new clsID(2361), false));

                    // The NT branch attaches four groups in this order: target, MCA versions,
                    // additional version, DSP. firmwareInfos is built but not attached here.
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(generalGroup);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(mcaSWVersions);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(additionalVersion);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(dspInfos);

                    break;


                // The VFC branch fills package rows from MondeoVersionInfos and puts date,
                // compiled-by, info and serial number into the target group, so they show
                // alongside the drive name.
                case DriveModel.VFC_10100_E_BV_200:
                    // General    
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0122), m_drive.CommunicationSettings.Info.MondeoVersionInfos.SWPackageID, new clsID(0), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0123), m_drive.CommunicationSettings.Info.MondeoVersionInfos.SWPackageVersion, new clsID(0), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0124), m_drive.CommunicationSettings.Info.MondeoVersionInfos.SWPackageRC, new clsID(0), false));
                    mcaSWVersions.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0125), m_drive.CommunicationSettings.Info.MondeoVersionInfos.SWPackageName, new clsID(0), false));
                    generalGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0344), m_drive.CommunicationSettings.Info.MondeoVersionInfos.Date, new clsID(0), false));
                    generalGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0345), m_drive.CommunicationSettings.Info.MondeoVersionInfos.CompiledBy, new clsID(0), false));
                    generalGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0343), m_drive.CommunicationSettings.Info.MondeoVersionInfos.Info, new clsID(0), false));
                    generalGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0365), m_drive.CommunicationSettings.Info.MondeoVersionInfos.SerialNumber, new clsID(0), false));

                    // The application number string selects the firmware parameter block: for
                    // example "2" gives clsMtr(402, 2, 1) through clsMtr(402, 2, 6). If parsing
                    // fails, no rows are added, but the empty firmwareInfos group is still
                    // attached below.
                    int currentApplication = 1;
                    if (int.TryParse(m_drive.CommunicationSettings.Info.MondeoVersionInfos.CurrentApplicationNumber, out currentApplication))
                    {
                        // Application
                        firmwareInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0129), string.Empty, new clsMtr(400 + currentApplication, 2, 1), false));
                        firmwareInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0357), string.Empty, new clsMtr(400 + currentApplication, 2, 2), false));
                        firmwareInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0358), string.Empty, new clsMtr(400 + currentApplication, 2, 3), false));
                        firmwareInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0359), string.Empty, new clsMtr(400 + currentApplication, 2, 4), false));
                        firmwareInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0360), string.Empty, new clsMtr(400 + currentApplication, 2, 5), false));
                        firmwareInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0361), string.Empty, new clsMtr(400 + currentApplication, 2, 6), false));
                    }
                    
                    // FPGA
                    dspInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0132), string.Empty, new clsID(2300), true));
                    dspInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0139), string.Empty, new clsID(2296), true));
                    dspInfos.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0140), string.Empty, new clsMtr(300, 2, 2), true));

                    // Communication
                    GetCommunicationInfo(out commName, out commValue);
                    dspInfos.AddElement(new DriveInfoItem(commName, commValue, new clsID(-4), false));
                    
                    // Rows built with a non-STANDARD item type use clsID(0), so GetDriveInfos
                    // skips them. GetExtraDriveInfos collects them instead, so they are read only
                    // on the initial full pass. The clsMtr(73, 2, x) rows in these groups do go
                    // through the normal reads.
                    DriveInfoGroup mondeo2PlusInfo = new DriveInfoGroup(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0362));
                    mondeo2PlusInfo.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0364), string.Empty, new clsID(0), false, DriveInfoItem.DriveInfoItemType.MONDEO_ENGINEERING_SW_VERSION));
                    mondeo2PlusInfo.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0365), string.Empty, new clsID(0), false, DriveInfoItem.DriveInfoItemType.MONDEO_ENGINEERING_SW_SERIAL_NUMBER));
                    mondeo2PlusInfo.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0357), string.Empty, new clsMtr(73, 2, 1), false));

                    DriveInfoGroup engSubVersion = new DriveInfoGroup(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0356));
                    engSubVersion.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0364), string.Empty, new clsID(0), false, DriveInfoItem.DriveInfoItemType.MONDEO_ADDITIONAL_SW_VERSION));
                    engSubVersion.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0365), string.Empty, new clsID(0), false, DriveInfoItem.DriveInfoItemType.MONDEO_ADDITIONAL_SW_SERIAL_NUMBER));
                    engSubVersion.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0357), string.Empty, new clsMtr(73, 2, 2), false));
                    
                    DriveInfoGroup serialNumber = new DriveInfoGroup(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0363));
                    serialNumber.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0365), string.Empty, new clsID(0), false, DriveInfoItem.DriveInfoItemType.MONDEO_COMPLETE_DEVICE_SERIALNUMBER));

                    // The VFC branch attaches seven groups in this order: target, package
                    // versions, engineering, additional version, serial number, firmware, DSP.
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(generalGroup);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(mcaSWVersions);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(mondeo2PlusInfo);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(engSubVersion);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(serialNumber);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(firmwareInfos);
                    m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(dspInfos);

                    break;
            }
        }

        /// <summary>
        /// For File and Monitor drives, adds the file name, its directory and the stored date to
        /// the target group, but only when FilePath is not the empty string. The group is attached
        /// to the root either way, so an empty path leaves just the three target rows. All of these
        /// rows use clsID(0), so none of them is ever read from the drive.
        /// </summary>
        private void AddFileSpecificInfos(DriveInfoGroup generalGroup)
        {
            string filePath = m_drive.DriveProperties.FilePath;
            if (filePath != string.Empty)
            {
                generalGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0141), Path.GetFileName(filePath), new clsID(0), false));
                generalGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0142), Path.GetDirectoryName(filePath), new clsID(0), false));
                generalGroup.AddElement(new DriveInfoItem(App.Language.GetValueFromLanguageFileByID(LanguageIDS.lang_text_dct_0143), m_drive.DriveProperties.Date, new clsID(0), false));
            }

            m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup.AddElement(generalGroup);
        }

        /// <summary>
        /// Copies the readable items into a new list while the manager's DriveInfos collection is
        /// locked. The drive read then walks this copy without holding that lock.
        /// </summary>
        private List<DriveInfoItem> GetDriveInfos()
        {
            List<DriveInfoItem> driveInfos = new List<DriveInfoItem>();

            lock (m_drive.CommunicationSettings.DriveInfoManager.DriveInfos)
            {
                foreach (DriveInfoItem info in m_drive.CommunicationSettings.DriveInfoManager.DriveInfos)
                {
                    // Any identifier that is not a clsID always passes. A clsID passes only when
                    // its ID is above zero: clsID(837) is kept, while clsID(0) and clsID(-4) are
                    // skipped.
                    if (!(info.MTR is clsID) || info.MTR.ID > 0)
                    {
                        driveInfos.Add(info);
                    }
                }
            }

            return driveInfos;
        }

        /// <summary>
        /// Collects the items whose Type is not STANDARD, which are the Mondeo engineering,
        /// additional and device serial-number rows. Their ids are not checked here.
        /// </summary>
        private List<DriveInfoItem> GetExtraDriveInfos()
        {
            List<DriveInfoItem> driveInfos = new List<DriveInfoItem>();

            lock (m_drive.CommunicationSettings.DriveInfoManager.DriveInfos)
            {
                foreach (DriveInfoItem info in m_drive.CommunicationSettings.DriveInfoManager.DriveInfos)
                {
                    if (info.Type != DriveInfoItem.DriveInfoItemType.STANDARD)
                    {
                        driveInfos.Add(info);
                    }
                }
            }

            return driveInfos;
        }

        /// <summary>
        /// Uses the same id filter as GetDriveInfos and also requires Update to be true, so the
        /// periodic passes re-read only those items.
        /// </summary>
        private List<DriveInfoItem> GetDriveInfosForUpdate()
        {
            List<DriveInfoItem> driveInfos = new List<DriveInfoItem>();

            lock (m_drive.CommunicationSettings.DriveInfoManager.DriveInfos)
            {
                foreach (DriveInfoItem info in m_drive.CommunicationSettings.DriveInfoManager.DriveInfos)
                {
                    if (!(info.MTR is clsID) || info.MTR.ID > 0)
                    {
                        if (info.Update)
                        {
                            driveInfos.Add(info);
                        }
                    }
                }
            }

            return driveInfos;
        }

        /// <summary>
        /// Is called by RunWorker and reads all info values
        /// </summary>
        private void UpdateInfos(bool readAll)
        {
            // Every failure inside a pass is caught below, so one bad read does not end the
            // RunWorker loop; the next pass runs after the sleep.
            try
            {
                // The target rows are refreshed from the drive's cached Info on every pass, in
                // both full and update mode, because they are never part of a drive read.
                m_drive.CommunicationSettings.DriveInfoManager.GetDriveInfo(-1).Value = m_drive.CommunicationSettings.Info.DriveName;
                m_drive.CommunicationSettings.DriveInfoManager.GetDriveInfo(-2).Value = m_drive.CommunicationSettings.Info.Brand;
                m_drive.CommunicationSettings.DriveInfoManager.GetDriveInfo(-3).Value = m_drive.CommunicationSettings.Info.DriveType;
                // Only devices have the -4 communication row, so it is only written for them.
                if (m_drive.DriveProperties.Type == DriveProperties.DriveType.Device)
                {
                    string commName;
                    string commValue;
                    GetCommunicationInfo(out commName, out commValue);
                    m_drive.CommunicationSettings.DriveInfoManager.GetDriveInfo(-4).Value = commValue;
                }

                switch (m_drive.DriveProperties.Type)
                {
                    case DriveProperties.DriveType.Device:
                        switch (m_drive.CommunicationSettings.Model)
                        {
                            case DriveModel.NT_0150_V103:
                            case DriveModel.NT_0300_V103:
                                // lock(this) covers the whole read call. Stop takes the same lock
                                // before aborting, so the abort happens between reads and not
                                // during one.
                                lock (this)
                                {
                                    if (readAll)
                                    {
                                        m_drive.DriveCommunication.ReadMicroDriveInfoValues(GetDriveInfos());
                                    }
                                    else
                                    {
                                        m_drive.DriveCommunication.ReadMicroDriveInfoValues(GetDriveInfosForUpdate());
                                    }
                                }

                                break;
                            case DriveModel.VFC_10100_E_BV_200:
                                lock (this)
                                {
                                    if (readAll)
                                    {
                                        m_drive.DriveCommunication.ReadMondeoDriveInfoValues(GetDriveInfos());
                                        // The extra Mondeo items are read only on the full pass,
                                        // after the standard items; the two-second passes skip
                                        // them.
                                        m_drive.DriveCommunication.ReadReadMondeoExtraInfo(GetExtraDriveInfos());
                                    }
                                    else
                                    {
                                        m_drive.DriveCommunication.ReadMondeoDriveInfoValues(GetDriveInfosForUpdate());
                                    }
                                }
                                break;
                        }
                        break;
                    // File and Monitor drives have no live connection, so a pass only refreshes
                    // the target rows. Start does not launch the worker for them in any case.
                    case DriveProperties.DriveType.File:
                        break;
                    case DriveProperties.DriveType.Monitor:
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is stored as an event built from the COMM23 definition text plus the
                // formatted exception message, and the pass then returns normally.
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM23") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Error));
            }
        }

        /// <summary>
        /// Thread worker function which triggers reading of infos and update them in GUI
        /// </summary>
        private void RunWorker()
        {
            // The first pass reads every readable item, including the extra Mondeo items; after
            // that each pass reads only the items flagged for update. The loop has no exit
            // condition, and Stop aborting the thread is what ends it.
            UpdateInfos(true);
            while (true)
            {
                UpdateInfos(false);
                // Sets the refresh period: there are about two seconds between the end of one pass
                // and the start of the next, so the actual interval grows with the time each read
                // takes.
                Thread.Sleep(2000);
            }
        }
        
        private DriveInfoTreeItem FindDriveInfoTreeItem(DriveInfoGroup group)
        {
            for (int index = 0; index < this.m_treeView.Items.Count; index++)
            {
                DriveInfoTreeItem foundItem = FindDriveInfoTreeItem(this.m_treeView.Items[index] as DriveInfoTreeItem, group);
                if (foundItem != null)
                {
                    return foundItem;
                }
            }

            return null;
        }

        private DriveInfoTreeItem FindDriveInfoTreeItem(DriveInfoTreeItem node, DriveInfoGroup group)
        {
            if (node == null)
                return null;

            if (node.DriveInfoElement == group)
            {
                return node;
            }
            for (int index = 0; index < node.Items.Count; index++)
            {
                DriveInfoTreeItem foundItem = FindDriveInfoTreeItem(node.Items[index] as DriveInfoTreeItem, group);
                if (foundItem != null)
                {
                    return foundItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Called from Window_Loaded, after the constructor's Init. It fills the root group
        /// according to the drive type, shows it, and starts background reading only for devices.
        /// Each call adds the groups again, so it is meant to run once per window.
        /// </summary>
        public void Start()
        {
            switch (m_drive.DriveProperties.Type)
            {
                case DriveProperties.DriveType.Device:
                    this.AddDeviceSpecificInfos(this.AddTargetInfos());
                    break;
                case DriveProperties.DriveType.File:
                case DriveProperties.DriveType.Monitor:
                    this.AddFileSpecificInfos(this.AddTargetInfos());
                    break;
            }

            // The tree view gets one root node wrapping the manager's root group, which by now
            // holds every group added above.
            this.m_treeView.Items.Add(new DriveInfoTreeItem(m_drive.CommunicationSettings.DriveInfoManager.RootDriveInfoGroup));
            
            if (m_drive.DriveProperties.Type == DriveProperties.DriveType.Device)
            {
                // The worker is created only after the tree has been populated, so its first full
                // read already sees every item.
                this.m_updateThread = new Thread(RunWorker);
                this.m_updateThread.Start();
            }
        }

        public void Stop()
        {
            lock (this)
            {
                // For File and Monitor drives, and for a window that was never loaded, no thread
                // exists and Stop does nothing.
                if (this.m_updateThread != null)
                {
                    // Abort is done under lock(this). The worker takes the same lock around each
                    // Micro and Mondeo read, so a thread abort cannot land inside a drive read
                    // call.
                    this.m_updateThread.Abort();
                }
            }
        }

        /// <summary>
        /// Passes through the manager's IsReady flag; this window never sets that flag itself.
        /// </summary>
        public bool DriveInfoReady
        {
            get { return m_drive.CommunicationSettings.DriveInfoManager.IsReady; }
        }

        /// <summary>
        /// Building the tree on Loaded, and not in the constructor, means the XAML tree view
        /// already exists when Start adds to it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Start();
        }

        /// <summary>
        /// Closing is where the worker is stopped, so closing the window by any route, including
        /// Button_Click, ends background reading.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Stop();
        }

        /// <summary>
        /// Close raises Window_Closing, which in turn calls Stop.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private delegate void UpdateTreeViewDelegate();
    }
}
