/*
 * A WPF tab that asks its owner to close it, lets a drive's monitor signal group be dragged
 * between tab headers, and exposes drive status indicators for binding. The drive given to the
 * constructor is the shared state that nearly every member checks. The first MouseEnter wires
 * drag/drop handlers onto a TextBlock header, and m_IsMouseDown links the header press to the next
 * MouseMove. OnApplyTemplate wires the close button, makes the tab its own DataContext and, in
 * Compact mode, subscribes to drive status changes. Those changes are sent to the dispatcher,
 * where NotifyDriveProperties raises PropertyChanged so the bound indicator, tooltip and brush
 * getters are read again.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using App.Drives;
using RendaNia.EventReporting;
using DriveKey = GalbeVan.Drive;
using MainWindow3 = DCT.MainWindow;

namespace DCT
{
    /// <summary>
    /// The class raises its own PropertyChanged because OnApplyTemplate makes the tab the
    /// template's DataContext, so template bindings to the Drive* properties refresh only through
    /// NotifyDriveProperties.
    /// </summary>
    public class TabItemWithClose : TabItem, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves Key and drivePerTab null and tabMode at Default, so DriveStatusVisible returns
        /// Hidden and NotifyDriveProperties does nothing.
        /// </summary>
        public TabItemWithClose()
            : base()
        {
        }

        /// <summary>
        /// Only this constructor stores a drive and hooks MouseEnter. Tabs built without a drive
        /// never get drag/drop on the header, and every indicator property falls back to its
        /// unknown or hidden value.
        /// </summary>
        public TabItemWithClose(TabModeKind mode, 
                                GalbeVan.Drive drive)
            : base()
        {
            tabMode = mode;
            // Key and drivePerTab hold the same drive. Internal logic reads only drivePerTab, and
            // Key is the public read-only view of it.
            Key = drive;
            drivePerTab = drive;
            // Header handlers are wired later, on MouseEnter, because this constructor never sets
            // Header and the handler has to find it already present.
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(TabItemWithClose_MouseEnter);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event für das INotifyPropertyChanged Interface.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        private void OnPropertyChanged(string info)
        {
            // With no subscriber the event field is null, so the check keeps an unbound tab from
            // throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this,
                                       new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Set only by the drive constructor. The private setter means outside code cannot point
        /// Key at a different drive than the one drivePerTab holds.
        /// </summary>
        public DriveKey Key { get; private set; }

        /// <summary>
        /// Event für die close-Funktion des Tabs.
        /// </summary>
        public event TabItemCloseHandler CloseRequested;

        #endregion

        /// <summary>
        /// The drive's DriveStatusChanged is subscribed here rather than in the constructor, and only
        /// in Compact mode. If the template is applied again, the same handler is added once more,
        /// so each drive change then queues one extra NotifyDriveProperties.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button closeButton = null;
            try
            {
                closeButton = GetTemplateChild(StringPool.ReadString( 88044 )) as Button;
            }
            catch (TypeInitializationException err)
            {
                // The close button's part name is a hidden string (pool "DCT$"): without the pool
                // the tab has no working close button, the failure goes to the event list and the
                // tab is still shown.
                EventStorage.AddEvent( new DCTEvent( err.Message, DCTEvent.EventType.Error ) );
            }
            // closeButton is null when the template has no such part, when the part is not a
            // Button (the as cast), or when the lookup above threw. In each case the tab has no
            // way to raise CloseRequested.
            if (closeButton != null)
            {
                closeButton.Click += new System.Windows.RoutedEventHandler(closeButton_Click);
            }

            if (drivePerTab != null)
            {
                if (tabMode == TabModeKind.Compact)
                {
                    drivePerTab.DriveStatusChanged += new GalbeVan.Drive.DriveStatusChangedDelegate(DriveCommunicationProperties_PropertyChanged);
                }
            }

            // Template bindings then resolve against this tab, so names such as DriveRunningColor
            // bind directly to the getters below.
            DataContext = this;
        }

        /// <summary>
        /// Keeps the header handlers from being attached again on every MouseEnter. It stays false
        /// while the header is missing or is not a TextBlock, so the attempt repeats on later
        /// entries.
        /// </summary>
        private bool mouseEnterEventAdded = false;
        private void TabItemWithClose_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if( !mouseEnterEventAdded )
            {
                if( HasHeader )
                {        
                    // Only a TextBlock header gets drag/drop. A header given as a plain string or
                    // any other object never takes part.
                    if( Header is TextBlock )
                    {
                        ((TextBlock)Header).AllowDrop = true;
                        ((TextBlock)Header).PreviewDrop += new System.Windows.DragEventHandler(TabItemWithClose_PreviewDrop);
                        ((TextBlock)Header).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(TabItemWithClose_MouseLeftButtonDown);
                        ((TextBlock)Header).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(TabItemWithClose_MouseLeftButtonUp);
                        ((TextBlock)Header).MouseMove += new System.Windows.Input.MouseEventHandler(TabItemWithClose_MouseMove);
                        ((TextBlock)Header).DragOver += new System.Windows.DragEventHandler(TabItemWithClose_DragOver);
                        mouseEnterEventAdded = true;                        
                    }                    
                }  
            }                        
        }

        /// <summary>
        /// Arms a drag: set by a left press on the header (only when a drive exists), cleared by
        /// button up and by every MouseMove through its finally block.
        /// </summary>
        bool m_IsMouseDown = false;
        private void TabItemWithClose_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_IsMouseDown = false;
        }
        private void TabItemWithClose_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // Starting from None means any data that is not a matching MonitorSignalGroup
                // shows the no-drop cursor.
                e.Effects = System.Windows.DragDropEffects.None;
                // GetData returns null when the data lacks this format, and the as cast also
                // yields null for another type, so only a real group passes.
                DCT.Monitoring.MonitorSignalGroup group = e.Data.GetData(typeof(DCT.Monitoring.MonitorSignalGroup)) as DCT.Monitoring.MonitorSignalGroup;
                if (group != null)
                {                    
                    System.Windows.Window mainWindow = System.Windows.Application.Current.MainWindow as System.Windows.Window;
                    if (Drop_CheckMatchingDrive(group))
                    {
                        e.Effects = System.Windows.DragDropEffects.Copy;
                    }
                    // Handled is set even when the drive does not match, so the None effect stands
                    // and the event is not passed on.
                    e.Handled = true;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Tabs without a drive never arm the drag, so MouseMove can index WindowManager.DriveWindows by
        /// drivePerTab without meeting a null key.
        /// </summary>
        private void TabItemWithClose_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (drivePerTab == null)
            {
                return;
            }
            m_IsMouseDown = true;
        }

        /// <summary>
        /// A drag starts only when the drive's window has at least one monitor. Only the first
        /// monitor's MonitorSignalGroup is offered. DoDragDrop blocks until the drop finishes.
        /// Exceptions, for example when MainWindow is not a DCT.MainWindow, are swallowed, and the
        /// finally block always disarms the drag.
        /// </summary>
        private void TabItemWithClose_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Because the finally block disarms on every move, only the first MouseMove after
                // a press can start a drag. There is no minimum-distance check, so any movement
                // while pressed starts it.
                if (m_IsMouseDown)
                {
                    System.Windows.DragDropEffects allowedEffects = System.Windows.DragDropEffects.Move | System.Windows.DragDropEffects.Link | System.Windows.DragDropEffects.Copy;
                    MainWindow3 main = System.Windows.Application.Current.MainWindow as MainWindow3;
                    // The DriveWindows lookup uses this tab's drive as the key. An exception here,
                    // such as main being null, lands in the empty catch.
                    if (main.WindowManager.DriveWindows[drivePerTab].Monitors.Count > 0)
                    {
                                // Das TabItem sendet die in ihm dargestellte MonitorSignalGroup an andere Drops.
                                // Aktuell wird nur eine Signalgruppe versendet.
                                System.Windows.DragDropEffects dragDropEffects =
                                System.Windows.DragDrop.DoDragDrop(
                                    this, main.WindowManager.DriveWindows[drivePerTab].Monitors[0].MonitorSignalGroup, allowedEffects);
                    }
                    m_IsMouseDown = false;
                }
            }            
            catch (Exception)
            {                
            }
            finally
            {
                m_IsMouseDown = false;
            }
        }

        /// <summary>
        /// A drop is accepted by the same check as DragOver. The signal group is opened in a new
        /// monitor of this drive's window, whose tab becomes the selected one. Handled is
        /// set for any MonitorSignalGroup, so a group that does not match is consumed without
        /// effect rather than passed on.
        /// </summary>
        private void TabItemWithClose_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                DCT.Monitoring.MonitorSignalGroup group = e.Data.GetData(typeof(DCT.Monitoring.MonitorSignalGroup)) as DCT.Monitoring.MonitorSignalGroup;
                if (group != null)
                {                    
                    // main is used only after a match. If MainWindow is not a MainWindow3, the
                    // line that opens the view throws before Handled is set, and the catch
                    // swallows it, so the drop is lost and the event goes on unhandled.
                    MainWindow3 main = System.Windows.Application.Current.MainWindow as MainWindow3;
                    if (Drop_CheckMatchingDrive(group))
                    {
                        main.WindowManager.DriveWindows[drivePerTab].CreateMonitorView(group);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// A group matches only if its TargetInfo MCode and DeviceType equal those of this drive's
        /// target. Without a drive the result is always false.
        /// </summary>
        private bool Drop_CheckMatchingDrive(DCT.Monitoring.MonitorSignalGroup group)
        {
            if (drivePerTab != null)
            {
                // Both fields must be equal. For example, a group with the same MCode but a
                // different DeviceType returns false.
                if (group.TargetInfo.MCode == drivePerTab.CommunicationSettings.Info.MCode)
                {
                    if (group.TargetInfo.DeviceType == drivePerTab.CommunicationSettings.Info.DeviceType)
                    {
                            return true;
                    }
                }
            }
            return false;
        }
   
        /// <summary>
        /// The sender argument is ignored, since the tab already knows its drive.
        /// </summary>
        private void DriveCommunicationProperties_PropertyChanged(GalbeVan.Drive sender)
        {
            // ==> in den WPF Thread delegieren
            var eventResult = this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // BeginInvoke queues this without waiting, so the drive's thread is not blocked.
                // tabMode and drivePerTab are checked when the dispatcher runs it, not when the
                // drive raised the event.
                NotifyDriveProperties();
            }));
        }

        private void closeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no subscriber a click does nothing. Passing this lets the owner tell which tab
            // asked to close.
            CloseRequested?.Invoke( this );
        }

        /// <summary>
        /// Only Compact changes behaviour in this class. It controls status subscription, indicator
        /// visibility and notifications, while Default, Detailed and Extended behave alike here.
        /// </summary>
        public enum TabModeKind 
        { 
            Default,
            Compact,
            Detailed,
            Extended
        };

        private TabModeKind tabMode = TabModeKind.Default;
        /// <summary>
        /// Setting the mode does not subscribe or unsubscribe and raises no PropertyChanged. The
        /// subscription depends on the mode when OnApplyTemplate runs, and bound values such as
        /// DriveStatusVisible keep their old result until they are read again.
        /// </summary>
        public TabModeKind TabMode { get => tabMode; set => tabMode = value; }

        /// <summary>
        /// Null for tabs built with the parameterless constructor. Every getter below checks it
        /// before touching the drive.
        /// </summary>
        private GalbeVan.Drive drivePerTab;

        /// <summary>
        /// This and the next three getters share one pattern: without a drive, or while it is
        /// offline, they return the enum's unknown value without calling the drive. Only an online
        /// drive is asked for its state.
        /// </summary>
        public GalbeVan.Drive.DriveRunning DriveRunning
        {
            get
            {
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.IsOnline )
                    {
                        return ( drivePerTab.IsRunning() );
                    }
                }
                return ( GalbeVan.Drive.DriveRunning.unknown );
            }             
        }

        public GalbeVan.Drive.DriveReady DriveReady
        {
            get
            {
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.IsOnline )
                    {
                        return ( drivePerTab.IsReady() );
                    }
                }
                return ( GalbeVan.Drive.DriveReady.unknown );
            }
        }
        public GalbeVan.Drive.DriveFault DriveFault
        {
            get
            {
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.IsOnline )
                    {
                        return ( drivePerTab.IsFaulty() );
                    }
                }
                return ( GalbeVan.Drive.DriveFault.unknown );
            }
        }
        public GalbeVan.Drive.DriveAlarm DriveAlarm
        {
            get
            {
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.IsOnline )
                    {
                        return ( drivePerTab.IsAlarmed() );
                    }
                }
                return ( GalbeVan.Drive.DriveAlarm.unknown );
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the indicators' layout space, so headers keep the
        /// same size whether the status is shown or not.
        /// </summary>
        public System.Windows.Visibility DriveStatusVisible
        {
            get 
            {
                if ( tabMode == TabModeKind.Compact )
                {
                    if ( drivePerTab != null )
                    {
                        return ( System.Windows.Visibility.Visible );
                    }
                }
                return ( System.Windows.Visibility.Hidden );
            }
        }

        public string DriveRunningToolTip
        {
            get
            {
                // Only a localized caption looked up by an ID from the pool. It carries no drive
                // state, unlike the fault, alarm and online tooltips.
                return App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 88065) );
            }
        }
        public string DriveReadyToolTip
        {
            get
            {
                return App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 88102));
            }
        }
        public string DriveFaultToolTip
        {
            get
            {
                // The result starts with a localized caption, then optionally a current-fault line
                // and a last-fault line. Each line is a separator (pool 6025), a localized label
                // and the drive's text. For example, with a current fault "X" and no last fault,
                // the result is caption + separator + label + "X".
                string tooltip = App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 86531));
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.AktuelleStoerung() != string.Empty )
                    {
                        tooltip += StringPool.ReadString( 6025) + App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 86457)) + drivePerTab.AktuelleStoerung();
                    }
                }
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.LetzteStoerung() != string.Empty )
                    {
                        tooltip += StringPool.ReadString( 6025) + App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 86494)) + drivePerTab.LetzteStoerung();
                    }
                }
                return ( tooltip );
            }
        }
        public string DriveAlarmToolTip
        {
            get
            {
                // Built the same way as DriveFaultToolTip from alarm texts, and it reuses the same
                // two label IDs (86457, 86494) for the current and last entries.
                string tooltip = App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 88139));
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.AktuelleAlarm() != string.Empty )
                    {
                        tooltip += StringPool.ReadString( 6025) + App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 86457)) + drivePerTab.AktuelleAlarm();
                    }
                }
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.LetzterAlarm() != string.Empty )
                    {
                        tooltip += StringPool.ReadString( 6025) + App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 86494)) + drivePerTab.LetzterAlarm();
                    }
                }
                return ( tooltip );
            }
        }
        public string DriveOnlineToolTip
        {
            get
            {
                // The result always has the caption, a separator (pool 2270) and one of two
                // localized words. A missing drive gets the same text as an offline one.
                string tooltip = App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 88176));
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.IsOnline )
                    {
                        return ( tooltip + StringPool.ReadString( 2270) + App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 86161)) );
                    }
                }
                return (tooltip + StringPool.ReadString( 2270) + App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 86568)) );
            }
        }

        public System.Windows.Media.Brush DriveOnlineColor
        {
            get
            {
                if ( drivePerTab != null )
                {
                    if ( drivePerTab.IsOnline )
                    {
                        // Uses the same resource key as the running and setOnOperate cases in
                        // getBrushColor, so an online drive shows the same brush as a running one.
                        // Offline uses the key shared with unknown.
                        return ( (Brush)System.Windows.Application.Current.Resources[ StringPool.ReadString( 86025 ) ] );
                    }
                }
                return ( (Brush)System.Windows.Application.Current.Resources[ StringPool.ReadString( 86060 ) ] );
            }
        }

        public System.Windows.Media.Brush DriveRunningColor
        {
            get
            {
                // The four colour getters pass their enum as an int. The DriveStatusKind argument
                // tells getBrushColor which enum to cast it back to.
                return getBrushColor( (int)DriveRunning, DriveStatusKind.Running );
            }
        }

        public System.Windows.Media.Brush DriveFaultColor
        {
            get
            {
                return getBrushColor( (int)DriveFault, DriveStatusKind.Fault );
            }
        }

        public System.Windows.Media.Brush DriveReadyColor
        {
            get
            {
                return getBrushColor( (int)DriveReady, DriveStatusKind.Ready );
            }
        }

        public System.Windows.Media.Brush DriveAlarmColor
        {
            get
            {
                return getBrushColor( (int)DriveAlarm, DriveStatusKind.Alarm );
            }
        }

        /// <summary>
        /// Private selector used only by the colour getters to choose a branch in getBrushColor.
        /// </summary>
        private enum DriveStatusKind { Fault, Ready, Running, Alarm };

        /// <summary>
        /// Public and callable directly. It does nothing outside Compact mode or without a drive.
        /// It raises ten notifications synchronously on the calling thread, which is why the drive
        /// handler routes through the dispatcher first.
        /// </summary>
        public void NotifyDriveProperties()
        {
            if ( tabMode == TabModeKind.Compact )
            {
                if ( drivePerTab != null )
                {
                    OnPropertyChanged( StringPool.ReadString( 88213));
                    OnPropertyChanged( StringPool.ReadString( 88244) );
                    OnPropertyChanged( StringPool.ReadString( 88279) );
                    OnPropertyChanged( StringPool.ReadString( 88314) );
                    OnPropertyChanged( StringPool.ReadString( 88353) );
                    OnPropertyChanged( StringPool.ReadString( 88384) );
                    OnPropertyChanged( StringPool.ReadString( 88419) );
                    OnPropertyChanged( StringPool.ReadString( 88450) );
                    OnPropertyChanged( StringPool.ReadString( 88485) );
                    OnPropertyChanged( StringPool.ReadString( 88518) );
                }
            }
        }

        /// <summary>
        /// Each branch casts state back to its enum and maps the known values to one of three
        /// resource brushes (keys 86025, 86060, 86093). Any other value logs an error and returns a
        /// new white brush. Every call passes a named DriveStatusKind, so the final fallback is
        /// reached only by a kind with no branch.
        /// </summary>
        private System.Windows.Media.Brush getBrushColor(int state, DriveStatusKind driveState)
        {
            if (driveState == DriveStatusKind.Running)
            {
                GalbeVan.Drive.DriveRunning running = (GalbeVan.Drive.DriveRunning)state;
                switch (running)
                {
                    case GalbeVan.Drive.DriveRunning.unknown:
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86060)]);
                    case GalbeVan.Drive.DriveRunning.idle:
                        // idle shares the unknown brush, so an idle drive and one that is offline
                        // or not yet known look the same.
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86060)]);
                    case GalbeVan.Drive.DriveRunning.running:
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86025)]);
                    default:
                        // The event is logged on every read of the getter, so a bound colour with
                        // an unlisted value adds one event per refresh.
                        EventStorage.AddEvent( new DCTEvent( ToString() + StringPool.ReadString( 88717 ), DCTEvent.EventType.Error ) );
                        return (new SolidColorBrush(Colors.White));
                            
                }
            }
            if (driveState == DriveStatusKind.Ready)
            {
                GalbeVan.Drive.DriveReady ready = (GalbeVan.Drive.DriveReady)state;
                switch (ready)
                {
                    case GalbeVan.Drive.DriveReady.unknown:
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86060)]);
                    case GalbeVan.Drive.DriveReady.setOnLocalMode:
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86060)]);
                    case GalbeVan.Drive.DriveReady.setOnOperate:
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86025)]);
                    default:
                        EventStorage.AddEvent( new DCTEvent( ToString() + StringPool.ReadString( 88636 ), DCTEvent.EventType.Error ) );
                        return (new SolidColorBrush(Colors.White));
                }
            }
            if (driveState == DriveStatusKind.Fault)
            {
                GalbeVan.Drive.DriveFault fault = (GalbeVan.Drive.DriveFault)state;
                switch (fault)
                {
                    case GalbeVan.Drive.DriveFault.unknown:
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86060)]);
                    case GalbeVan.Drive.DriveFault.noFault:
                        // noFault uses the third key, the same one as noAlarm below, so "no fault"
                        // and "no alarm" share one look.
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86093)]);
                    case GalbeVan.Drive.DriveFault.off2Active:
                        // off2Active is drawn with the unknown brush rather than a brush of its
                        // own.
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86060)]);
                    default:
                        EventStorage.AddEvent( new DCTEvent( ToString() + StringPool.ReadString( 88555 ), DCTEvent.EventType.Error ) );
                        return (new SolidColorBrush(Colors.White));
                }
            }
            if (driveState == DriveStatusKind.Alarm)
            {
                GalbeVan.Drive.DriveAlarm driveAlarm = (GalbeVan.Drive.DriveAlarm)state;
                switch (driveAlarm)
                {
                    case GalbeVan.Drive.DriveAlarm.unknown:
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86060)]);
                    case GalbeVan.Drive.DriveAlarm.isAlarmed:
                        // isAlarmed also uses the unknown brush, so only noAlarm gets a distinct
                        // colour in this branch.
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86060)]);
                    case GalbeVan.Drive.DriveAlarm.noAlarm:
                        return ((Brush)System.Windows.Application.Current.Resources[StringPool.ReadString(86093)]);
                    default:
                        EventStorage.AddEvent( new DCTEvent( ToString() + StringPool.ReadString( 88802 ), DCTEvent.EventType.Error ));
                        return (new SolidColorBrush(Colors.White));
                }                
            }
            EventStorage.AddEvent( new DCTEvent( ToString() + StringPool.ReadString( 88883 ), DCTEvent.EventType.Error ));
            return (new SolidColorBrush(Colors.White));
        }
    }
}
