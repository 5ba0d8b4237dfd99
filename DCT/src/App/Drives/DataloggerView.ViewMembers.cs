/*
 * Manages the datalogger view's lifecycle and display state. On close it signals a live
 * acquisition thread, unhooks the logger's events and stops status polling. On activation it
 * reloads the ruler option and the help page. It also copies the content grid to the clipboard as
 * a bitmap, marks the drive file modified, and loads the toolbar icons from files.
 * BuildGuiSettings and ApplyGuiSettings are counterparts: Build snapshots the axis range, four
 * ruler positions and per-signal settings in a fixed order, and Apply reads them back by the same
 * positions.
 */
using System;
using System.IO;
using DCT.Monitoring;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Generic;

using DCT.Datalogger;
using App.Drives;

namespace DCT
{
    public partial class DataloggerView : LiveUserControlBase
    {
        #region Public Methods
        /// <summary>
        /// Each step is guarded separately, so closing works even when the logger, the thread or
        /// the monitor control was never created.
        /// </summary>
        public override void CloseView()
        {
            if (DataLogger != null)
            {
                if (acquisitionThread != null)
                {
                    // The thread is only signalled while it is alive, so a thread that has
                    // stopped is left as it is.
                    if (acquisitionThread.IsAlive)
                    {
                        // The flag is written before pauseEvent is set, so the thread released by
                        // Set can see the new flag.
                        isAcquiring = ConstantPool.ReadInt32(14800) != 0;
                        pauseEvent.Set();
                    }
                }

                // Unregister for UI updates.
                if (dataLogger != null)
                {
                    dataLogger.ErrorOccured -= HandleLoggerError;
                    dataLogger.StatusAndSignalValuesReceived -= HandleSampleReceived;
                    dataLogger.Stopped -= HandleLoggerError;
                    dataLogger.CurrentSettingsUpdated -= HandleDataUpdateRequested;
                }

                // DataLogger is unhooked from ErrorOccured here as well as dataLogger above,
                // because the two may be different instances and each must drop its handler before
                // its polling stops.
                DataLogger.ErrorOccured -= HandleLoggerError;
                DataLogger.StopStatusPolling();
            }

            // The axes are refreshed whether or not a logger existed.
            if (MonitorControl != null)
            {
                MonitorControl.RefreshAxes();
            }
        }

        public void LoadRulerSettings()
        {
            // This is re-read on every activation, so a changed monitor option takes effect the
            // next time the view is shown.
            VerticalRulersPositioningAbsolute = App.Options.MonitorOptions.VerticalRulerPositionTypeIsAbsolute;
        }

        /// <summary>
        /// Override for attaching logger GUI specific properties.
        /// </summary>
        public override void ViewActivated()
        {
            LoadRulerSettings();

            // The help page is only switched while the view is attached; the pooled integer is
            // cast to a HelpPages member.
            if (IsAttached) App.Help.UpdatePage((Help.HelpManager.HelpPages)ConstantPool.ReadInt32(14804));
        }

        #region Clipboard

        public override void ViewDeActivated() 
        {
        }

        /// <summary>
        /// Copies the monitor grid (Rulers and Samples) to the Clipboard as bitmap.
        /// </summary>
        public override void CopyViewToClipboard()
        {
            // ActualWidth and ActualHeight are truncated by the int cast, so a 640.7 by 480.2 grid
            // renders as 640 by 480; the DPI values come from ConstantPool.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)ContentGrid.ActualWidth, (int)ContentGrid.ActualHeight, ConstantPool.ReadDouble(14808), ConstantPool.ReadDouble(14816), System.Windows.Media.PixelFormats.Default);
            bmp.Render(ContentGrid);
            // SetDataObject replaces the whole clipboard content with this single bitmap entry.
            Clipboard.SetDataObject(new DataObject(DataFormats.Bitmap, bmp));
        }
        #endregion Clipboard

        public override bool CopyViewToClipboard_CanExecute() {
            // The result is a pooled constant, so the copy command's availability never changes
            // with the view's state.
            return ConstantPool.ReadInt32(14824) != 0;
        }

        private void UpdateFileModified()
        {
            // Only drives of one type are affected, and only while isLoaded is false, so changes
            // made while a record is being loaded don't set FileModified.
            if ((int)drive2.DriveProperties.Type == ConstantPool.ReadInt32(14828))
            {
                if (!isLoaded)
                {
                    // Record has changed, mark as modified
                    drive2.DriveProperties.FileModified = ConstantPool.ReadInt32(14832) != 0;
                }
            }
        }
        #endregion Public Methods
        #region Helper Methods
        /// <summary>
        /// Builds a fresh settings object on each call, reading the current monitor state without
        /// changing it.
        /// </summary>
        private DataloggerGUISettings BuildGuiSettings()
        {
            var settings = new DataloggerGUISettings();
            settings.StartTime = Monitor.XAxis.OriginTime;
            settings.XAxisMin = Monitor.XAxis.Min;
            settings.XAxisMax = Monitor.XAxis.Max;

            settings.RulerPositions = new List<double>();
            // We are assuming the first 2 are the vertical and the 3rd and 4th are the Horizontal
            settings.RulerPositions.Add(Monitor.Rulers[(global::Monitor.RulerType)ConstantPool.ReadInt32(14836)].Position);
            settings.RulerPositions.Add(Monitor.Rulers[(global::Monitor.RulerType)ConstantPool.ReadInt32(14840)].Position);
            settings.RulerPositions.Add(Monitor.Rulers[(global::Monitor.RulerType)ConstantPool.ReadInt32(14844)].Position);
            settings.RulerPositions.Add(Monitor.Rulers[(global::Monitor.RulerType)ConstantPool.ReadInt32(14848)].Position);

            settings.SignalSettings = new List<SignalSettings>();
            foreach (MonitorSignal x in MonitorSignalGroup.MonitorSignals)
            {
                var signalSettings = new SignalSettings();
                // Color.ToString yields a hex string such as #FFFF0000, which
                // ColorConverter.ConvertFromString in ApplyGuiSettings parses back to the same
                // color.
                signalSettings.Color = x.Color.ToString();
                signalSettings.Max = x.Max;
                signalSettings.Min = x.Min;
                signalSettings.Scale = x.Scale;
                settings.SignalSettings.Add(signalSettings);
            }
            return settings;
        }

        /// <summary>
        /// The axis values are always applied; rulers and signals are applied only where the saved
        /// data fits the current monitor.
        /// </summary>
        private void ApplyGuiSettings(DataloggerGUISettings settings)
        {
            // These should match
            // But we don't know the length of the target list 
            Monitor.XAxis.OriginTime = settings.StartTime;
            Monitor.XAxis.Min = settings.XAxisMin;
            Monitor.XAxis.Max = settings.XAxisMax;

            // If the saved list has a different number of positions, all rulers keep their current
            // positions.
            if (settings.RulerPositions.Count == ConstantPool.ReadInt32(14852))
            {
                Monitor.Rulers[(global::Monitor.RulerType)ConstantPool.ReadInt32(14856)].Position = settings.RulerPositions[ConstantPool.ReadInt32(14860)];
                Monitor.Rulers[(global::Monitor.RulerType)ConstantPool.ReadInt32(14864)].Position = settings.RulerPositions[ConstantPool.ReadInt32(14868)];
                Monitor.Rulers[(global::Monitor.RulerType)ConstantPool.ReadInt32(14872)].Position = settings.RulerPositions[ConstantPool.ReadInt32(14876)];
                Monitor.Rulers[(global::Monitor.RulerType)ConstantPool.ReadInt32(14880)].Position = settings.RulerPositions[ConstantPool.ReadInt32(14884)];
            }

            for (int i = ConstantPool.ReadInt32(14888); i < settings.SignalSettings.Count; i += ConstantPool.ReadInt32(14892))
            {
                // A saved entry whose index is past the end of MonitorSignals is skipped, so 5
                // saved settings against 3 signals update only indexes 0 to 2 reached by the loop.
                if (MonitorSignalGroup.MonitorSignals.Count > i)
                {
                    MonitorSignalGroup.MonitorSignals[i].Color = (Color)ColorConverter.ConvertFromString(settings.SignalSettings[i].Color);
                    MonitorSignalGroup.MonitorSignals[i].MonitorMax = settings.SignalSettings[i].Max;
                    MonitorSignalGroup.MonitorSignals[i].MonitorMin = settings.SignalSettings[i].Min;
                    // The line's own axis is set as well as MonitorMin and MonitorMax, so the
                    // drawn range matches the stored limits.
                    MonitorSignalGroup.MonitorSignals[i].Line.Axis.SetMinMax(settings.SignalSettings[i].Min, settings.SignalSettings[i].Max);
                    MonitorSignalGroup.MonitorSignals[i].Scale = settings.SignalSettings[i].Scale;
                }
            }
        }

        /// <summary>
        /// Keep Gui alive during screen update process.
        /// </summary>
        private void WaitForDispatcher()
        {
            // Dispatcher.PushFrame runs a nested message loop on this thread, processing pending
            // dispatcher work until the frame's Continue is cleared, and only then returns.
            var frame = new DispatcherPump();
            frame.Frame = new DispatcherFrame();
            // The ExitFrame callback is queued before the push, so it runs inside the nested loop
            // at the pooled priority.
            var newOperation = Dispatcher.CurrentDispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(14896),
                new DispatcherOperationCallback(frame.ExitFrame), null);
            Dispatcher.PushFrame(frame.Frame);
        }

        /// <summary>
        /// If the image can't be loaded, the button keeps its existing content; otherwise the image
        /// gets a style from the application resources.
        /// </summary>
        private void SetButtonIcon(System.Windows.Controls.Primitives.ButtonBase button, string imagePath)
        {
            var bitmap = RendaNia.WPFTools.LoadImageFromFile(imagePath);
            if (bitmap != null)
            {
                bitmap.Style = (System.Windows.Style)Application.Current.Resources[StringPool.ReadString(2936)];
                button.Content = bitmap;
            }
        }

        /// <summary>
        /// Icons are set one by one, so if one throws, the earlier buttons keep their new images.
        /// Any failure is rethrown as a new Exception whose message is a pooled prefix followed by
        /// the original message.
        /// </summary>
        private void LoadButtonIcons()
        {
            try
            {
                // Set the button images based on files in the application's start folder
                string appDir = AppDomain.CurrentDomain.BaseDirectory;

                SetButtonIcon(PlayButton, Path.Combine(appDir, StringPool.ReadString(55730)));
                SetButtonIcon(ZoomInButton, Path.Combine(appDir, StringPool.ReadString(12451)));
                SetButtonIcon(ZoomOutButton, Path.Combine(appDir, StringPool.ReadString(12562)));
                SetButtonIcon(ExportButton, Path.Combine(appDir, StringPool.ReadString(12593)));
                SetButtonIcon(AutoscrollCheckBox, Path.Combine(appDir, StringPool.ReadString(55771)));
                SetButtonIcon(PrintButton, Path.Combine(appDir, StringPool.ReadString(12626)));
                SetButtonIcon(AutoScaleCheckBox, Path.Combine(appDir, StringPool.ReadString(12669)));
                SetButtonIcon(SaveButton, Path.Combine(appDir, StringPool.ReadString(12712)));
                SetButtonIcon(LoadButton, Path.Combine(appDir, StringPool.ReadString(12755)));
                SetButtonIcon(RulerCheckBox, Path.Combine(appDir, StringPool.ReadString(12804)));
                SetButtonIcon(HorizontalRulerCheckBox, Path.Combine(appDir, StringPool.ReadString(12857)));
                SetButtonIcon(StopButton, Path.Combine(appDir, StringPool.ReadString(2967)));
                SetButtonIcon(CopyButton, Path.Combine(appDir, StringPool.ReadString(3339)));
                SetButtonIcon(ClearButton, Path.Combine(appDir, StringPool.ReadString(3016)));
                SetButtonIcon(ResetViewButton, Path.Combine(appDir, StringPool.ReadString(28077)));
                SetButtonIcon(ApplyButton, Path.Combine(appDir, StringPool.ReadString(3084)));
                SetButtonIcon(PauseButton, Path.Combine(appDir, StringPool.ReadString(12961)));
                SetButtonIcon(CloseButton, Path.Combine(appDir, StringPool.ReadString(55814)));
                SetButtonIcon(StartButton, Path.Combine(appDir, StringPool.ReadString(13000)));
                SetButtonIcon(GridCheckBox, Path.Combine(appDir, StringPool.ReadString(12529)));
                SetButtonIcon(ContextMenuButton, Path.Combine(appDir, StringPool.ReadString(34877)));
                SetButtonIcon(ConfigButton, Path.Combine(appDir, StringPool.ReadString(12914)));
                SetButtonIcon(HelpButton, Path.Combine(appDir, StringPool.ReadString(3047)));
                // RecordButton is given the same image path as ZoomInButton.
                SetButtonIcon(RecordButton, Path.Combine(appDir, StringPool.ReadString(12451)));
                SetButtonIcon(LockToggleButton, Path.Combine(appDir, StringPool.ReadString(12482)));
            }
            catch (Exception e)
            {
                throw new Exception(StringPool.ReadString(3596) + e.Message);
            }
        }
        #endregion Helper Methods
    }
}
