/*
 * Shows a dialog that lists drives known to the main window whose target identity matches the
 * TargetInfo passed in, and lets the user tick some of them. A 500 ms timer re-reads the main
 * window's AvailableFiles and appends matches not yet listed, so the list only grows while the
 * window is open. The Scan button builds offline drives from a device scan and hands them to the
 * main window; they reach this list only through AvailableFiles on a later tick. After the window
 * closes with OK, SelectedDrives gives the ticked drives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using GalbeVan;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DCT;

namespace App.Drives
{
  /// <summary>
  /// Interaction logic for ConnectionDialogView.xaml
  /// </summary>
  public partial class DriveSelectionWindow2 : Window
  {
    /// <summary>
    /// Backing collection bound to DrivesListView; UpdateDrivesList appends to it and nothing here
    /// removes items, so the view grows as matches appear.
    /// </summary>
    ObservableCollection<DrivesListItem> m_drives;
    /// <summary>
    /// Initial Selected value of every newly listed item; static, so it is shared by every instance
    /// of this window.
    /// </summary>
    static bool m_selectAllAsDefault = false;
    DispatcherTimer m_UpdateViewTimer;
    TargetInfo m_TargetInfo;
    

    /// <summary>
    /// ItemsSource is bound before the first UpdateDrivesList so initial matches show, and the
    /// timer starts last; any failure is rethrown as a new Exception carrying only the original
    /// message text.
    /// </summary>
    public DriveSelectionWindow2(TargetInfo m_TargetInfo)
    {
      try
      {
        InitializeComponent();
        this.m_TargetInfo = m_TargetInfo;

        m_drives = new ObservableCollection<DrivesListItem>();
        DrivesListView.ItemsSource = m_drives;
        UpdateDrivesList();
        InitializeLanguage(AppSettings.MessageCatalog);
        m_UpdateViewTimer = new DispatcherTimer();
        m_UpdateViewTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
        m_UpdateViewTimer.Tick += new EventHandler(m_UpdateViewTimer_Tick);
        m_UpdateViewTimer.Start();
        // Stops the timer when the window closes so ticks no longer reach this window.
        this.Closed += (s, args) => m_UpdateViewTimer.Stop();
      }
      catch (Exception ex)
      {
        throw new Exception("Error in ConnectionDialogView -> Constructor -> : "+ex.Message);
      }
    }

    void m_UpdateViewTimer_Tick(object sender, EventArgs e)
    {
      UpdateDrivesList();
    }

    void InitializeLanguage(LocalizationManager langDef)
    {
      Title = langDef.LookupText("STR_ConnectionDialog");

      // Requires DrivesListView to use a GridView with at least three columns; only the headers of
      // columns 1 and 2 are set.
      HeaderText.Text = langDef.LookupText("STR_ConnectionDialog_AvailableTargets");
      ((GridView)DrivesListView.View).Columns[1].Header = langDef.LookupText("STR_ConnectionDialog_Column_String_2");
      ((GridView)DrivesListView.View).Columns[2].Header = langDef.LookupText("STR_ConnectionDialog_Column_String_1");
      OkButton.Content = langDef.LookupText("STR_Ok");
      ScanButton.Content = langDef.LookupText("STR_ConnectionDialog_ScanButton");
      OpenFileButton.Content = langDef.LookupText("STR_ConnectionDialog_OpenFile");
    }

    private void UpdateDrivesList()
    {
      try
      {
        // Requires the application's main window to be a MainWindow3; otherwise the cast throws
        // and the error is rethrown below.
        List<Drive> availableDriveList = ((MainWindow3)Application.Current.MainWindow).AvailableFiles;

        lock (m_drives)
        {
          foreach (Drive drive in availableDriveList)
          {
            // A drive is added only if it is not already listed and its TargetInfo matches the one
            // this dialog was opened with.
            if (IsNewDrive(drive))
              if (CompareSelectedFileWithExistingOfflineFiles(this.m_TargetInfo, drive.CommunicationSettings.TargetInfo))
                m_drives.Add(new DrivesListItem(m_selectAllAsDefault, drive.DriveName, drive));
          }
        }
        // OK is enabled once at least one drive is listed, even if none is ticked; OKButton_Click
        // handles that case.
        if (m_drives.Count > 0)
          OkButton.IsEnabled = true;
        else
          OkButton.IsEnabled = false;
      }
      catch (Exception ex)
      {
        throw new Exception("Error in ConnectionDialogView -> UpdateDrivesList -> : " + ex.Message);
      }
    }


    
    /// <summary>
    /// Returns true only when every check passes: both infos and their version infos are non-null,
    /// the selected Brand equals the connected DeviceType as text, and DriveType,
    /// DescriptionNumber, SegmentLabel and CustomerCode are equal. Two targets differing only in
    /// CustomerCode give false, as does any null.
    /// </summary>
    bool CompareSelectedFileWithExistingOfflineFiles(TargetInfo selected, TargetInfo connectedDevice)
    {
      if(selected != null)
        if (connectedDevice != null)
          if (selected.MCAVersionInfos != null)
            if (connectedDevice.MicroVersionInfos != null)
              if (selected.MCAVersionInfos.Brand == connectedDevice.DeviceType.ToString())
                if(selected.MCAVersionInfos.DriveType == connectedDevice.MicroVersionInfos.DriveType)
                  if(selected.MCAVersionInfos.DescriptionNumber == connectedDevice.MicroVersionInfos.DescriptionNumber)
                    if(selected.MCAVersionInfos.SegmentLabel == connectedDevice.MicroVersionInfos.SegmentLabel)
                      if (selected.MCAVersionInfos.CustomerCode == connectedDevice.MicroVersionInfos.CustomerCode)
                        return true;
      return false;
    }

    /// <summary>
    /// Compares each listed item's DriveObject with == so a drive already shown is not added again
    /// on later ticks.
    /// </summary>
    bool IsNewDrive(Drive drive)
    {
      foreach (DrivesListItem item in this.m_drives)
      {
        if (item.DriveObject == drive)
          return false;
      }
      return true;
    }




    /// <summary>
    /// Builds a new list on each call, holding the DriveObject of each ticked item in list order.
    /// </summary>
    List<Drive> SelectedDrivesList()
    {
      List<Drive> selectedList = new List<Drive>();

      foreach (DrivesListItem item in this.m_drives)
      {
        if (item.Selected)
          selectedList.Add(item.DriveObject);
      }
      return selectedList;
    }
    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
      // No ticked drive yields DialogResult false, so the caller sees a cancel; setting
      // DialogResult requires the window to have been opened with ShowDialog.
      if (this.SelectedDrivesList().Count == 0)
      {
        this.DialogResult = false;
      }
      else
        this.DialogResult = true;
      this.Close();
    }

    private void ScanButton_Click(object sender, RoutedEventArgs e)
    {

      List<string> supportedMCA = new List<string> { "DCX", "MCB" };
      DeviceScan.VisibleColumns columns = (DeviceScan.VisibleColumns)Application.Current.Resources["VisibleColumns"];
      DeviceScan.DeviceScanView dialog = new DeviceScan.DeviceScanView(AppSettings.CommunicationTimeout, AppSettings.AppConfig.CommOptions.ComPort, this.Style, false,supportedMCA, DeviceScan.DeviceList.SupportedDevices, columns, (System.Windows.Data.XmlDataProvider)Application.Current.MainWindow.FindResource("DataProvider"), true, true);
      dialog.Owner = Application.Current.MainWindow;
      // The dialog's result is not checked; whatever SelectedList holds afterwards is converted.
      bool? result = dialog.ShowDialog();

      List<Drive> scanedTargetList = new List<Drive>();

      for (int i = 0; i < dialog.SelectedList.Count; i++)
      {     
        // Each scanned entry becomes an offline Drive whose TargetInfo is built from the scan
        // fields and whose TargetUnitID is derived from that TargetInfo.
        Drive scanedTarget = new Drive(GalbeVan.DriveProperties.DriveKind.Offline, AppSettings.CommunicationTimeout);
        scanedTarget.CommunicationManager.SetCommInterface(dialog.SelectedList[i].Connection);
        scanedTarget.CommunicationSettings.TargetInfo = new TargetInfo(dialog.SelectedList[i].DriveModelType, dialog.SelectedList[i].DriveName, dialog.SelectedList[i].Brand, dialog.SelectedList[i].DriveType, dialog.SelectedList[i].MCode, dialog.SelectedList[i].SerialNumber, dialog.SelectedList[i].DescriptionNumber, dialog.SelectedList[i].DeviceType, dialog.SelectedList[i].CustomerCode, dialog.SelectedList[i].SegmentLabel);
        scanedTarget.CommunicationSettings.TargetUnitID = scanedTarget.CommunicationSettings.TargetInfo.GetTargetUnitID();

        // RS232 sets the COM port, Ethernet sets the port and adapter name; any other connection
        // type sets neither.
        if (dialog.SelectedList[i].Connection.Type == VFC.CommInterfaces.CommInterfaceDef.Modems.RS232)
        {
          scanedTarget.CommunicationSettings.ConnectionType = CommunicationModes.CommunicationMode.RS232;
          scanedTarget.CommunicationSettings.COM_Port = dialog.SelectedList[i].Connection.Port;
        }
        else if (dialog.SelectedList[i].Connection.Type == VFC.CommInterfaces.CommInterfaceDef.Modems.Ethernet)
        {
          scanedTarget.CommunicationSettings.ConnectionType = CommunicationModes.CommunicationMode.Ethernet;
          scanedTarget.CommunicationSettings.ETH_Port = dialog.SelectedList[i].Connection.Port;
          scanedTarget.CommunicationSettings.SelectedEthernetDeviceName = dialog.SelectedList[i].Connection.EthernetPort.ToString();
        }
        scanedTarget.CommunicationSettings.SelectedDevice = dialog.SelectedList[i].Connection.Device;
        scanedTarget.DontLoadTreeAtStartUp = true;
        scanedTargetList.Add(scanedTarget);
      }
      ((MainWindow3)Application.Current.MainWindow).ProcessDrives(scanedTargetList, true);
    }

    /// <summary>
    /// Meant to be read after the dialog closes; each read rebuilds the list from the current tick
    /// states.
    /// </summary>
    public List<GalbeVan.Drive> SelectedDrives
    {
      get
      {
        return this.SelectedDrivesList();
      }
    }

    private void OpenFileButton_Click(object sender, RoutedEventArgs e)
    {
      Drive openedDrive = ((MainWindow3)Application.Current.MainWindow).OpenFileFunc();
    }
  }
}
