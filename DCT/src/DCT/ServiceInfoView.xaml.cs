/*
 * Collects diagnostic data from a connected drive into a new temporary folder, asks the user where
 * to save it, zips the folder, deletes the folder and reports the outcome. Window_Loaded starts
 * RunWorker on a background thread. The worker walks a fixed list of steps, each tied to a row in
 * the list view, and moves each row through Loading to Ready or Failed. Work that must run on the
 * UI thread (drive info, the save dialog, the result box) is posted through the Dispatcher. The
 * worker then busy-waits on m_canContinue until that UI method sets it back to true. A failed step
 * marks its row Failed and logs an event, and the later steps still run.
 */
using GalbeVan;
using System.Windows;
using System.Drawing;
using System.Text;
using System.IO;
using RendaNia.EventReporting;
using RendaNia.SessionLogger;
using RendaNia;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Win32;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Data;
using System.Windows.Controls.Primitives;
using ServiceInfos = App.Drives.ServiceKind;

namespace DCT
{
  /// <summary>
  /// Interaction logic for ServiceInfoView.xaml
  /// </summary>
  public partial class ServiceInfoView : Window
  {
    /// <summary>
    /// Delegate types matching the signatures of the UI-thread methods that the worker posts
    /// through Dispatcher.BeginInvoke.
    /// </summary>
    private delegate void CloseServiceInfoDelegate();
    private delegate void UpdateListViewDelegate();
    private delegate void UpdateInfoMessageDelegate(string message);
    private delegate void ShowResultDelegate();
    private delegate void EnableProgressbarDelegate(bool enabled);
    private delegate void GetDriveInfoDelegate();
    private delegate void GetZipFilePathDelegate();

    /// <summary>
    /// Smallest column width, in pixels, that Thumb_DragDelta allows; UpdateListView also uses it
    /// as a temporary width before switching back to auto size.
    /// </summary>
    private const int COLUMN_MIN_WIDTH = 20;

    /// <summary>
    /// Step switches read by RunWorker; all start true, and RunWorker clears m_saveFaults itself
    /// for MCA and Undefined models.
    /// </summary>
    private bool m_saveCommunicationDiagnostics = true;
    private bool m_saveParametersAndValues = true;
    private bool m_saveFaults = true;
    private bool m_saveEvents = true;
    private bool m_saveDriveInfo = true;
    private bool m_saveGeneralInfo = true;
    private bool m_saveSessionFiles = true;
    
    /// <summary>
    /// Written into the general info file, after its label.
    /// </summary>
    private string m_userComment = string.Empty;
    private string m_applicationVersion = string.Empty;
    private string m_directoryPath = string.Empty;
    /// <summary>
    /// Destination chosen in GetZipFilePath; an empty string means the dialog was cancelled, which
    /// makes RunWorker skip zipping and the result box, and leaves the Email and Open Folder
    /// buttons inert.
    /// </summary>
    private string m_zipFilePath = string.Empty;
    /// <summary>
    /// Starts true and is cleared by RunWorker when any row ends Failed; ShowResult picks the
    /// success or error message from it.
    /// </summary>
    private bool m_result = true;
    /// <summary>
    /// Handshake flag between the worker and the UI thread: the worker sets it false, posts a UI
    /// method, and sleeps in 1 ms steps until that method sets it true.
    /// </summary>
    private bool m_canContinue = true;

    private Thread m_thread;
    private Drive m_drive;
    private ServiceInfoManager m_serviceInfoManager;
    /// <summary>
    /// The row the worker is currently updating; set by SetCurrentServiceInfo and read by the
    /// status setters, the catch blocks and UpdateInfoMessage.
    /// </summary>
    private ServiceInfo m_currentServiceInfo;

    #region Constructor & Init
    /// <summary>
    /// When drive is null the constructor returns before InitializeComponent and Init, so no temp
    /// folder, rows or columns are set up.
    /// </summary>
    public ServiceInfoView(string comment, string applicationVersion, Drive drive)
    {
      m_userComment = comment;
      m_applicationVersion = applicationVersion;

      if (drive == null)
      {
        return;
      }

      m_drive = drive;
      // Lets UpdateInfoMessage show the name of each group the drive reports while a step is
      // loading.
      m_drive.GroupReadyEvent += new Drive.GroupReadyEventDelegate(m_drive_GroupReadyEvent);

      InitializeComponent();
      Init();
    }

    private void Init()
    {
      // The same icon file under the application base directory serves as the window icon and the
      // border image.
      Icon = (ImageSource)RendaNia.WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images\\logo.ico"));
      BorderImage.Source = (ImageSource)RendaNia.WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images\\logo.ico"));

      string title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0291");
      Title = title;
      this.textTitle.Text = title;

      this.EmailButton.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0347");
      this.OpenFolderButton.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0348");
      this.CancelButton.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0349");
            
      // Each window gets its own folder, named by a new GUID, under the temp path; every step
      // writes into it, Zip packs it and DeleteTemp removes it. Any folder already there is
      // deleted first so it starts empty.
      m_directoryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

      if (Directory.Exists(m_directoryPath))
      {
        Directory.Delete(m_directoryPath, true);
      }

      Directory.CreateDirectory(m_directoryPath);

      m_serviceInfoManager = new ServiceInfoManager();
      AddColumns();
      AddServiceInfos();

      // Binding to the manager's collection shows one list row per ServiceInfo added in
      // AddServiceInfos.
      m_listView.ItemsSource = m_serviceInfoManager.ServiceInfos;   
      
      // Passing true as handledEventsToo makes the handler see DragDelta from the header thumbs
      // even after the header has handled it.
      m_listView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.Thumb_DragDelta), true);
    }

    /// <summary>
    /// UpdateListView indexes these columns as 0 and 1, so it depends on their count and order.
    /// </summary>
    private void AddColumns()
    {
      GridViewColumn column = null;

      column = new GridViewColumn();
      column.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0292");
      column.DisplayMemberBinding = new System.Windows.Data.Binding("Info");
      ((GridView)m_listView.View).Columns.Add(column);

      column = new GridViewColumn();
      column.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0293");
      column.DisplayMemberBinding = new System.Windows.Data.Binding("StatusMessage");
      ((GridView)m_listView.View).Columns.Add(column);
    }

    private void AddServiceInfos()
    {
      // The UserComment row has no collecting step; RunWorker marks it Ready straight away, and
      // the comment text goes into the GeneralInfo file.
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.UserComment));
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.CommunicationDiagnostics));
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.ParametersAndValues));

      // The Faults row exists only for models with fault calls (not MCA or Undefined). RunWorker must
      // skip the Faults step under the same rule.
      switch (m_drive.CommunicationSettings.Model)
      {
        case DriveModel.MCA:
        case DriveModel.Undefined:
          break;
        default:
          m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.Faults));
          break;
      }

      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.DriveInfo));
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.GeneralInfo));
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.Events));
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.SessionFiles));
      // The last three rows are processed on every run, whatever the save switches say.
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.ZipFilePath));
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.Zip));
      m_serviceInfoManager.ServiceInfos.Add(new ServiceInfo(ServiceInfos.DeleteTemp));
    }

    /// <summary>
    /// Setting a fixed width and then NaN makes the GridView re-measure each auto-sized column, so
    /// the column widens to fit new status text. Assigning NaN to a column that is already NaN
    /// would not trigger a new measure.
    /// </summary>
    private void UpdateListView()
    {
      ((GridView)m_listView.View).Columns[0].Width = COLUMN_MIN_WIDTH;
      ((GridView)m_listView.View).Columns[0].Width = Double.NaN;
      ((GridView)m_listView.View).Columns[1].Width = COLUMN_MIN_WIDTH;
      ((GridView)m_listView.View).Columns[1].Width = Double.NaN;
    }

    /// <summary>
    /// Runs on the UI thread. The Email and Open Folder buttons are enabled only on the success
    /// path, so a run with any failed row leaves them disabled. m_canContinue is set only after
    /// Show returns, which keeps the worker waiting while the box is open.
    /// </summary>
    private void ShowResult()
    {
      string title = string.Empty;
      string message = string.Empty;
      MessageBoxImage img;

      if (m_result)
      {
        title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0309");
        message = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0310");
        img = MessageBoxImage.Asterisk;

        this.EmailButton.IsEnabled = true;
        this.OpenFolderButton.IsEnabled = true;
      }
      else
      {
        title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0306");
        message = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0311");
        img = MessageBoxImage.Error;
      }

      RendaNia.UIComponents.CustomMessageBox.Show(this, message, title, MessageBoxButton.OK, img);
      m_canContinue = true;
    }

    private void CloseServiceInfo()
    {
      Close();
    }

    /// <summary>
    /// Runs on the UI thread, posted by the DriveInfo step. It polls DriveInfoReady every 100 ms
    /// and gives up after 100 polls, so 100 × 100 ms gives a limit of about 10 seconds. During the
    /// wait the UI thread is asleep. The worker is released even on timeout, and the step then
    /// saves whatever the manager holds.
    /// </summary>
    private void GetDriveInfo()
    {
      InfoBox infoBox = new InfoBox(m_drive);

      infoBox.Start();

      int time = 0;

      while (!infoBox.DriveInfoReady)
      {
        Thread.Sleep(100);
        time++;

        // timeout
        if (time == 100)
        {
          break;
        }
      }

      infoBox.Stop();
      m_canContinue = true;
    }
    #endregion

    #region STATUS
    /// <summary>
    /// Looks up the row by its kind and clears the progress text, so the label for the new step
    /// shows without a group name. Off the UI thread the update is posted asynchronously and may
    /// run after the worker has moved on.
    /// </summary>
    private void SetCurrentServiceInfo(ServiceInfos serviceInfo)
    {
      m_currentServiceInfo = m_serviceInfoManager.GetServiceInfo(serviceInfo);
      
      if (this.Dispatcher.CheckAccess())
      {
        UpdateInfoMessage(string.Empty);
      }
      else
      {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateInfoMessageDelegate(UpdateInfoMessage), string.Empty);
      }
    }

    /// <summary>
    /// Status is assigned on the calling thread; only the column re-fit is posted to the UI thread.
    /// </summary>
    private void SetCurrentServiceInfoStatus(ServiceInfoStatus status)
    {
      m_currentServiceInfo.Status = status;

      if (this.Dispatcher.CheckAccess())
      {
        UpdateListView();
      }
      else
      {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateListViewDelegate(UpdateListView));
      }
    }

    /// <summary>
    /// Ethernet gives a localized label and Serial gives the friendly name of the configured COM
    /// port. Any other media type gives an empty string.
    /// </summary>
    private string GetCommunicationFriendlyName()
    {
      switch (m_drive.CommunicationSettings.Media)
      {
        case GalbeVan.CommunicationSettings.CommunicationType.Ethernet:
          return App.Language.GetValueFromLanguageFileByID("lang_text_dct_0169");
        case GalbeVan.CommunicationSettings.CommunicationType.Serial:
          return m_drive.CommunicationSettings.GetSerialPortFriendlyName(m_drive.CommunicationSettings.ComPort);
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// True only when the drive is online and its Mode is 1. The Faults, DriveInfo, GeneralInfo,
    /// Events and SessionFiles steps throw when this is false, so their rows end Failed.
    /// </summary>
    private bool CanContinue()
    {
      if (m_drive.IsOnline && m_drive.Mode == 1)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Hidden, not Collapsed, keeps the space of the bar and text in the layout when they are
    /// switched off.
    /// </summary>
    private void EnableProgressbar(bool enabled)
    {
      progressBar.IsIndeterminate = enabled;
      
      if (enabled)
      {
        progressBar.Visibility = Visibility.Visible;
        infoTextBlock.Visibility = Visibility.Visible;
      }
      else
      {
        progressBar.Visibility = Visibility.Hidden;
        infoTextBlock.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// The message is appended only for ParametersAndValues and Faults, where it carries the group
    /// name from GroupReadyEvent. Other steps ignore it. Rows with no case here, such as
    /// UserComment and ZipFilePath, get an empty text.
    /// </summary>
    private void UpdateInfoMessage(string message)
    {
      string info = string.Empty;

      switch (m_currentServiceInfo.ServiceInfoEnum)
      {
        case ServiceInfos.CommunicationDiagnostics:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0318");
          break;

        case ServiceInfos.ParametersAndValues:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0319") + " " + message;
          break;

        case ServiceInfos.Faults:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0320") + " " + message;
          break;

        case ServiceInfos.DriveInfo:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0321");
          break;

        case ServiceInfos.GeneralInfo:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0322");
          break;

        case ServiceInfos.Events:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0323");
          break;

        case ServiceInfos.SessionFiles:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0324");
          break;

        case ServiceInfos.Zip:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0325");
          break;

        case ServiceInfos.DeleteTemp:
          info = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0326");
          break;
      }

      infoTextBlock.Text = info;
    }

    /// <summary>
    /// Runs on the UI thread. ShowDialog returns a nullable bool, and only a true result stores the
    /// file name. Cancel or close leaves an empty path, which RunWorker reads as no destination.
    /// m_canContinue is set in every case so the worker's wait always ends.
    /// </summary>
    private void GetZipFilePath()
    {
      SaveFileDialog sfd = new SaveFileDialog();

      sfd.Title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0268");
      sfd.Filter = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0267") + " (.zip)|*.zip";

      bool? result;

      result = sfd.ShowDialog(this);

      if (result.HasValue && result.Value)
      {
        m_zipFilePath = sfd.FileName;
      }
      else
      {
        m_zipFilePath = string.Empty;
      }

      m_canContinue = true;
    }
    #endregion

    #region WORKER
    /// <summary>
    /// Worker thread body. Each step sits in its own try/catch, so one failure does not stop the
    /// later steps. zipOk records whether the user chose a destination.
    /// </summary>
    private void RunWorker()
    {
      bool zipOk = true;

      if (this.Dispatcher.CheckAccess())
      {
        EnableProgressbar(true);
      }
      else
      {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EnableProgressbarDelegate(EnableProgressbar), true);
      }

      m_serviceInfoManager.GetServiceInfo(ServiceInfos.UserComment).Status = ServiceInfoStatus.Ready;

      if (m_saveCommunicationDiagnostics)
      {
        try
        {
          SetCurrentServiceInfo(ServiceInfos.CommunicationDiagnostics);
          SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);

          StringBuilder commDiagnosticsBuilder = new StringBuilder();
          // Tooltip text comes first; AppendLine(NewLine) adds two line breaks. When counters are
          // available, a heading follows, then one "name: value" line per table row, taken from
          // its first two columns.
          commDiagnosticsBuilder.Append(m_drive.DriveTabTooltip);
          commDiagnosticsBuilder.AppendLine(Environment.NewLine);

          if (m_drive.DriveCommunication.GetHMICounters() != null)
          {
            commDiagnosticsBuilder.AppendLine(App.Language.GetValueFromLanguageFileByID("lang_text_dct_0175") + Environment.NewLine);
            DataTable data = m_drive.DriveCommunication.GetHMICounters();

            for (int i = 0; i < data.Rows.Count; i++)
            {
              commDiagnosticsBuilder.AppendLine(data.Rows[i].ItemArray[0].ToString() + ": " + data.Rows[i].ItemArray[1].ToString());
            }
          }

          // append is false, so any file with the row's FileName is overwritten; the text is
          // written as UTF-8.
          TextWriter tw = new StreamWriter(Path.Combine(m_directoryPath, m_currentServiceInfo.FileName), false, System.Text.Encoding.UTF8);
          tw.Write(commDiagnosticsBuilder.ToString());
          tw.Flush();
          tw.Close();

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
        catch (Exception e)
        {
          m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
          EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO11") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
        }
      }

      if (m_saveParametersAndValues)
      {
        try
        {
          SetCurrentServiceInfo(ServiceInfos.ParametersAndValues);
          SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);
          m_drive.LoadParametersAndValuesFromDrive();

          // After the parameters are loaded from the drive, its RootGroup is saved in the
          // PARAM_DPD format to the row's file in the temp folder.
          SaveAs sa = new SaveAs(null, SaveAs.Type.PARAM_DPD, m_drive.CommunicationSettings.Info, Path.Combine(m_directoryPath, m_currentServiceInfo.FileName), m_drive.RootGroup, m_drive.ConvPairTableStorage, m_drive.SDTFormatManager, m_applicationVersion);
          sa.Save();

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
        catch (Exception e)
        {
          m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
          EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO2") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
        }
      }

      // Repeats the model rule from AddServiceInfos, so the worker never selects a Faults row that
      // was not created.
      if (m_saveFaults)
      {
        switch (m_drive.CommunicationSettings.Model)
        {
          case DriveModel.MCA:
          case DriveModel.Undefined:
            m_saveFaults = false;
            break;
        }
      }

      if (m_saveFaults)
      {
        try
        {
          SetCurrentServiceInfo(ServiceInfos.Faults);
          if (!CanContinue())
          {
            throw new Exception(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO10"));
          }

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);
          bool succ = true;
          m_drive.UploadFaultsFromDrive(Drive.FaultType.ALL, ref succ);

          // The drive's FaultGroup is saved in the FAULT_DFD format once all fault types have been
          // uploaded.
          SaveAs sa = new SaveAs(null, SaveAs.Type.FAULT_DFD, m_drive.CommunicationSettings.Info, Path.Combine(m_directoryPath, m_currentServiceInfo.FileName), m_drive.FaultGroup, m_drive.ConvPairTableStorage, m_drive.SDTFormatManager, m_applicationVersion);
          sa.Save();

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
        catch (Exception e)
        {
          m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
          EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO3") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
        }
      }

      if (m_saveDriveInfo)
      {
        try
        {
          SetCurrentServiceInfo(ServiceInfos.DriveInfo);
          if (!CanContinue())
          {
            throw new Exception(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO10"));
          }

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);

          // Cleared before GetDriveInfo is posted, and GetDriveInfo sets it again when done. When
          // the worker is already on the UI thread, GetDriveInfo runs inline and the wait below
          // ends at once.
          m_canContinue = false;

          if (this.Dispatcher.CheckAccess())
          {
            GetDriveInfo();
          }
          else
          {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new GetDriveInfoDelegate(GetDriveInfo));
          }

          while (m_canContinue != true)
          {
            Thread.Sleep(1);
          }

          // The drive info manager writes its collected data to the row's file.
          m_drive.CommunicationSettings.DriveInfoManager.Save(Path.Combine(m_directoryPath, m_currentServiceInfo.FileName));

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
        catch (Exception e)
        {
          m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
          EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO4") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
        }
      }

      if (m_saveGeneralInfo)
      {
        try
        {
          SetCurrentServiceInfo(ServiceInfos.GeneralInfo);
          if (!CanContinue())
          {
            throw new Exception(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO10"));
          }

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);

          StringBuilder generalInfoBuilder = new StringBuilder();
          // Lines in order: user comment, local time as day.month.year hours:minutes:seconds, OS
          // version with the latest .NET framework name, communication name, and the app version
          // from the "appVersion_text" resource.
          generalInfoBuilder.AppendLine(App.Language.GetValueFromLanguageFileByID("lang_text_dct_0312") + " " + m_userComment);
          generalInfoBuilder.AppendLine(App.Language.GetValueFromLanguageFileByID("lang_text_dct_0313") + " " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
          generalInfoBuilder.AppendLine(App.Language.GetValueFromLanguageFileByID("lang_text_dct_0314") + " " + Environment.OSVersion.VersionString + " , .NET " + NETFrameworkManager.LatestFramework.FriendlyName);
          generalInfoBuilder.AppendLine(App.Language.GetValueFromLanguageFileByID("lang_text_dct_0315") + " " + GetCommunicationFriendlyName());
          generalInfoBuilder.AppendLine(App.Language.GetValueFromLanguageFileByID("lang_text_dct_0316") + " " + (string)Application.Current.Resources["appVersion_text"]);

          TextWriter tw = new StreamWriter(Path.Combine(m_directoryPath, m_currentServiceInfo.FileName), false, System.Text.Encoding.UTF8);
          tw.Write(generalInfoBuilder.ToString());
          tw.Flush();
          tw.Close();

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
        catch (Exception e)
        {
          m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
          EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO5") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
        }
      }

      if (m_saveEvents)
      {
        try
        {
          SetCurrentServiceInfo(ServiceInfos.Events);
          if (!CanContinue())
          {
            throw new Exception(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO10"));
          }

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);

          // The event log is written into the temp folder, so events logged by earlier failed
          // steps in this run can appear in it.
          EventStorage.WriteLogFile(true, true, true, Path.Combine(m_directoryPath, m_currentServiceInfo.FileName), m_applicationVersion);

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
        catch (Exception e)
        {
          m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
          EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO6") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
        }
      }

      if (m_saveSessionFiles)
      {
        try
        {
          SetCurrentServiceInfo(ServiceInfos.SessionFiles);
          if (!CanContinue())
          {
            throw new Exception(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO10"));
          }

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);

          // The current session is saved and a new one started before the session file list is
          // read.
          DCTSession.SaveCurrentSession();
          DCTSession.StartNewSession();

          List<FileInfo> files = SessionLogger.SessionFiles;

          foreach (FileInfo info in files)
          {
            // Files are copied under their own names without overwrite, so two session files with
            // the same name would throw and fail the step.
            File.Copy(info.FullName, Path.Combine(m_directoryPath, Path.GetFileName(info.FullName)));
          }

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
        catch (Exception e)
        {
          m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
          EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO12") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
        }
      }

      // Always runs. It uses the same handshake as DriveInfo so the save dialog opens on the UI
      // thread while the worker waits.
      try
      {
        SetCurrentServiceInfo(ServiceInfos.ZipFilePath);
        SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);

        m_canContinue = false;

        if (this.Dispatcher.CheckAccess())
        {
          GetZipFilePath();
        }
        else
        {
          this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new GetZipFilePathDelegate(GetZipFilePath));
        }

        while (m_canContinue != true)
        {
          Thread.Sleep(1);
        }

        // An empty path means the user cancelled; zipOk is cleared, which skips zipping and the
        // result box.
        if (m_zipFilePath.Equals(string.Empty))
        {
          zipOk = false;
          SetCurrentServiceInfoStatus(ServiceInfoStatus.Failed);
        }
        else
        {
          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
      }
      catch (Exception e)
      {
        m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
        EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO7") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
      }

      try
      {
        SetCurrentServiceInfo(ServiceInfos.Zip);

        // If the dialog step threw before zipOk was cleared, zipOk is still true with an empty
        // path. The check below turns that case into a failed Zip row.
        if (zipOk)
        {
          if (m_zipFilePath.Equals(string.Empty))
          {
            throw new Exception("Zip filepath failed.");
          }

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);

          FileHandler.Zip zip = new FileHandler.Zip();
          // Packs the whole temp folder into the chosen zip file.
          zip.CreateZip(m_zipFilePath, m_directoryPath);

          SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
        }
        else
        {
          SetCurrentServiceInfoStatus(ServiceInfoStatus.Failed);
        }
      }
      catch (Exception e)
      {
        m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
        EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO8") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
      }

      // Always runs, even when zipping was skipped, so the collected files are removed in every
      // case.
      try
      {
        SetCurrentServiceInfo(ServiceInfos.DeleteTemp);
        SetCurrentServiceInfoStatus(ServiceInfoStatus.Loading);

        if (Directory.Exists(m_directoryPath))
        {
          Directory.Delete(m_directoryPath, true);
        }

        SetCurrentServiceInfoStatus(ServiceInfoStatus.Ready);
      }
      catch (Exception e)
      {
        m_currentServiceInfo.Status = ServiceInfoStatus.Failed;
        EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("SERVICEINFO9") + RendaNia.EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.USER));
      }

      if (this.Dispatcher.CheckAccess())
      {
        EnableProgressbar(false);
      }
      else
      {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EnableProgressbarDelegate(EnableProgressbar), false);
      }
      
      // The result box appears only when a destination was chosen. Any Failed row clears m_result,
      // and this includes steps that failed because the drive was offline or not in mode 1.
      if (zipOk)
      {
        // Check results
        foreach (ServiceInfo info in m_serviceInfoManager.ServiceInfos)
        {
          if (info.Status == ServiceInfoStatus.Failed)
          {
            m_result = false;
            break;
          }
        }

        // The worker waits here until the user closes the result box, and then the thread ends.
        m_canContinue = false;

        if (this.Dispatcher.CheckAccess())
        {
          ShowResult();
        }
        else
        {
          this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShowResultDelegate(ShowResult));
        }

        while (m_canContinue != true)
        {
          Thread.Sleep(1);
        }             
      }
    }
    #endregion

    #region UI
    /// <summary>
    /// Columns are fitted before the worker starts. The apartment state has to be set before Start.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      UpdateListView();

      m_thread = new Thread(new ThreadStart(RunWorker));
      m_thread.SetApartmentState(ApartmentState.STA);
      m_thread.Start();
    }

    /// <summary>
    /// Closing the window, by Cancel or otherwise, aborts the worker if it was started, wherever it
    /// is in the step sequence.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      lock (this)
      {
        if (m_thread != null)
        {
          m_thread.Abort();
        }
      }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Clamps a header drag to the minimum width; for example, dragging a column down to 12 px sets
    /// it back to 20. Thumbs whose templated parent is not a GridViewColumnHeader are ignored.
    /// </summary>
    private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
      Thumb t = e.OriginalSource as Thumb;

      GridViewColumnHeader header = t.TemplatedParent as GridViewColumnHeader;

      if (null == header)
      {
        return;
      }

      if (header.Column.ActualWidth < COLUMN_MIN_WIDTH)
      {
        header.Column.Width = COLUMN_MIN_WIDTH;
      }
    }

    /// <summary>
    /// The drive may raise this event off the UI thread, so the text update is posted through the
    /// Dispatcher when needed.
    /// </summary>
    private void m_drive_GroupReadyEvent(ItemGroup group)
    {
      if (this.Dispatcher.CheckAccess())
      {
        UpdateInfoMessage(group.GroupName);
      }
      else
      {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateInfoMessageDelegate(UpdateInfoMessage), group.GroupName);
      }
    }

    /// <summary>
    /// Does nothing unless the zip file exists. The recipient is empty, the subject is the company
    /// name, product name and zip file name, and the zip is attached. Failures are logged as user
    /// events.
    /// </summary>
    private void EmailButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (File.Exists(m_zipFilePath))
        {
          RendaNia.MailTo.SendMail("", App.GetCompanyName() + " " + App.GetProductName() + " Service Info - " + Path.GetFileName(m_zipFilePath), "See attachment.", m_zipFilePath);
        }
      }
      catch (Exception ex)
      {
        EventStorage.AddEvent(new DCTEvent(ex.Message, DCTEvent.EventType.USER));
      }
    }

    private void OpenFolderButton_Click(object sender, RoutedEventArgs e)
    {
      if (File.Exists(m_zipFilePath))
      {
        // Explorer's /select switch opens the containing folder with the zip highlighted; the
        // quotes keep paths with spaces intact.
        string args = "/select, \"" + m_zipFilePath + "\"";
        Process.Start("explorer.exe", args);
      }
    }
    #endregion
  }
}
