/*
 * Gives an operator panel for one drive: start, stop, reset and coast-stop commands, a PC-control
 * and a reverse checkbox, and a 0–100 slider with a matching text box for the speed reference. UI
 * handlers only put a Command into the single pending slot m_executeCommand. A background thread
 * takes that slot, builds a 32-bit command word (plus a second word with the speed reference for
 * Start and Slider) and writes it with WriteProcessData. A one-second DispatcherTimer enables the
 * controls only while the drive is online, in mode 1 and the bar is visible. It also shows the
 * drive's speed reference as the slider's progress.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using GalbeVan;
using System.Windows.Threading;
using System.Threading;
using DataLogger;
using RendaNia;
using DeviceScan;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;

namespace DCT
{
	/// <summary>
	/// Interaction logic for OperatingBar.xaml
	/// </summary>
	public partial class OperatingBar : LiveUserControlBase
	{

		#region Commands
        /// <summary>
        /// Static commands shared by every OperatingBar instance; the constructor adds Ctrl+Plus,
        /// Ctrl+Minus and Ctrl+R gestures to them.
        /// </summary>
        public static RoutedCommand btnStartCmd = new RoutedCommand("btnStartCmd", typeof(OperatingBar));
        public static RoutedCommand btnStopCmd = new RoutedCommand("btnStopCmd", typeof(OperatingBar));
        public static RoutedCommand btnResetCmd = new RoutedCommand("btnResetCmd", typeof(OperatingBar));
        public static RoutedCommand btnCoastCmd = new RoutedCommand("btnCoastCmd", typeof(OperatingBar));
		#endregion

        #region Varibles
        private GalbeVan.Drive m_drive;
        /// <summary>
        /// Built in code rather than XAML and put into OperationPanel by AddFrequencySlider, so it
        /// must not be used before that call.
        /// </summary>
        global::App.Drives.ProgressSlider sliderFreq = new global::App.Drives.ProgressSlider();
        private DispatcherTimer m_statusUpdateTimer;
        private Thread m_thread;
        /// <summary>
        /// Work items for the background thread; NoCommand means the pending slot is empty.
        /// </summary>
        private enum Command
        {
            Control,
            Stop,
            Start,
            Slider,
            Reset,
            Coast,
            Reverse,
            NoCommand
        }
        /// <summary>
        /// Mirrors the run bit (0x01) of the command word; set by Start and the initial state,
        /// cleared by Stop, Coast, unchecking PC control, or the worker when GetMotorReady is not
        /// 0x02.
        /// </summary>
        private bool m_RUN;
        private bool m_PCcontrol;
        private bool m_reverse;
        /// <summary>
        /// Single pending-command slot: UI handlers overwrite it and RunWorker reads and clears it,
        /// so a second command set before the worker runs replaces the first.
        /// </summary>
        private Command m_executeCommand = Command.NoCommand;
        /// <summary>
        /// Written by the timer tick and read by every CanExecute handler, so button enabling lags
        /// the drive state by up to one second.
        /// </summary>
        bool m_toolbarCanExecute = false;
        /// <summary>
        /// True while SetDefaults sets the checkboxes, so their Checked handlers update fields
        /// without queuing a command.
        /// </summary>
        private bool m_checkboxLock = false;
        private bool m_driveWasOffline = false;

        /// <summary>
        /// Hand-off between the worker and the UI thread: GetSpeedRef fills m_speedRef on the
        /// dispatcher and then raises m_speedRefReady, which GenerateAndWritePD waits on.
        /// </summary>
        private bool m_speedRefReady = false;
        private UInt32 m_speedRef = 0;
        private delegate void GetSpeedRefDelegate();
        #endregion

		/// <summary>
		/// Order matters: OperationPanel must exist before AddFrequencySlider, and BrandToolBar
		/// binds a tooltip onto sliderFreq, so it runs after the slider is created. The worker
		/// thread starts last, after the initial state has been read from the drive.
		/// </summary>
		public OperatingBar(GalbeVan.Drive drive):base(drive)
		{
            m_drive = drive;
            InitializeComponent();
            AddFrequencySlider();

            BrandToolBar();
            SetDefaults();



            m_statusUpdateTimer = new DispatcherTimer();
            m_statusUpdateTimer.Interval = new System.TimeSpan(0, 0, 1);

            m_statusUpdateTimer.Tick += new EventHandler(statusUpdateTimer_Tick);
            m_statusUpdateTimer.Start();

            editFrequency.Text = "0";
            editFrequency.IsReadOnly = false;

            ///Start
            btnStartCmd.InputGestures.Add(new KeyGesture(Key.OemPlus, ModifierKeys.Control));
            ///Stop
            btnStopCmd.InputGestures.Add(new KeyGesture(Key.OemMinus, ModifierKeys.Control));
            ///Reset
            btnResetCmd.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));

            //Open help page
            this.Loaded += new RoutedEventHandler(OperatingBar_Loaded);

            //start worker thread
            m_thread = new Thread(new ThreadStart(RunWorker));
            // A background thread does not keep the process alive once the foreground threads end.
            m_thread.IsBackground = true;
            m_thread.Start();
		}
	
		/// <summary>
		/// Copies the drive's current state into the controls without sending anything back.
		/// m_PCcontrol and m_reverse are still set, because the Checked handlers assign them before
		/// they check the lock.
		/// </summary>
		void SetDefaults()
		{
			m_checkboxLock = true;			
			if (m_drive.GetPCControl())
			{
				PCControlCheckBox.IsChecked = true;								
			}
			// A direction value of 0x02 is shown as reverse; any other value leaves the box
			// unchecked.
			if (m_drive.GetMotorDirection() == 0x02)
			{
				ReverseCheckBox.IsChecked = true;								
			}
		    if (m_drive.GetMotorRunning() == 0x02)
		    {
		        m_RUN = true;
		    }

		    #region speedRef bar
            // Setting Value raises slider_ValueChanged, which copies the rounded value into
            // editFrequency.
            sliderFreq.Value = m_drive.GetSpeedReference();
           
            #endregion		

			m_checkboxLock = false;
		}

        private void OperatingBar_Loaded(object sender, RoutedEventArgs e)
        {
            App.Help.UpdatePage(DCT.Help.HelpManager.HelpPages.OperatingToolbar);
        }


        /// <summary>
        /// Runs on the UI thread each second. A hidden bar, an offline drive or a mode other than 1
        /// all leave canExecute false, and then every control below is disabled.
        /// </summary>
        private void statusUpdateTimer_Tick(object sender, EventArgs e)
        {
            bool canExecute = false;

            if (this.Visibility == Visibility.Visible)
            {
                if (m_drive.IsOnline && m_drive.Mode == 1)
                {
                    canExecute = true;

                    // After a reconnect, the PC-control checkbox is synced again once the motor
                    // status is true. m_checkboxLock is not set here, so the changed box queues
                    // Command.Control through its handler, and unchecking also clears m_RUN.
                    if (m_driveWasOffline && m_drive.GetMotorStatus())
                    {
                        if (m_drive.GetPCControl())
                        {
                            PCControlCheckBox.IsChecked = true;                          
                        }
                        else
                        {
                            PCControlCheckBox.IsChecked = false;                           
                        }

                        // Cleared only inside the status check, so the sync is tried again on each
                        // tick until GetMotorStatus returns true.
                        m_driveWasOffline = false;
                    }

                    UpdateToolbarValues();
                }
                else
                {
                    // Any tick while visible but offline or in another mode marks the drive for a
                    // state sync on its next online tick.
                    m_driveWasOffline = true;
                }
            }

            //update can executes
            #region update can executes
            if (canExecute)
            {
                PCControlCheckBox.IsEnabled = true;
                ReverseCheckBox.IsEnabled = true;
                
                sliderFreq.IsEnabled = true;               
                m_toolbarCanExecute = true;
            }
            else
            {
                PCControlCheckBox.IsEnabled = false;
                ReverseCheckBox.IsEnabled = false;
               
                sliderFreq.IsEnabled = false;
                m_toolbarCanExecute = false;
            }
            #endregion	
        }

        void sliderFreq_SliderMovingEvent(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The slider queues a write only when it is released, not while it is dragged, so one drag
        /// gives one speed write.
        /// </summary>
        void sliderFreq_SliderStoppedEvent(object sender, EventArgs e)
        {
            m_executeCommand = Command.Slider;
        }

        /// <summary>
        /// ProgressBar also raises the routed RangeBase.ValueChanged event, so events from the
        /// slider template's progress bar are ignored here.
        /// </summary>
        void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.OriginalSource is ProgressBar)
                return;
            if (editFrequency != null)
            {
                // Assigning the rounded value raises this handler once more, but the second
                // rounding changes nothing. For example 37.456 becomes 37.46, and the text box
                // shows "37.46".
                sliderFreq.Value = Math.Round(sliderFreq.Value,2);
                editFrequency.Text = sliderFreq.Value.ToString();
                editFrequency.Background = Brushes.White;
                editFrequency.Foreground = Brushes.Black;
            } 
        }    		
		       	

		/// <summary>
		/// Execute handlers only queue the command; the worker does the write, so the UI never
		/// blocks on the drive.
		/// </summary>
		private void btnStartExecute(object sender, ExecutedRoutedEventArgs e)
		{            
            m_executeCommand = Command.Start;
		}

        /// <summary>
        /// Start, Stop, Reset and Coast all use the same rule: a drive exists and the last timer
        /// tick found it usable.
        /// </summary>
        private void btnStartCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            
            bool canExecute = false;
            if (m_drive != null)
            {
                if (m_toolbarCanExecute == true)
                {
                    canExecute = true;
                }
            }            
            e.CanExecute = canExecute;
        }

        private void btnStopExecute(object sender, ExecutedRoutedEventArgs e)
		{
            m_executeCommand = Command.Stop;
		}
        void btnStopCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            if (m_drive != null)
            {                
                if (m_toolbarCanExecute == true)
                {
                    canExecute = true;
                }
            }            
            e.CanExecute = canExecute;
        }

        private void btnResetExecute(object sender, ExecutedRoutedEventArgs e)
		{            
            m_executeCommand = Command.Reset;
		}
        void btnResetCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

            bool canExecute = false;
            if (m_drive != null)
            {
                if (m_toolbarCanExecute == true)
                {
                    canExecute = true;
                }
            }
            e.CanExecute = canExecute;
        }

        private void btnCoastExecute(object sender, ExecutedRoutedEventArgs e)
		{			
			m_executeCommand = Command.Coast;	
		}
        /// <summary>
        /// Shares the check with ExecuteCoastStop through CanCoastStopExecute.
        /// </summary>
        private void btnCoastCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCoastStopExecute();
        }

		private void editFrequency_TextChanged(object sender, TextChangedEventArgs e)
		{			
		}
        /// <summary>
        /// Only Enter applies the text. The value must parse in the current culture and lie within
        /// 0–100 inclusive, the slider's range, or the box turns red and nothing is queued. For
        /// example "12.3456" is sent as 12.35 and "120" turns red.
        /// </summary>
        private void editFrequency_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox editFreq = (TextBox)sender;
                double freqVal = 0;
                if (double.TryParse(editFrequency.Text, out freqVal) && freqVal >= 0 && freqVal <= 100)
                {
                    freqVal = double.Parse(editFrequency.Text);

                    freqVal = Math.Round(freqVal, 2);
                    editFreq.Background = Brushes.White;
                    editFreq.Foreground = Brushes.Black;
                    // Moving the slider raises slider_ValueChanged, which writes the rounded value
                    // back into the text box.
                    sliderFreq.Value = freqVal;
                    m_executeCommand = Command.Slider;
                }
                else
                {
                    editFreq.Background = Brushes.Red;
                    editFreq.Foreground = Brushes.White;
                }
            }
        }

		/// <summary>
		/// m_reverse changes even under the lock, so the next command word carries the new
		/// direction bit either way.
		/// </summary>
		void ReverseCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			m_reverse = true;

			if (m_checkboxLock == false)
			{
				m_executeCommand = Command.Reverse;
			}
		}

		void ReverseCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			m_reverse = false;
            if (m_checkboxLock == false)
            {
                m_executeCommand = Command.Reverse;
            }
		}
		
		void PCControlCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			m_PCcontrol = true;
            if (m_checkboxLock == false)
            {
			    m_executeCommand = Command.Control;
            }
		}

		/// <summary>
		/// Leaving PC control also drops the run flag, so a later command word does not carry the
		/// run bit.
		/// </summary>
		void PCControlCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			m_PCcontrol = false;
			m_RUN = false;
            if (m_checkboxLock == false)
            {
			    m_executeCommand = Command.Control;
            }
		}		

        #region Background thread
		/// <summary>
		/// Polls once per millisecond for ever; only Stop ends it, by aborting the thread. With no
		/// command pending, it checks GetMotorReady on each pass and clears m_RUN when that is not
		/// 0x02.
		/// </summary>
		private void RunWorker()
        {
           
            while (true)
            {
                // Only one pending command is held, and the latest one set wins. The pending
                // command is taken here, so a command set by the UI during a write is kept.
                Command command = m_executeCommand;
                if (command != Command.NoCommand)
                    m_executeCommand = Command.NoCommand;
                switch ( command )
                {
                    case Command.Reset:
                        // Reset sends a word with bit 0x04, waits 200 ms, then sends a Control
                        // word without that bit, so the reset bit is not left set.
                        GenerateAndWritePD(Command.Reset);
                        Thread.Sleep(200);
                        GenerateAndWritePD(Command.Control);
                        break;
                    case Command.NoCommand:
                        if (m_drive.GetMotorReady() != 0x02)
                        {                            
                            m_RUN = false;                            
                        }
                        break;
                    default:
                        GenerateAndWritePD(command);
                        break;
                }

                Thread.Sleep(1);
            }
        }
        #endregion

        /// <summary>
        /// Writes Progress, not Value, so the drive's reference is shown without raising
        /// ValueChanged or queuing a slider command.
        /// </summary>
        private void UpdateToolbarValues()
        {
            sliderFreq.Progress = m_drive.GetSpeedReference();
        }

        /// <summary>
        /// Gives the same answer as the other CanExecute handlers; any exception is rethrown with
        /// only its message kept.
        /// </summary>
        private bool CanCoastStopExecute()
        {
            try
            {
                bool canExecute = false;
                if (m_drive != null)
                {
                    if (m_toolbarCanExecute == true)
                    {
                        canExecute = true;
                    }
                }
                return canExecute;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to check if coast stop can execute. " + e.Message);
            }
        }

        #region Frequency slider
        /// <summary>
        /// Inserted at child index 4, so OperationPanel must already hold at least four children
        /// from the XAML.
        /// </summary>
        private void AddFrequencySlider()
        {
            sliderFreq.Style = (Style)Application.Current.Resources["SliderWithProgressBar"];
            sliderFreq.Name = "sliderFreq";                       
            sliderFreq.Width = 145;
            sliderFreq.Height = 25;
            sliderFreq.HorizontalAlignment = HorizontalAlignment.Stretch;
            sliderFreq.VerticalAlignment = VerticalAlignment.Stretch;
            sliderFreq.Orientation = Orientation.Horizontal;
            sliderFreq.TickPlacement = TickPlacement.BottomRight;
            // Range 0–100 with ticks every 5 and steps of 1; editFrequency_KeyUp checks against
            // the same 0–100 bounds.
            sliderFreq.TickFrequency = 5;
            sliderFreq.Minimum = 0;
            sliderFreq.Maximum = 100;
            sliderFreq.SmallChange = 1;
            sliderFreq.LargeChange = 1;
            sliderFreq.Value = 0;

            OperationPanel.Children.Insert(4, sliderFreq);
            sliderFreq.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            sliderFreq.Released += new global::App.Drives.ReleaseNotifyingSlider.ReleaseHandler(sliderFreq_SliderStoppedEvent);
 
        }
        #endregion

        /// <summary>
        /// Reads the slider's dependency property, so it must run on the UI thread. The value is
        /// scaled by 10000 and truncated, for example 50.25 gives 502500.
        /// </summary>
        void GetSpeedRef()
        {
            m_speedRef = (uint)(sliderFreq.Value * 10000);
            m_speedRefReady = true;
        }

        /// <summary>
        /// Builds and writes the process-data command word. Apart from Reset and Control, every
        /// command is dropped while PC control is off.
        /// </summary>
        void GenerateAndWritePD(Command command)
        {
            if ( command != Command.Reset && command != Command.Control && m_PCcontrol == false) 
                return;

            UInt32 PDval = 0;
            byte PDsize = 1;

            // The flag is cleared before the read is requested, so the wait below cannot pass on a
            // value left from an earlier call.
            m_speedRefReady = false;

            // Called on the UI thread (as from ExecuteCoastStop), the read runs directly. From the
            // worker, it is posted to the dispatcher, and the worker spins until the UI thread has
            // run it.
            if (this.Dispatcher.CheckAccess())
            {
                GetSpeedRef();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new GetSpeedRefDelegate(GetSpeedRef));
            }

            while (!m_speedRefReady)
            {
                Thread.Sleep(1);
            }
            // Base word from the current state: 0x01 run, 0x02 reverse, 0x300 PC control. For
            // example, running forward under PC control gives 0x301.
            if (m_RUN)
                PDval |= 0x01;
            if (m_reverse)
                PDval |= 0x02;
            if (m_PCcontrol)
                PDval |= 0x300;

            switch (command)
            {
                case Command.Coast:
                    // Coast clears the run bit, sets 0x08 and drops the run flag.
                    PDval &= 0xFFFFFFFE;
                    PDval |= 0x08;
                    m_RUN = false;
                    break;

                case Command.Reset:
                    PDval |= 0x04;
                    break;

                case Command.Slider:
                    // A size of 2 adds a second 32-bit word holding m_speedRef; only Slider and
                    // Start send the speed reference.
                    PDsize = 2;
                    break;

                case Command.Start:
                    PDsize = 2;
                    PDval |= 0x01;
                    m_RUN = true;
                    break;

                case Command.Stop:
                    PDval &= 0xFFFFFFFE;
                    // Stop clears both the run bit 0x01 and the coast bit 0x08.
                    PDval &= 0xFFFFFFF7;
                    m_RUN = false;
                    break;
            }

            // Each word is packed most significant byte first: 0x301 becomes 00 00 03 01, and a
            // speed of 500000 (0x0007A120) becomes 00 07 A1 20 in bytes 4–7.
            byte[] writePschedBytes = new byte[PDsize * 4];
            //set commandword
            for (int a = 3; a >= 0; a--)
            {
                if (a == 3)
                    writePschedBytes[a] = (byte)PDval;
                else
                    writePschedBytes[a] = (byte)(PDval >> ((3 - a) * 8));
            }
            if (PDsize > 1)
            {
                for (int a = 3; a >= 0; a--)
                {
                    if (a == 3)
                        writePschedBytes[a + 4] = (byte)m_speedRef;
                    else
                        writePschedBytes[a + 4] = (byte)(m_speedRef >> ((3 - a) * 8));
                }
            }
           
            // A failed write records a communication alarm for this drive, with the command's name
            // appended to the text of definition "OB1".
            if (m_drive.WriteProcessData(1, PDsize, writePschedBytes) == false)
            {
                RendaNia.EventReporting.EventStorage.AddEvent(new RendaNia.EventReporting.DCTEvent(EventDefinitionManager.GetDefinitionText("OB1") + command.ToString(),
                    m_drive.DriveName,
                    RendaNia.EventReporting.DCTEvent.EventType.CommunicationAlarm));
            }
        }        

        /// <summary>
        /// Stops the status timer and aborts the worker thread; the bar sends nothing more after
        /// this call.
        /// </summary>
        public void Stop()
        {
            if (m_statusUpdateTimer != null)
            {
                m_statusUpdateTimer.Stop();
            }
            if (m_thread != null)
            {
                m_thread.Abort();
            }            
        }

        /// <summary>
        /// Needs the main window to be a MainWindow holding a "Language" XmlDataProvider; each
        /// tooltip or label binds to a Text element by ID. The PC-control and reverse checkboxes
        /// use the same text for both tooltip and content, each through its own Binding. Images
        /// load from the Images folder under the application base directory.
        /// </summary>
        public void BrandToolBar()
        {
            MainWindow mw = Application.Current.MainWindow as MainWindow;

            //toolbar  
            Binding bindDetach = new Binding();
            bindDetach.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindDetach.XPath = "Text[@ID='lang_text_dct_0092']";
            this.ButtonDetach.SetBinding(Button.ToolTipProperty, bindDetach);

            Binding bindPCControl = new Binding();
            bindPCControl.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindPCControl.XPath = "Text[@ID='lang_text_dct_0105']";
            this.PCControlCheckBox.SetBinding(CheckBox.ToolTipProperty, bindPCControl);

            Binding bindPCControl2 = new Binding();
            bindPCControl2.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindPCControl2.XPath = "Text[@ID='lang_text_dct_0105']";
            this.PCControlCheckBox.SetBinding(CheckBox.ContentProperty, bindPCControl2);

            Binding bindStart = new Binding();
            bindStart.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindStart.XPath = "Text[@ID='lang_text_dct_0106']";
            this.StartButton.SetBinding(Button.ToolTipProperty, bindStart);


            Binding bindStop = new Binding();
            bindStop.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindStop.XPath = "Text[@ID='lang_text_dct_0107']";
            this.StopButton.SetBinding(Button.ToolTipProperty, bindStop);

            Binding bindReset = new Binding();
            bindReset.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindReset.XPath = "Text[@ID='lang_text_dct_0108']";
            this.ResetButton.SetBinding(Button.ToolTipProperty, bindReset);

            Binding bindSliderFreq = new Binding();
            bindSliderFreq.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindSliderFreq.XPath = "Text[@ID='lang_text_dct_0109']";
            sliderFreq.SetBinding(Slider.ToolTipProperty, bindSliderFreq);

            Binding bindtextboxFreq = new Binding();
            bindtextboxFreq.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindtextboxFreq.XPath = "Text[@ID='lang_text_dct_0110']";
            this.editFrequency.SetBinding(TextBox.ToolTipProperty, bindtextboxFreq);

            Binding bindReverse = new Binding();
            bindReverse.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindReverse.XPath = "Text[@ID='lang_text_dct_0111']";
            this.ReverseCheckBox.SetBinding(CheckBox.ToolTipProperty, bindReverse);

            Binding bindReverse2 = new Binding();
            bindReverse2.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindReverse2.XPath = "Text[@ID='lang_text_dct_0111']";
            this.ReverseCheckBox.SetBinding(CheckBox.ContentProperty, bindReverse2);

            Binding bindCoast = new Binding();
            bindCoast.Source = mw.FindResource("Language") as System.Windows.Data.XmlDataProvider;
            bindCoast.XPath = "Text[@ID='lang_text_dct_0112']";
            this.CoastStopButton.SetBinding(Button.ToolTipProperty, bindCoast);

            string startUp = System.AppDomain.CurrentDomain.BaseDirectory;
            imageDetachAttach.Source = WPFTools.LoadBitmapImageFromFile(System.IO.Path.Combine(startUp, "Images\\detach_attach.png"));
            imageStart.Source = WPFTools.LoadBitmapImageFromFile(System.IO.Path.Combine(startUp, "Images\\operating_start.png"));
            imageStop.Source = WPFTools.LoadBitmapImageFromFile(System.IO.Path.Combine(startUp, "Images\\operating_stop.png"));
            imageReset.Source = WPFTools.LoadBitmapImageFromFile(System.IO.Path.Combine(startUp, "Images\\operating_reset.png"));
            imageCoastStop.Source = WPFTools.LoadBitmapImageFromFile(System.IO.Path.Combine(startUp, "Images\\operating_coast_stop.png"));
        }

        /// <summary>
        /// Sends a coast stop at once on the caller's thread instead of through the pending slot,
        /// under the same enabling rule as the Coast button. Any exception is rethrown with only
        /// its message kept.
        /// </summary>
        public void ExecuteCoastStop()
        {
            try
            {
                if (CanCoastStopExecute())
                {
                    GenerateAndWritePD(Command.Coast);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to execute coast stop. " + e.Message);
            }
        }


        /// <summary>
        /// The bar holds no unsaved state, so closing is always allowed and CloseView has nothing
        /// to do.
        /// </summary>
        public override bool IsClosingViewOK()
        {
            return true;
        }

        public override void CloseView()
        {
            
        }

        /// <summary>
        /// Points help at the operating toolbar page only while the bar is attached.
        /// </summary>
        public override void ViewActivated()
        {
            if (IsAttached)
            {
                App.Help.UpdatePage(DCT.Help.HelpManager.HelpPages.OperatingToolbar);
            }                        
        }

        public override void CopyViewToClipboard()
        {            
        }

        /// <summary>
        /// The bar has nothing to copy, so the clipboard command stays disabled.
        /// </summary>
        public override bool CopyViewToClipboard_CanExecute()
        {
            return false;
        }


        public GalbeVan.Drive OperatingBarDrive
        {
            get
            {
                return m_drive;
            }
        }

        

    }
}
