/*
 * A modal settings dialog for a data logger view. The caller sets the three style colors and the
 * sample interval after construction, and the Loaded handler copies them into the color buttons
 * and the interval box when the window is shown. A color button keeps its pick only as its own
 * background brush; OK reads the brushes back into the properties, parses the interval and closes
 * with DialogResult true. Line colors work differently: the combo lists the passed signals, and a
 * picked line color is written straight onto the selected MonitorSignal, so it stays in effect
 * whether the dialog ends with OK or Cancel.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using RendaNia;
using DCT.Monitoring;

namespace DCT
{
    /// <summary>
    /// Interaction logic for DataLoggerViewSettingsDialog.xaml
    /// </summary>
    public partial class DataLoggerViewSettingsDialog : Window
    {
        /// <summary>
        /// These are the signals listed in the line combo. Each combo item carries its
        /// MonitorSignal as DataContext, and the selection and line color handlers read it back
        /// from there.
        /// </summary>
        private ObservableCollection<MonitorSignal> m_Signals;

        public Color ColorBackGround { get; set; }
        public Color ColorGridLines { get; set; }
        public Color ColorSeparators { get; set; }
        /// <summary>
        /// An unsigned 16-bit value, so the accepted range is 0 to 65535. It is shown in
        /// editInterval on load and replaced on OK only when the text parses.
        /// </summary>
        public UInt16 SampleInterval { get; set; }

        public DataLoggerViewSettingsDialog(ObservableCollection<MonitorSignal> signals)
        {
            m_Signals = signals;

            InitializeComponent();

            string path = System.AppDomain.CurrentDomain.BaseDirectory;
            // The icon path is resolved against the application base directory, not the working
            // directory.
            Icon = WPFTools.LoadIconFromFile(Path.Combine(path,"Images\\monitoring_settings.png"));

            SetLanguageBindings(App.Language);

            // With no signal collection the combo stays empty and the line properties group is
            // disabled.
            if (m_Signals != null)
            {
                foreach (MonitorSignal ms in m_Signals)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.DataContext = ms;
                    item.Content = ms.Name;
                    comboLines.Items.Add(item);
                }
            }
            else
            {
                LinePropertiesGroupBox.IsEnabled = false;
            }

            // Selecting the first entry raises SelectionChanged, which fills the line color button
            // from the first signal's color.
            comboLines.SelectedIndex = 0;

            // The handlers are attached here, so any values the caller assigns to the color and
            // interval properties between construction and ShowDialog are the ones Loaded
            // displays.
            Loaded += new RoutedEventHandler(MonitorSettingsDialog_Loaded);
            PreviewKeyUp += new KeyEventHandler(MonitorSettingsDialog_PreviewKeyUp);
        }

        private void SetLanguageBindings(LanguageManager languageManager)
        {
     
            btnOK.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0146");
            btnCancel.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0147");
            
            Title = languageManager.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0072");

            this.MonitoringGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0073");
            this.SampleIntervalTextBlock.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0079");

            this.StyleColorsGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0082");
            this.BackgroundTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0086");
            this.textGridLine.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0087");
            this.textSeparators.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0088");

            this.LinePropertiesGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0090");
            this.LineTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0091");

            this.GeneralGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0092");
            this.LineColorTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0093");
        }

        /// <summary>
        /// Converts the WPF color to a System.Drawing color channel by channel, alpha included, for
        /// the Windows Forms picker, and converts the result back the same way. When the picker
        /// closes with anything but OK, the input color is returned unchanged.
        /// </summary>
        private Color EditColor(Color color)
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            colorDialog.AllowFullOpen = true;
            colorDialog.ShowHelp = false;
            colorDialog.Color = System.Drawing.Color.FromArgb(color.A,color.R, color.G, color.B);
            
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color drawingColor = colorDialog.Color;                
                color = Color.FromArgb(drawingColor.A,colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);                                
            }

            return color;
        }

        private void MonitorSettingsDialog_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the same help page that Loaded registers with UpdatePage.
                App.Help.OpenPage(Help.HelpManager.HelpPages.Monitor_Settings);
            }
        }

        private void MonitorSettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {            
            // Clearing Content leaves each button showing only its background brush. That brush is
            // both the color swatch and the store that OK later reads.
            btnBGColor.Content = null;
            btnBGColor.Background = new SolidColorBrush(ColorBackGround);

            btnGridLines.Content = null;
            btnGridLines.Background = new SolidColorBrush(ColorGridLines);

            btnSeparators.Content = null;
            btnSeparators.Background = new SolidColorBrush(ColorSeparators);

            editInterval.Text = SampleInterval.ToString();

            App.Help.UpdatePage(Help.HelpManager.HelpPages.Monitor_Settings);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The casts rely on each color button's background being a SolidColorBrush, which
            // Loaded and the click handlers always assign. The colors are stored before the
            // interval is checked, so a rejected interval leaves the new colors in the properties
            // while the dialog stays open.
            ColorBackGround = ((SolidColorBrush)btnBGColor.Background).Color;
            ColorSeparators = ((SolidColorBrush)btnSeparators.Background).Color;
            ColorGridLines = ((SolidColorBrush)btnGridLines.Background).Color;

            UInt16 sampleInc = 0;

            // Text that is not a whole number in the UInt16 range keeps the dialog open without
            // setting DialogResult, for example "70000" (above 65535) or "-1".
            if (!UInt16.TryParse(editInterval.Text, out sampleInc))
            {
                return;
            }
            
            SampleInterval = sampleInc;

            DialogResult = true;
            Close();
        }    

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the color and interval properties unchanged, but it does not undo line
            // colors already written to the signals.
            DialogResult = false;
            Close();
        }

        private void btnBGColor_Click(object sender, RoutedEventArgs e)
        {
            // The picker starts from the property value, which only OK updates, so reopening it
            // shows the color from when the dialog opened rather than an earlier pick.
            btnBGColor.Background = new SolidColorBrush(EditColor(ColorBackGround));
        }

        private void btnGridLines_Click(object sender, RoutedEventArgs e)
        {
            btnGridLines.Background = new SolidColorBrush(EditColor(ColorGridLines));
        }

        private void btnSeparators_Click(object sender, RoutedEventArgs e)
        {
            btnSeparators.Background = new SolidColorBrush(EditColor(ColorSeparators));
        }

        private void comboLines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the signal back from the DataContext that the constructor set on each combo
            // item.
            MonitorSignal ms = (comboLines.SelectedItem as ComboBoxItem).DataContext as MonitorSignal;

            if (ms != null)
            {
                btnLineColor.Background = new SolidColorBrush(ms.Color);
            }
        }

        private void btnLineColor_Click(object sender, RoutedEventArgs e)
        {
            // The background is a SolidColorBrush only once a line selection has filled it;
            // otherwise the click does nothing.
            SolidColorBrush brushColor = btnLineColor.Background as SolidColorBrush;

            if (brushColor != null)
            {
                Color color = EditColor(brushColor.Color);
                btnLineColor.Background = new SolidColorBrush(color);

                ComboBoxItem selectedItem = comboLines.SelectedItem as ComboBoxItem;
                MonitorSignal ms = selectedItem != null ? selectedItem.DataContext as MonitorSignal : null;

                if (ms != null)
                {
                    // Writes the picked color onto the shared signal object immediately, not when
                    // OK is pressed.
                    ms.Color = color;
                }
            }
        }

        /// <summary>
        /// Only colors the box as a hint: like OK, it accepts only UInt16, e.g. "2.5" turns red.
        /// The null check covers TextChanged firing during InitializeComponent before the field is
        /// assigned.
        /// </summary>
        private void editInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInterval == null)
            {
                return;
            }

            UInt16 val;

            if (!UInt16.TryParse(editInterval.Text, out val))
            {
                editInterval.Background = new SolidColorBrush(Colors.Red);
            }
            else
            {
                editInterval.Background = new SolidColorBrush(Colors.White);
            }
        }
    }

}
