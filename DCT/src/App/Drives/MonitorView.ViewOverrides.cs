/*
 * Part of the MonitorView WPF control that links its chart to settings, the host frame and the
 * user. A property getter reads the live ruler positions, the visible axis range and the scale
 * limits into one cached settings object each time it is read. The base-view overrides decide
 * whether saving may go ahead while monitoring runs, stop monitoring and every timer, set the
 * drive command state from the monitor state, and copy a picture of the chart to the clipboard.
 * The signal list's selection handler ends inline editing of every signal, and a loader puts an
 * image from the application folder on each toolbar button.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalbeVan.Drive;
using Utils.Core.IO.Monitoring.Enums;


namespace App.Drives
{
    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        #region Public Properties
        /// <summary>
        /// Database support
        /// </summary>
        GeneralDatabase DataBaseGeneral
        {
            // The object is created once and kept in generalDataBase, so every read returns the
            // same instance after its fields are rewritten from the current control state.
            get
            {
                if (null == generalDataBase)
                {
                    generalDataBase = new ViewSettings();
                }
                // The chart fields are only refreshed while MonitorControl exists; otherwise they
                // keep the values from an earlier read, or the new object's defaults.
                if (null != MonitorControl)
                {
                    generalDataBase.BottomRulePosValue = MonitorControl.Rulers[RulerKind.Bottom].Position;
                    generalDataBase.TopRulePosValue = MonitorControl.Rulers[RulerKind.Top].Position;
                    // Each position or axis value is multiplied by a ConstantPool factor and the
                    // cast cuts off the fraction, e.g. a position of 1.75 times a factor of 1000
                    // is stored as 1750.
                    generalDataBase.RightRulerPosTick = (Int64)(MonitorControl.Rulers[RulerKind.Right].Position * ConstantPool.ReadDouble(21771));
                    generalDataBase.LeftRulerPosTick = (Int64)(MonitorControl.Rulers[RulerKind.Left].Position * ConstantPool.ReadDouble(21783));
                    generalDataBase.ScrollPositionTick = (Int64)(MonitorControl.XAxis.VisibleMinimum * ConstantPool.ReadDouble(21791));
                    // The width is the visible span, maximum minus minimum, scaled the same way as
                    // the scroll position above it.
                    generalDataBase.XAxisWidthTick = (UInt64)((MonitorControl.XAxis.VisibleMaximum - MonitorControl.XAxis.VisibleMinimum) * ConstantPool.ReadDouble(21799));
                    generalDataBase.StartTime = TimeConverter.ConvertToTicks(MonitorControl.XAxis.OriginTime);
                }
                // Without Settings, both Y limits fall back to ConstantPool values instead of
                // throwing.
                generalDataBase.CommonYMax = Settings != null ? Settings.CommonYMax : ConstantPool.ReadDouble(21807);
                generalDataBase.CommonYMin = Settings != null ? Settings.CommonYMin : ConstantPool.ReadDouble(21815);
                if (null != MonitorSignalGroup)
                {
                    // The sampling interval is only copied when a signal group is present;
                    // otherwise the last stored rate stays.
                    generalDataBase.SampleRate = (UInt32)(MonitorSignalGroup.SamplingInterval);
                }
                // The tick unit is rewritten on every read, whatever the control state is.
                generalDataBase.TickUnit = (TickUnit)ConstantPool.ReadInt32(21823);

                return (generalDataBase);
            }
        }

        public bool Initializing
        {
            get { return initializingFlag; }
            set { initializingFlag = value; }
        }

        /// <summary>
        /// Worked out on each read from the current window caption, not stored.
        /// </summary>
        public string MonitorName
        {
            get { return GetWindowCaption(); }
        }

        /// <summary>
        /// Reads Settings on each call, with no fallback value.
        /// </summary>
        public int SampleInterval
        {
            get
            {
                return Settings.SampleInterval;
            }
        }
        #endregion // Public Properties

        #region Overrides
        /// <summary>
        /// While monitoring is not stopped, a localized warning with only an OK button is shown
        /// and, when it returns OK, the first ConstantPool flag is the answer; a stopped monitor
        /// skips the dialog and returns the second flag.
        /// </summary>
        public override bool CanSaveDocument()
        {
            if (MonitorState != MonitorStatus.Stopped)
            {
                string messageBoxText = localizer.LookupText(StringPool.ReadString(73297));
                string caption = localizer.LookupText(StringPool.ReadString(73350));
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Warning;

                if (MessageBox.Show(messageBoxText, caption, button, icon) == MessageBoxResult.OK)
                {
                    return ConstantPool.ReadInt32(21839) != 0;
                }
            }
            return ConstantPool.ReadInt32(21843) != 0;
        }

        /// <summary>
        /// Monitoring is stopped first, then each timer that exists is stopped and has its Tick
        /// handler detached so no tick runs afterward; the signals are refreshed last.
        /// </summary>
        public override void PrintContent()
        {
            if (MonitorControl != null)
            {
                MonitorControl.StopMonitoring();
            }
            if (bufferUsageTimer != null)
            {
                bufferUsageTimer.Stop();
                // Detaching with a new delegate works because delegates compare equal when target
                // and method match.
                bufferUsageTimer.Tick -= new EventHandler(m_BufferUsageTimer_Tick);
            }
            if (pulseStepTimer != null)
            {
                pulseStepTimer.Stop();
                pulseStepTimer.Tick -= new EventHandler(PulseStepTimer_Tick);
            }
            if (timedStopTimer != null)
            {
                timedStopTimer.Stop();
                timedStopTimer.Tick -= new EventHandler(TimedStopTimer_Tick);
            }
            if (refreshTimer != null)
            {
                refreshTimer.Stop();
                refreshTimer.Tick -= new EventHandler(TriggerTimer_Tick);
            }
            RefreshSignals();
        }

        /// <summary>
        /// The drive command and caption follow MonitorState: one pair for Trending, another for
        /// Triggering, and any other state gets an empty caption.
        /// </summary>
        public override void RefreshView()
        {
            if (MonitorState == MonitorStatus.Trending)     // Trending
            {
                drive.SetCommandState((DriveCommand)ConstantPool.ReadInt32(21851), localizer.LookupText(StringPool.ReadString(71591)), ConstantPool.ReadInt32(21855) != 0);
            }
            else if (MonitorState == MonitorStatus.Triggering)
            {
                drive.SetCommandState((DriveCommand)ConstantPool.ReadInt32(21863), localizer.LookupText(StringPool.ReadString(71757)), ConstantPool.ReadInt32(21867) != 0);
            }
            else
            {
                drive.SetCommandState((DriveCommand)ConstantPool.ReadInt32(21871), "", ConstantPool.ReadInt32(21875) != 0);
            }
            // The busy flag is reset before the signals are updated, and the help topic is only
            // requested while the view is attached.
            isBusy = ConstantPool.ReadInt32(21879) != 0;
            UpdateMonitorSignals();
            if (IsAttached)
            {
                AppHost.MessageBus.RequestHelp(HelpLauncher.HelpTopicId.Monitor, floatingWindow);
            }
        }

        /// <summary>
        /// The chart grid is rendered at its current size, cast to whole pixels, with DPI values
        /// taken from ConstantPool, then placed on the clipboard as a Bitmap.
        /// </summary>
        public override void UpdateState()
        {
            // get the bitmap from visual
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)chartGrid.ActualWidth, (int)chartGrid.ActualHeight, ConstantPool.ReadDouble(21887), ConstantPool.ReadDouble(21895), PixelFormats.Default);
            rtb.Render(chartGrid);

            // put it in the clipboard
            Clipboard.SetDataObject(new System.Windows.DataObject(DataFormats.Bitmap, rtb));
        }
        #endregion //Overrides

        public override bool CanUndo()
        {
            // The answer is a fixed ConstantPool flag that does not depend on view state.
            return ConstantPool.ReadInt32(21903) != 0;
        }

        #region Events
        private void listSignals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are only examined when the number added is greater than a ConstantPool
            // threshold.
            if (e.AddedItems.Count > ConstantPool.ReadInt32(21907))
            {
                // Identify the object that invoked the event.
                foreach (object o in e.AddedItems)
                {
                    if (o is DCT.Monitoring.MonitorSignal)
                    {
                        // The first added MonitorSignal starts a pass over the whole group that
                        // detaches both combo handlers and sets IsEditing on each signal; the
                        // break keeps it to one pass per event even if several signals were added.
                        foreach (DCT.Monitoring.MonitorSignal s in MonitorSignalGroup.MonitorSignals)
                        {
                            if (null != s.SignalListItemCombo)
                            {
                                // Removing a handler that was never attached has no effect, so the
                                // pass can repeat without error.
                                s.SignalListItemCombo.SelectionChanged -= new SelectionChangedEventHandler(OnSignalItemSelected);
                            }
                            if (null != s.SignalListTypeCombo)
                            {
                                s.SignalListTypeCombo.SelectionChanged -= new SelectionChangedEventHandler(SignalListTypeCombo_SelectionChanged);
                            }
                            s.IsEditing = ConstantPool.ReadInt32(21911) != 0;
                        }
                        break;
                    }
                }
            }
            // Setting Handled stops the routed SelectionChanged event from reaching selectors
            // higher in the tree.
            e.Handled = ConstantPool.ReadInt32(21915) != 0;
        }
        #endregion // Events

        #region Imports
        private void SetButtonImage(ButtonBase button, string file)
        {
            // When the loader returns null, the button keeps its current content and no style is
            // applied.
            Image i = ImageLoader.LoadImage(file);
            if (null != i)
            {
                // The style comes from application-wide resources, looked up by a key read from
                // StringPool.
                i.Style = (Style)Application.Current.Resources[StringPool.ReadString(2936)];
                button.Content = i;
            }
        }

        void LoadButtonImages()
        {
            try
            {
                // Image paths are resolved against the application's base directory, so they do
                // not depend on the current working directory.
                string localdir = AppDomain.CurrentDomain.BaseDirectory;
                SetButtonImage(StartButton, Path.Combine(localdir, StringPool.ReadString(12451)));
                SetButtonImage(AutoScaleCheckBox, Path.Combine(localdir, StringPool.ReadString(12482)));
                SetButtonImage(LogCheckBox, Path.Combine(localdir, StringPool.ReadString(12529)));
                SetButtonImage(ZoomInButton, Path.Combine(localdir, StringPool.ReadString(12562)));
                SetButtonImage(ZoomOutButton, Path.Combine(localdir, StringPool.ReadString(12593)));
                SetButtonImage(AutoscrollCheckBox, Path.Combine(localdir, StringPool.ReadString(55771)));
                SetButtonImage(FitButton, Path.Combine(localdir, StringPool.ReadString(12626)));
                SetButtonImage(GridCheckBox, Path.Combine(localdir, StringPool.ReadString(12669)));
                SetButtonImage(PlayButton, Path.Combine(localdir, StringPool.ReadString(12712)));
                SetButtonImage(PauseButton, Path.Combine(localdir, StringPool.ReadString(12755)));
                SetButtonImage(MarkerCheckBox, Path.Combine(localdir, StringPool.ReadString(12804)));
                SetButtonImage(HorizontalRulersCheckBox, Path.Combine(localdir, StringPool.ReadString(12857)));

                SetButtonImage(CopyButton, Path.Combine(localdir, StringPool.ReadString(2967)));
                SetButtonImage(SaveButton, Path.Combine(localdir, StringPool.ReadString(3339)));
                SetButtonImage(ExportButton, Path.Combine(localdir, StringPool.ReadString(3016)));
                SetButtonImage(ClearButton, Path.Combine(localdir, StringPool.ReadString(28077)));
                SetButtonImage(RefreshButton, Path.Combine(localdir, StringPool.ReadString(3084)));

                SetButtonImage(ReloadButton, Path.Combine(localdir, StringPool.ReadString(12961)));
                SetButtonImage(ScreenshotButton, Path.Combine(localdir, StringPool.ReadString(13000)));
                SetButtonImage(SettingsButton, Path.Combine(localdir, StringPool.ReadString(13057)));
                SetButtonImage(HelpButton, Path.Combine(localdir, StringPool.ReadString(13088)));
            }
            catch (Exception exc)
            {
                // Any failure stops the remaining loads; the new exception carries a StringPool
                // prefix plus the original message text only.
                throw new Exception(StringPool.ReadString(3596) + exc.Message);
            }
        }
        #endregion
    }
}
