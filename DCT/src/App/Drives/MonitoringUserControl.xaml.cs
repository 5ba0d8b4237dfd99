using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DataLogger;
using FileHandler;
using DCT.Monitoring;
using DCT.Monitoring.Settings;
using DCT.Monitoring.Settings.Signals;
using DCT.Settings;
using DCT.Settings.MonitoringOptions;
using Utils.Core.Client.Device;

namespace App.Drives
{
    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        private void LocalizeAndBindColumns()
        {
            try
            {
                Window window = Application.Current.MainWindow;

                lastFilePath = AppSettings.MessageCatalog.GetString(StringPool.ReadString(73403));

                BindToXmlResource(StartButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13119));
                BindToXmlResource(LogCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13196));
                BindToXmlResource(ZoomInButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13273));
                BindToXmlResource(ZoomOutButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13350));
                BindToXmlResource(AutoscrollCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(55926));
                BindToXmlResource(AutoScaleCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13427));
                BindToXmlResource(FitButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13504));
                BindToXmlResource(GridCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13581));
                BindToXmlResource(PlayButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13658));
                BindToXmlResource(PauseButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13735));
                BindToXmlResource(MarkerCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13812));
                BindToXmlResource(HorizontalRulersCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13889));
                BindToXmlResource(ScreenshotButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13966));
                BindToXmlResource(CopyButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(4259));
                BindToXmlResource(SaveButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(14027));
                BindToXmlResource(ExportButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(14104));
                BindToXmlResource(ClearButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(56003));
                BindToXmlResource(RefreshButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(4198));
                BindToXmlResource(ReloadButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(14242));
                BindToXmlResource(statusLabel, ContentControl.ContentProperty, StringPool.ReadString(73456));
                BindToXmlResource(stepButton, ContentControl.ContentProperty, StringPool.ReadString(73533));
                BindToXmlResource(AddSignalToggleButton, ContentControl.ContentProperty, StringPool.ReadString(73610));
                BindToXmlResource(zoomInButton, ContentControl.ContentProperty, StringPool.ReadString(73687));
                BindToXmlResource(zoomOutButton, ContentControl.ContentProperty, StringPool.ReadString(73764));
                BindToXmlResource(cursorLabel, ContentControl.ContentProperty, StringPool.ReadString(73841));
                BindToXmlResource(rangeLabel, ContentControl.ContentProperty, StringPool.ReadString(73918));
                BindToXmlResource(SettingsButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(14319));
                BindToXmlResource(HelpButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(14396));
                BindToXmlResource(unitLabel, ContentControl.ContentProperty, StringPool.ReadString(73995));

                HideToggleButton.Content = localizer.GetString(StringPool.ReadString(55677));

                signalValueLabel01.Header = localizer.GetString(StringPool.ReadString(9518));
                signalValueLabel01.Column = TrendSignalTableColumn.ToggleColumn;
                signalValueLabel02.Header = localizer.GetString(StringPool.ReadString(56377));
                signalValueLabel02.Column = TrendSignalTableColumn.TypeColumn;
                signalValueLabel03.Header = localizer.GetString(StringPool.ReadString(9620));
                signalValueLabel03.Column = TrendSignalTableColumn.NameColumn;
                signalValueLabel04.Header = localizer.GetString(StringPool.ReadString(19229));
                signalValueLabel04.Column = TrendSignalTableColumn.TypeExplorerColumn;
                signalValueLabel05.Header = localizer.GetString(StringPool.ReadString(9673));
                signalValueLabel05.Column = TrendSignalTableColumn.ValueColumn;
                signalValueLabel06.Header = localizer.GetString(StringPool.ReadString(10138));
                signalValueLabel06.Column = TrendSignalTableColumn.UnitColumn;
                signalValueLabel07.Header = localizer.GetString(StringPool.ReadString(10191));
                signalValueLabel07.Column = TrendSignalTableColumn.MinColumn;
                signalValueLabel08.Header = localizer.GetString(StringPool.ReadString(10350));
                signalValueLabel08.Column = TrendSignalTableColumn.MaxColumn;
                signalValueLabel09.Header = localizer.GetString(StringPool.ReadString(10403));
                signalValueLabel09.Column = TrendSignalTableColumn.DeltaColumn;
                signalValueLabel10.Header = localizer.GetString(StringPool.ReadString(9726));
                signalValueLabel10.Column = TrendSignalTableColumn.AverageColumn;
                signalValueLabel11.Header = localizer.GetString(StringPool.ReadString(9885));
                signalValueLabel11.Column = TrendSignalTableColumn.CursorAColumn;
                signalValueLabel12.Header = localizer.GetString(StringPool.ReadString(9938));
                signalValueLabel12.Column = TrendSignalTableColumn.CursorBColumn;
                signalValueLabel13.Header = localizer.GetString(StringPool.ReadString(10244));
                signalValueLabel13.Column = TrendSignalTableColumn.CursorDeltaColumn;
                signalValueLabel14.Header = localizer.GetString(StringPool.ReadString(9832));
                signalValueLabel14.Column = TrendSignalTableColumn.ScaleColumn;
                signalValueLabel15.Header = localizer.GetString(StringPool.ReadString(9779));
                signalValueLabel15.Column = TrendSignalTableColumn.OffsetColumn;
                signalValueLabel16.Header = localizer.GetString(StringPool.ReadString(10297));
                signalValueLabel16.Column = TrendSignalTableColumn.DescriptionColumn;

                MonitorControl.LocalizedDayAbr = localizer.GetString("DCT_Common_DayAbbreviation");
                lastSavePath = localizer.GetString("DCT_Monitoring_BufferMemoryUsage");
            }
            catch (Exception ex)
            {
                throw new Exception("SetLocalization() failed: " + ex.Message);
            }
        }

        private void BindToXmlResource(FrameworkElement element, DependencyProperty dependencyProperty, string propertyName)
        {
            var currentDct = Application.Current.MainWindow as MainWindow3;

            var bind = new Binding
            {
                Source = (XmlDataProvider)currentDct.FindResource("DCT"),
                XPath = propertyName
            };

            element.SetBinding(dependencyProperty, bind);
        }

        private void listSignals_Click(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked?.Column == null)
                return;

            ColumnSorter.Sort(signalList, headerClicked.Column.Header.ToString());
            SnapshotSignalList();
        }

        private void listTypeCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is ComboBox comboBox)) return;
            MonitorSignal rowView = (MonitorSignal)comboBox.DataContext;
            rowView.IsEditing = false;
        }

        private void signalListTypeCombo_Init(object sender, EventArgs e)
        {
            if (!(sender is ComboBox combo)) return;
            MonitorSignal signalDetails = (MonitorSignal)combo.DataContext;
            signalDetails.SignalListTypeCombo = combo;
            PopulateStepTypes(combo);
        }

        private void signalListItemCombo_Init(object sender, EventArgs e)
        {
            if (!(sender is ItemSelectorControl combo)) return;
            MonitorSignal signalDetails = (MonitorSignal)combo.DataContext;
            signalDetails.SignalListItemCombo = combo;
        }

        private void TypeItemTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (isReadOnly)
            {
                return;
            }

            if (e.ClickCount == 2)
            {
                e.Handled = true;
                MonitorSignal viewData = (MonitorSignal)signalList.SelectedItem;
                if (viewData == null)
                    return;
                if (viewData.IsEditing == true)
                {
                    return;
                }

                viewData.IsEditing = true;

                foreach (StepTypeOption col in viewData.SignalListTypeCombo.Items)
                {
                    if (((viewData.Type == MotorSignalType) && (col.Type == SignalSourceType.Motor)) ||
                        ((viewData.Type == InputSignal) && (col.Type == SignalSourceType.Input)) ||
                        ((viewData.Type == OutputSignal) && (col.Type == SignalSourceType.Output)) ||
                        ((viewData.Type == HmiSignalType) && (col.Type == SignalSourceType.Hmi)))
                    {
                        viewData.SignalListTypeCombo.SelectedItem = col;

                        viewData.SignalListTypeCombo.SelectionChanged += SignalListTypeCombo_SelectionChanged;

                        FillItemsSource(viewData.SignalListTypeCombo, viewData.SignalListItemCombo);

                        foreach (IItemLocation signal in viewData.SignalListItemCombo.Items)
                        {
                            if (viewData.Name == signal.Name)
                            {
                                viewData.SignalListItemCombo.SelectedItem = signal;
                                break;
                            }
                        }

                        logger.Debug("Current item: " + viewData.Name);

                        viewData.SignalListItemCombo.ItemSelected -= OnSignalItemSelected;
                        viewData.SignalListItemCombo.ItemSelected += OnSignalItemSelected;

                        break;
                    }
                }
            }
        }

        private void m_BufferUsageTimer_Tick(object sender, EventArgs e)
        {
            BufferUsage = MonitorControl.CurrentBufferUsePercent;
        }

        public Monitor.Monitor MonitorControl => chart;

        public MonitoringSettings SerializableSettings => new MonitoringSettings
        {
            DriveSettings =
            {
                new DriveMonitoringSettings()
                {
                    MonitoringSignals = MonitorSignalGroup
                }
            }
        };

        private void ComboItems_OnDropDownOpened(object sender, EventArgs e)
        {
            if (SignalEditorPanel.Items == null || SignalEditorPanel.Items.Count <= 0)
                FillItemsSource(SignalTypeComboBox, SignalEditorPanel);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void InitializeComponent()
        {
            if (isLoaded)
            {
                return;
            }
            isLoaded = true;
            System.Uri resourceLocater = new System.Uri("MonitoringUserControl.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
    }
}
