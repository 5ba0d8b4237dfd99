/*
 * Drives the monitoring view's interactive parts: the variable list for the chosen monitor type,
 * keyboard and mouse handling of the min/max text boxes, chart snapshots, stepping the visible X
 * range between splitters, splitter removal, and the step button and pulse timer that trigger the
 * drive. The min/max handlers depend on the Initialized handlers having first registered each text
 * box with cursorTracker, because FindTextBox moves focus among the boxes it holds. splitterIndex
 * is shared by both scroll methods, so each scroll moves one splitter on from wherever the last
 * one stopped. isPaused is toggled only by btnStep_Click and decides both what the next click
 * writes and what the step button's tooltip shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DCT.Monitoring;
using System.IO;
using System.Windows.Media.Imaging;
using Utils.Core.Common;
using FileHandler;
using Utils.GUI.Trending.AsyncWriter;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Reflection.Emit;
using System.Windows.Input;
using GalbeVan.CommandInterpreter;
using VFC.CommInterfaces;
using Talmevia.TormeTix.Devices;
using Utils.Core.GUI.Common.Commands;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for the monitoring view
    /// </summary>
    /// 
    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        #region Region Methods
        /// <summary>
        /// fill the variables combobox for the selected monitoring type
        /// </summary>
        private void FillItemsSource(ComboBox comboType, ComboBox comboVariables)
        {
            // The wait cursor is set before the drive may be read, and the finally block clears it
            // even if building the list throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                ItemComboBoxItem item = comboType.SelectedItem as ItemComboBoxItem;

                if (item != null)
                {
                    ItemComboBoxPopulator tb = new ItemComboBoxPopulator();
                    List<GalbeVan.Item.ItemKind> itemTypes = new List<GalbeVan.Item.ItemKind>();

                    // eChanged lists iMonitoring items and eVarCode lists iProgram items, both
                    // taken from drive.RootGroup; any other type leaves ItemsSource as it was.
                    if (item.Type == (MonitorCommands.EMonitorType.eChanged))
                    {
                        itemTypes.Add(GalbeVan.Item.ItemKind.iMonitoring);
                        comboVariables.ItemsSource = tb.BuildViewModels(drive.RootGroup, itemTypes, false);
                    }
                    else if (item.Type == (MonitorCommands.EMonitorType.eVarCode))
                    {
                        itemTypes.Add(GalbeVan.Item.ItemKind.iProgram);
                        comboVariables.ItemsSource = tb.BuildViewModels(drive.RootGroup, itemTypes, false);
                    }
                    else if (item.Type == (MonitorCommands.EMonitorType.eStatus))
                    {
                        // Status and visible-item lists come from the drive itself, so with no
                        // DriveCommunication the combo box keeps its previous items.
                        if (drive.DriveCommunication != null)
                        {   //read settings from drive
                            var settings = drive.TryGetSettingsSortedList();
                            // A null result means the read failed; the list then gets one
                            // placeholder entry with the localized text in place of real settings.
                            if (settings != null)
                                comboVariables.ItemsSource = tb.BuildViewModels(settings);
                            else
                                comboVariables.ItemsSource = new List<IItemLocation>()
                                {new FileEntry(localizer.LookupText("StatusReadFromDrive"))};
                        }
                    }
                    else if (item.Type == (MonitorCommands.EMonitorType.eVisibleItems))
                    {
                        if (drive.DriveCommunication != null)
                        {   // read settings from drive
                            var settings = drive.TryGetVisibleItemsSortedList();
                            if (settings != null)
                            {
                                comboVariables.ItemsSource = tb.BuildViewModels(settings);
                            }
                            else
                                comboVariables.ItemsSource = new List<IItemLocation>()
                                {new FileEntry(localizer.LookupText("StatusReadFromDrive"))};
                        }
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// min/max blocks for using keys on textboxes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editMinMax_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // PageUp and PageDown never reach the text box. Focus moves to signalList and
                // back, which runs the focus handlers again, and all text is selected so the next
                // typing replaces it.
                if (e.Key == Key.PageUp || e.Key == Key.PageDown)
                {
                    bool success = signalList.Focus();    // focussing the trendlist
                    success = tb.Focus();                    // refocus the edit box
                    tb.SelectAll();

                    if (e.Key == Key.PageUp)
                    {
                        // PageUp also clears Scale on a MonitorSignal held in Tag. Once that flag
                        // is off, the signal's scale stays as the user set it.
                        if (tb.Tag != null)
                        {
                            if (tb.Tag is MonitorSignal)
                            {
                                MonitorSignal sig = (MonitorSignal)tb.Tag;
                                if (sig.Scale == true)  // do not change these scales by button
                                {
                                    sig.Scale = false;
                                }
                            }
                        }
                    }
                    e.Handled = true;           // ignore PageUp, PageDown
                    return;
                }
                else if (e.Key == Key.Up)   // switch to next splitters min or max value
                {
                    bool success1 = signalList.Focus();    // focussing the trendlist
                    // FindTextBox with true returns the next tracked box and with false the
                    // previous one. When it returns null, focus goes back to the same box so the
                    // caret never stays on signalList.
                    TextBox nextTextbox = cursorTracker.FindTextBox(sender as TextBox, true);
                    if (nextTextbox != null)
                    {
                        success1 = nextTextbox.Focus();
                        nextTextbox.SelectAll();
                    }
                    else
                    {
                        success1 = tb.Focus();    // refocus the edit box
                        tb.SelectAll();
                    }

                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Down)  // switch to previous splitters min or max value
                {
                    bool success1 = signalList.Focus();    // focussing the trendlist
                    TextBox preTextbox = cursorTracker.FindTextBox(sender as TextBox, false);
                    if (preTextbox != null)
                    {
                        success1 = preTextbox.Focus();
                        preTextbox.SelectAll();
                    }
                    else
                    {
                        success1 = tb.Focus();    // refocus the edit box
                        tb.SelectAll();
                    }

                    e.Handled = true;
                    return;
                }

                // Escape leaves focus on signalList unless the one-argument FindTextBox returns a
                // box to move to. Keys not handled here reach the text box as normal input.
                if (e.Key == Key.Escape)   // focus to last mouse entry selected splitter and trendlist
                {
                    bool success1 = signalList.Focus();   // focussing the trendlist
                    TextBox bevore = cursorTracker.FindTextBox(tb);
                    if (bevore != null)
                    {
                        bool success2 = bevore.Focus();
                    }
                    e.Handled = true;
                }
            }
        }




        /// <summary>
        /// Registers each min text box as a left box, so FindTextBox can move between boxes. The
        /// registration happens when the control is initialized, before any key handler runs.
        /// </summary>
        private void MinTextBox_Initialized(object sender,EventArgs e)
        {
            cursorTracker.AddLeftTextBox(sender as TextBox);
        }

        private void MaxTextBox_Initialized(object sender, EventArgs e)
        {
            // Max text boxes are registered as right boxes, the counterpart of the min boxes.
            cursorTracker.AddRightTextBox(sender as TextBox);
        }

        // catch focus and select all text in box
        //     trendlist receive focus
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            TextBox mtb = sender as TextBox;
            if (mtb != null)
            {
                mtb.SelectAll();
            }
        }

        // catch focus and select all text in box
        //    trendlist catch focus 
        private void TextBox_Selected(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
            TextBox mtb = sender as TextBox;
            if (mtb != null)
            {
                mtb.SelectAll();
            }
        }

        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
         {
            e.Handled = true;
             TextBox mtb = sender as TextBox;
             if (mtb != null)
            {
                mtb.SelectAll();
            }
        }

        // catch focus and select all text in box
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click is always marked handled, so the mouse never places the caret. A click on
            // an unfocused box only focuses it, and the focus handlers then select all text;
            // clicks on a box that already has focus are swallowed.
            e.Handled = true;
             TextBox mtb = sender as TextBox;
             if (mtb != null)
             {
                if (!mtb.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    bool success = mtb.Focus();
                }
             }
        }
        /// <summary>
        /// Snapshot
        /// </summary>

        private void SaveSnapshot()
        {
            string filePath;
            string snapFilePath = AppSettings.AppConfig.MonitorOptions.SnapFilePath;
            string snapName = AppSettings.AppConfig.MonitorOptions.SnapName;

            // An empty name falls back to "Screen" and an empty path to the process's current
            // directory.
            if (snapName.Length == 0)
                snapName = "Screen";

            if (snapFilePath.Length == 0)
                snapFilePath = Environment.CurrentDirectory;

            int i = 1;
            string fileName;
            // Probes numbered names until one does not exist. With name "Screen", format png, and
            // Screen0001.png already present, the first pass tests Screen0001.png, the second
            // picks Screen0002.png. The "0000" format pads to four digits but does not cap them,
            // so 10000 gives five.
            while (true)
            {
                fileName = snapName;
                fileName += String.Format("{0:0000}", i);
                fileName += "." + (AppSettings.AppConfig.MonitorOptions.SnapShotFormatOption).ToString();

                filePath = System.IO.Path.Combine(snapFilePath, fileName);

                i += 1;

                if (File.Exists(filePath) == false)
                    break;
            }



            double height;
            double width;

            // CSV exports the selected data for the chart's visible X range, with the main window
            // title passed along. Neither CSV nor PNG writes anything for any other format, but
            // the popup below still reports the path.
            if (AppSettings.AppConfig.MonitorOptions.SnapShotFormatOption == SnapShotFormatEnum.csv)
            {
                DocumentStore mexp = new DocumentStore(drive, this);
                mexp.LoadDocument(DocumentStore.DataSource.selected, filePath, chart.XAxis.VisibleXMin, chart.XAxis.VisibleXMax, System.Windows.Application.Current.MainWindow.Title);
            }
            else if (AppSettings.AppConfig.MonitorOptions.SnapShotFormatOption == SnapShotFormatEnum.png)
            {
                height = chartGrid.ActualHeight;
                width = chartGrid.ActualWidth;

                // The bitmap takes chartGrid's current on-screen size at 96 dpi; the int casts
                // drop fractional pixels, e.g. 800.6 x 400.4 renders at 800 x 400.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)width, (int)height, 96, 96, System.Windows.Media.PixelFormats.Default);

                rtb.Render(chartGrid);

                BitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(rtb));

                FileStream f = new FileStream(filePath, FileMode.Create);
                enc.Save(f);
                f.Close();
            }
            // The confirmation popup is anchored to ReloadButton and, with StaysOpen false, closes
            // on the next click outside it.
            Popup popup = new Popup();
            popup.AllowsTransparency = true;
            popup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade;

            string captionString = localizer.LookupText("SnapshotDone"); 
            captionString += "\n" + filePath;
            popup.Child = new TextBlock() { Text = captionString, Background = new SolidColorBrush(Colors.LightYellow) };

            popup.PlacementTarget = ReloadButton;
            popup.IsOpen = true;
            popup.StaysOpen = false;
        }

        private bool SnapFolderExists()
        {
            // Checks only the configured folder; the current-directory fallback used by
            // SaveSnapshot is not considered here.
            return Directory.Exists(AppSettings.AppConfig.MonitorOptions.SnapFilePath);
        }


        /// <summary>
        /// shift xAxis to the next splitter
        /// </summary>

        private void ScrollNextSplitter()
        {
            // The index is clamped to the last splitter, so repeated presses stay there. With no
            // splitters it becomes -1, the check below fails, and the visible range is left as it
            // was.
            splitterIndex += 1;
            if (splitterIndex >= chart.XAxis.Splitters.Count)
            {
                splitterIndex = chart.XAxis.Splitters.Count - 1;
            }

            if (splitterIndex < chart.XAxis.Splitters.Count)
            {
                // Keeps the visible width and centers it on the splitter. For a visible range of
                // 10..30 (width 20) and a splitter at 50, the new range is 40..60.
                double v = chart.XAxis.VisibleXMax - chart.XAxis.VisibleXMin;
                chart.XAxis.VisibleXMin = chart.XAxis.Splitters[splitterIndex].Position -v / 2.0;
                chart.XAxis.VisibleXMax = chart.XAxis.VisibleXMin + v;
            }

            return;
        }

        /// <summary>
        /// returns if show button is visible
        /// </summary>
        private bool CanScrollNext()
        {
            if (!IsLoaded)
            {
                return false;
            }
            // hinttip: Splitter.Count=0, does not work here, because bind item (ListView) count rises first.
            return chart.XAxis.Splitters.Count > 1;
        }

        /// <summary>
        /// shift xAxis to the previous splitter
        /// </summary>
        private void ScrollPreviousSplitter()
        {
            // Clamped at the first splitter; with no splitters index 0 fails the count check and
            // nothing moves.
            splitterIndex -= 1;
            if (splitterIndex < 0)
                splitterIndex = 0;

            if (splitterIndex < chart.XAxis.Splitters.Count)
            {
                double v = chart.XAxis.VisibleXMax - chart.XAxis.VisibleXMin;
                chart.XAxis.VisibleXMin = chart.XAxis.Splitters[splitterIndex].Position - v / 2.0;
                chart.XAxis.VisibleXMax = chart.XAxis.VisibleXMin + v;
            }
            return;
        }

        /// <summary>
        /// returns if show button is visible
        /// </summary>
        private bool CanScrollPrevious()
        {
            // Same rule as CanScrollNext: false until the control is loaded, then at least two
            // splitters are needed.
            if (!IsLoaded)
            {
                return false;
            }
            return chart.XAxis.Splitters.Count > 1;
        }

        /// <summary>
        /// asks the user and removes the splitter from the chart and from the recording
        /// </summary>
        /// <param name="splitter"></param>
        private void ConfirmAndRemoveItem(ChartSplitter splitter)
        {
            string caption = localizer.LookupText(StringPool.ReadString(71424));
            string message = localizer.LookupText(StringPool.ReadString(71424));
            message = message + "\n" + splitter.Description;

            if (MessageBox.Show(message, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The splitter leaves the chart before the recording is touched. If deleting the
                // recorded entry by its key fails, only an error is logged and the chart does not
                // get the splitter back.
                chart.RemoveSplitter(splitter);
                if (RecordingEnabled && continuousMonitor != null)
                {
                    if (!continuousMonitor.Delete((RecordedItemKey)splitter.Key))
                    {
                        ErrorLog.Add(new LogEntry(StringPool.ReadString(73192), LogEntry.LogSeverity.Error));
                    }
                }
            }
        }
        #endregion

        #region Command handling for view.
        private void btnStep_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
            // Without a step item the click does nothing: no trigger is sent and the tooltip is
            // not updated.
            if (Settings.StepItem == null)
            {
                return;
            }
            byte val;
            lock (Settings.StepItem)
            {   // always lock the item before read/writing and do something with it !
                // In min/max mode each click toggles. When paused, the click writes StepValue and
                // unpauses; otherwise it clears the value and pauses. For example, three clicks
                // from a fresh start clear, write, clear. Other step types always clear the value.
                if (Settings.StepType == StepType.eMinMaxValue)
                {
                    // when the item session state is committed or read from drive, it ask your saved value for this step
                    // form the xml settings file.
                    // w/o committing in this settings file (we think of speed saving for transfer to disk each write), the writing remains local in the settings variables.
                    if (isPaused)
                        Settings.StepItem.ItemEditableValue = Settings.StepValue.ToString();
                    else
                        Settings.StepItem.ItemEditableValue = "";
                    isPaused = !isPaused;
                }
                else
                {
                    Settings.StepItem.ItemEditableValue = "";
                }
            }

            if (drive != null)
            {
                // The trigger is written after the lock is released and only with a drive present;
                // the editable value set above is what the trigger acts on.
                val = (byte)ClientCommand.eTrigger;
                drive.WriteClientCommand(Settings.StepItem, false, ref val);
            }

            // lastSavePath serves as a template whose item and value placeholders are filled in.
            // The value shows only while paused in min/max mode, which is exactly when the next
            // click will write StepValue.
            string str = lastSavePath;
            str = str.Replace($"<{StringResources.Messages.cItem}>", Settings.StepItem.ItemName); //"  <item name>"
            if (isPaused && Settings.StepType == StepType.eMinMaxValue)
            {
                str = str.Replace($"<{StringResources.Messages.cValue}>", Settings.StepValue.ToString()); //"  <value>"
            }
            else
            {
                str = str.Replace($"<{StringResources.Messages.cValue}>", ""); //"  <value>"
            }
            stepButton.ToolTip = str;
        }

        private void PulseStepTimer_Tick(object sender, EventArgs e)
        {
            if (Settings.StepItem == null)
            {
                return;
            }

            // Unlike the button, each tick in min/max mode writes StepValue whatever isPaused
            // says, then triggers the drive like a click does.
            if (Settings.StepType == StepType.eMinMaxValue)
            {
                lock (Settings.StepItem)
                {
                    Settings.StepItem.ItemEditableValue = Settings.StepValue.ToString();
                }
            }

            if (drive != null)
            {
                byte val = (byte)ClientCommand.eTrigger;
                drive.WriteClientCommand(Settings.StepItem, false, ref val);
            }
        }
        #endregion Command handling for view.

    }
}
