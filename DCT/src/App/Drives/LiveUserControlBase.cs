using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Collections.Generic;
using DCT.RENBERA41x.Helper;
using DCT.RENBERA41x.Infrastructure.MultiMonitor;
using DCT.RENBERA41x.ViewModels;
using GalbeVan;
using DCT;

namespace App.Drives
{
    /// <summary>
    /// A base class for all user controls.
    /// Contains helper methods for detaching and attaching views.
    /// Each derived class has to define the Content of the user control.
    /// </summary>
    public abstract class LiveUserControlBase : UserControl, INotifyPropertyChanged, PrintOptions
    {
        #region Enum

        /// <summary>
        /// Stores, if a view is docked or floating
        /// </summary>
        public enum ViewState
        {
            Docked = 0,

            Floating = 1
        };
        #endregion

        #region Commands
        private ICommand _saveCommand;

        private ICommand _undoCommand;

        private ICommand _printCommand;

        private ICommand _detachCommand;

        private ICommand _detachFullScreenCommand;

        
        /// <summary>
        /// Gets the ApplicationSaveCommand
        /// </summary>
        public ICommand ApplicationSaveCommand
        {
            // Each command is created once, on first access, and the same instance is returned
            // afterwards, so bindings keep one command per control.
            get { return _saveCommand ?? (_saveCommand = new RelayCommand(x => this.ApplicationSaveCommandInvoked(x), x => this.ApplicationSaveCommand_CanExecute(x))); }
        }

        /// <summary>
        /// Gets the ApplicationUndoCommand
        /// </summary>
        public ICommand ApplicationUndoCommand
        {
            get { return _undoCommand ?? (_undoCommand = new RelayCommand(x => this.ApplicationUndoCommandInvoked(x), x => this.ApplicationUndoCommand_CanExecute(x))); }
        }

        /// <summary>
        /// Gets the ApplicationPrintCommand
        /// </summary>
        public ICommand ApplicationPrintCommand
        {
            get { return _printCommand ?? (_printCommand = new RelayCommand(x => this.ApplicationPrintCommandInvoked(x), x => this.ApplicationPrintCommand_CanExecute(x))); }
        }

        /// <summary>
        /// Gets the command that detaches the view into a floating window or closes that window.
        /// </summary>
        public ICommand DetachCommand
        {
            // There is no CanExecute delegate, so this command can always run, whether the view is
            // docked or floating.
            get { return _detachCommand ?? (_detachCommand = new RelayCommand(x => this.DetachCommandInvoked(x))); }
        }

        /// <summary>
        /// Gets the command that switches the view to or from full screen.
        /// </summary>
        public ICommand DetachFullScreenCommand
        {
            get { return _detachFullScreenCommand ?? (_detachFullScreenCommand = new RelayCommand(x => this.DetachFullScreenCommandInvoked(x))); }
        }

        #endregion

        #region Abstract members
        /// <summary>
        /// Returns true, if the document of the view can be saved.
        /// </summary>
        public abstract bool CanSaveDocument();

        /// <summary>
        /// Prints the content of the view.
        /// </summary>
        public abstract void PrintContent();

        /// <summary>
        /// Refreshes the view.
        /// </summary>
        public abstract void RefreshView();

        /// <summary>
        /// Updates the state of the view.
        /// </summary>
        public abstract void UpdateState();

        /// <summary>
        /// Returns true, if the last changes can be undone.
        /// </summary>
        public abstract bool CanUndo();
        #endregion

        #region Properties and Fields
        /// <summary>
        /// true, if the tab is attached, false otherwise
        /// </summary>
        public bool IsAttached { get; private set; }

        /// <summary>
        /// Stores the comment.
        /// </summary>
        private string _comment = string.Empty;

        /// <summary>
        /// Holds if the live widget group are expanded in the current user control.
        /// </summary>
        public bool ListGroupsExpanded { get { return !AppSettings.AppConfig.ParameterAndValueOptions.CollapseLWGroupsByDefault; } }

        /// <summary>
        /// True if usercontrol can be printed
        /// </summary>
        public virtual bool CanBePrinted { get { return true; } }

        /// <summary>
        /// Stores, if a view is opened in full screen mode or not
        /// </summary>
        public bool IsFullscreen { get; private set; }

        /// <summary>
        /// Name of the view (of the displayed drive)
        /// </summary>
        public string DriveName
        {
            get { return GetTitleText(); }
        }

        /// <summary>
        /// Name of the category of the view (e.g. Motion Control).
        /// </summary>
        public virtual string ViewName
        {
            get
            {
                string viewName = string.Empty;
                // get the name of the category
                if (IsAttached)
                {
                    TabItem tabItem = this.Parent as TabItem;
                    if (tabItem != null && this.Parent != null)
                    {
                        // An XML-bound header gives its text through InnerText, because ToString
                        // on an XmlElement does not give the header text.
                        if (tabItem.Header is XmlElement)
                        {
                            viewName = ((XmlElement)tabItem.Header).InnerText;
                        }
                        else if (tabItem.Header != null)
                        {
                            viewName = tabItem.Header.ToString();
                        }
                    }
                }
                else if (m_TabItem != null)
                {
                    // When detached, the header is read from the stored tab item, because the view
                    // no longer has a TabItem parent.
                    viewName = m_TabItem.Header.ToString();
                }
                return viewName;
                
            }
        }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>The comment.</value>
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to print comment.
        /// </summary>
        /// <value><c>true</c> if [print comment]; otherwise, <c>false</c>.</value>
        public bool PrintComment { get; set; }

        /// <summary>
        /// Gets the file path of the drive.
        /// </summary>
        public string FilePath
        {
            get
            {
                if (drive != null)
                {
                    return drive.DriveProperties.FilePath;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the AutomationName
        /// </summary>
        public virtual string AutomationName
        {
            get { return AutomationProperties.GetName(this); }
        }
        #endregion
        
        #region Delegates and Events
        /// <summary>
        /// Activated event handler
        /// </summary>
        public event SourceHandler ActivatedEvent;
        
        #endregion

        #region variables
        /// <summary>
        /// The floatting window
        /// </summary>
        protected Window floatingWindow;

        /// <summary>
        /// The drive that corresponds to the view
        /// </summary>
        protected Drive drive;

        /// <summary>
        /// The source of the view
        /// </summary>
        protected readonly DriveKey documentSource;

        /// <summary>
        /// The application logger
        /// </summary>
        protected ILogger logger;

        /// <summary>
        /// The dock panel that holds the title header and the view in the floating window.
        /// </summary>
        private DockPanel m_MainDockPanel;

        /// <summary>
        /// The dock panel that held a docked view before it was detached.
        /// </summary>
        private DockPanel parentDockPanel;

        /// <summary>
        /// The tab item that held the view before it was detached.
        /// </summary>
        private TabItem m_TabItem;

        /// <summary>
        /// The tab control that held the view before it was detached.
        /// </summary>
        private TabControl m_TabControl;

        #endregion variables

        /// <summary>
        /// Content kept while the control is unloaded.
        /// </summary>
        private object m_StoreContent;

        /// <summary>
        /// Command bindings storage.
        /// </summary>
        private List<CommandBinding> _commandBindings;

        #region Constructors
        /// <summary>
        /// constructor that uses the logger of the main window
        /// </summary>
        /// <param name="source">source of the view</param>
        public LiveUserControlBase(DriveKey source) : this(source, ((MainWindow3)System.Windows.Application.Current.MainWindow).Logger)
        {
        }

        /// <summary>
        /// constructor with parameters
        /// </summary>
        /// <param name="source">source of the view</param>
        /// <param name="logger">logger</param>
        public LiveUserControlBase(DriveKey source, ILogger logger)
        {
            documentSource = source;
            // drive stays null when the source is not a Drive. FilePath then returns an empty
            // string, and the status panel receives a null drive.
            if (documentSource is Drive)
            {
                drive = documentSource as Drive;
            }

            this.logger = logger;

            IsAttached = true;
            // The control is not a focus scope of its own, so keyboard focus inside it counts
            // toward the focus scope of the surrounding window.
            FocusManager.SetIsFocusScope(this, false);
            this.Loaded += new RoutedEventHandler(LiveUserControlBase_Loaded);
            this.Unloaded += new RoutedEventHandler(LiveUserControlBase_Unloaded);
            // The default comment text comes from the message catalog and replaces the empty
            // initial value.
            this._comment = AppSettings.MessageCatalog.Get("LiveUserControlBase.CommentDefaultValue");
        }
        #endregion

        private void LiveUserControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_StoreContent != null)
            {
                // Detaching removes this control from the visual tree, which raises Unloaded. The
                // content saved there is put back here, so the view shows its content again in the
                // floating window or after it is docked again.
                this.Content = m_StoreContent;
            }
            this.RefreshView();
        }
        private void LiveUserControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.Content != null)
            {
                // The content is kept only when it is present. A second Unloaded with no Loaded in
                // between then cannot overwrite the saved content with null.
                m_StoreContent = this.Content;
            }
            // The content is cleared while the control is outside the tree and restored on the
            // next Loaded.
            this.Content = null;

            this.OnHidden();
        }

        /// <summary>
        /// Gets the title text.
        /// </summary>
        /// <returns>the title text</returns>
        private string GetTitleText()
        {
            return this.documentSource.TabHeader;
        }

        #region Detach methods

        /// <summary>
        /// This is a helper method that creates the floating window.
        /// </summary>
        public void DetachToWindow()
        {
            floatingWindow = new Window();
            floatingWindow.Owner = Application.Current.MainWindow;
            // The floating window takes its style from the main window so that both look the same.
            floatingWindow.Style = ((MainWindow3)Application.Current.MainWindow).Style;
            floatingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            floatingWindow.Closing += new System.ComponentModel.CancelEventHandler(FloattingWindow_Closing);
            floatingWindow.Activated += new EventHandler(FloattingWindow_Activated);
            floatingWindow.Deactivated += new EventHandler(FloattingWindow_Deactivated);
            // Topmost keeps the floating window above other windows after it is no longer owned by
            // the main window.
            floatingWindow.Topmost = true;
            floatingWindow.Title = this.GetTitleText();
            floatingWindow.PreviewKeyUp += new KeyEventHandler(FloattingWindow_PreviewKeyUp);

            if (this is IDockedView)
            {
                this.parentDockPanel = this.Parent as DockPanel;
                this.parentDockPanel.Children.Remove(this);
                // A view from a dock panel has no tab size to copy, so the window sizes itself to
                // the view.
                floatingWindow.SizeToContent = SizeToContent.WidthAndHeight;
                floatingWindow.Title += " - " + AppSettings.MessageCatalog.Get("MOTION TABLE");
            }
            else
            {
                this.m_TabItem = this.Parent as TabItem;
                this.m_TabControl = this.m_TabItem.Parent as TabControl;
                // Hide the tab
                this.m_TabItem.Visibility = System.Windows.Visibility.Collapsed;
                // Make sure there is no active content in the tab item
                this.m_TabItem.Content = null;
                // Select the other tab
                if (0 == this.m_TabControl.Items.Count)
                {
                    // let the tab control be the focused element in the application
                    m_TabControl.Focus();
                }
                else
                {
                    // Every item in the tab control must be a TabItemWithClose, or the cast in
                    // this loop throws. The first item other than the detached one is selected.
                    foreach (TabItemWithClose tabItem in m_TabControl.Items)
                    {
                        if (tabItem != m_TabItem)
                        {
                            m_TabControl.SelectedItem = tabItem;
                            break;
                        }
                    }
                }

                
                // ActualHeight and ActualWidth still hold the size from the last layout pass in
                // the tab, so the window opens at the size the view had there.
                floatingWindow.Height = ActualHeight;
                floatingWindow.Width = ActualWidth;
                if (m_TabItem.Header is XmlElement)
                {
                    floatingWindow.Title += " - " + ((XmlElement)m_TabItem.Header).InnerText;
                }
                else
                {
                    floatingWindow.Title += " - " + m_TabItem.Header.ToString();
                }
                
            }
            
            // title header above the view
            m_MainDockPanel = new DockPanel();
            m_MainDockPanel.LastChildFill = true;

            // LastChildFill is set and this control is added last, so it fills the space below the
            // status panel whatever dock side it has.
            DockPanel.SetDock(this, Dock.Bottom);

            DriveStatusPanel views = new DriveStatusPanel();
            views.Name = "title_headers";
            views.StatusDrive = drive;
            views.DefaultUserControl = this;
            DockPanel.SetDock(views, Dock.Top);

            // The status panel is added first so that it takes the top strip before the view fills
            // the rest.
            m_MainDockPanel.Children.Add(views);
            m_MainDockPanel.Children.Add(this);
            
            floatingWindow.Content = m_MainDockPanel;
            floatingWindow.Show();
            // The owner is focused while the link still exists, and then focus moves to the new
            // window.
            floatingWindow.Owner.Focus();
            // The owner is set before Show so that CenterOwner can place the window over the main
            // window. Clearing it afterwards means the window is no longer tied to the main
            // window, for example when the main window is minimized.
            floatingWindow.Owner = null;
            floatingWindow.Focus();

            floatingWindow.ShowInTaskbar = false;

            floatingWindow.Icon = ImageLoader.LoadImage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.PATH_DCT_ICON));
            
            IsAttached = false;
        }
        #endregion Detach methods

        #region DetachFullscreen methods
        /// <summary>
        /// Shows the view in a borderless, maximized window.
        /// </summary>
        public void DetachToFullscreen()
        {
            floatingWindow = new Window();
            floatingWindow.Owner = Application.Current.MainWindow;
            // With no border, maximized and not resizable, the window covers the whole screen.
            // Escape closes it through FloattingWindow_KeyDown.
            floatingWindow.WindowStyle = RendaNia.None;
            floatingWindow.WindowState = WindowState.Maximized;
            floatingWindow.ResizeMode = ResizeMode.NoResize;
            floatingWindow.Closing += new System.ComponentModel.CancelEventHandler(FloattingWindow_Closing);
            floatingWindow.KeyDown += new KeyEventHandler(FloattingWindow_KeyDown);
            floatingWindow.Topmost = true;
            floatingWindow.Title = this.GetTitleText();
            floatingWindow.PreviewKeyUp += new KeyEventHandler(FloattingWindow_PreviewKeyUp);
            if (this is IDockedView)
            {
                this.parentDockPanel = this.Parent as DockPanel;
                this.parentDockPanel.Children.Remove(this);
            }
            else
            {
                this.m_TabItem = this.Parent as TabItem;
                this.m_TabControl = this.m_TabItem.Parent as TabControl;
                // Hide the tab
                this.m_TabItem.Visibility = System.Windows.Visibility.Collapsed;
                // Make sure there is no active content in the tab item
                this.m_TabItem.Content = null;
                // Select the other tab
                if (0 == this.m_TabControl.Items.Count)
                {
                    // let the tab control be the focused element in the application
                    m_TabControl.Focus();
                }
                else
                {
                    foreach (TabItemWithClose tabItem in m_TabControl.Items)
                    {
                        if (tabItem != m_TabItem)
                        {
                            m_TabControl.SelectedItem = tabItem;
                            break;
                        }
                    }
                }
                
                if (m_TabItem.Header is XmlElement)
                {
                    floatingWindow.Title += " - " + ((XmlElement)m_TabItem.Header).InnerText;
                }
                else
                {
                    floatingWindow.Title += " - " + m_TabItem.Header.ToString();
                }
                if (0 == this.m_TabControl.Items.Count)
                {
                    // let the tab control be the focused element in the application
                    m_TabControl.Focus();
                }
            }

            // title header above the view
            m_MainDockPanel = new DockPanel();
            m_MainDockPanel.LastChildFill = true;

            DockPanel.SetDock(this, Dock.Bottom);

            DriveStatusPanel views = new DriveStatusPanel();
            views.StatusDrive = drive;
            views.DefaultUserControl = this;
            DockPanel.SetDock(views, Dock.Top);

            m_MainDockPanel.Children.Add(views);
            m_MainDockPanel.Children.Add(this);

            floatingWindow.Content = m_MainDockPanel;
            floatingWindow.Show();
            floatingWindow.Owner.Focus();
            floatingWindow.Owner = null;
            floatingWindow.Focus();
            floatingWindow.ShowInTaskbar = false;
            floatingWindow.Icon = ImageLoader.LoadImage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.PATH_DCT_ICON));

            // Both flags are set together. InternalMaximizeRestore uses IsFullscreen to tell a
            // full-screen window from an ordinary floating one.
            IsFullscreen = true;
            IsAttached = false;

        }
        #endregion DetachFullscreen methods


        #region Attach methods
        /// <summary>
        /// This is the helper method that closes the floating window 
        /// and attaches the user conntrol back in the tab
        /// </summary>
        public void ReattachView()
        {
            // remove the user control from the floating window 
            m_MainDockPanel.Children.Remove(this);
            floatingWindow.Content = null;
            // The window reference is dropped before the view is docked, so ParentWindow returns
            // the main window from here on.
            floatingWindow = null;

            if (this is IDockedView)
            {
                // attach it back at the original position
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                DockPanel.SetDock(this, Dock.Top);
                // The view is inserted at index 0 so that it is again the first child of its dock
                // panel, docked to the top.
                this.parentDockPanel.Children.Insert(0, this);
            }
            else
            {
                // attach the content back in the tabItem
                this.m_TabItem.Content = this;
                this.m_TabItem.Visibility = System.Windows.Visibility.Visible;
                // The restored tab is selected so that the docked view is the visible one.
                this.m_TabControl.SelectedItem = this.m_TabItem;
            }
            
            // Both flags are reset together, so the next toggle starts from the docked state.
            IsAttached = true;
            IsFullscreen = false;
        }
        #endregion Attach methods

        #region Print methods
        /// <summary>
        /// Brings the view into a state in which it can be printed.
        /// </summary>
        protected void PrintView()
        {
            // The view is brought forward only when symbols are printed. Otherwise the view is
            // left as it is.
            if (AppSettings.AppConfig.MonitorOptions.ShowSymbolsInPrint)
            {
                if (IsAttached)
                {
                    TabItem tabItem = this.Parent as TabItem;
                    // A collapsed tab item, such as one hidden during a detach, is made visible so
                    // that it can be selected and rendered.
                    tabItem.Visibility = System.Windows.Visibility.Visible;

                    // we need to show the tab item to print the tab item
                    this.Visibility = System.Windows.Visibility.Visible;

                    // Change the visibility of DownloadBarView back to visible
                    ((MainWindow3)Application.Current.MainWindow).WindowManager.Windows[(DriveKey)drive].ShowDownloadBar();


                    TabControl tabControl = tabItem.Parent as TabControl;
                    tabControl.SelectedItem = tabItem;

                    // A nested dispatcher frame is pushed and is left only when a Render-priority
                    // callback runs. By then the pending layout and render work for the newly
                    // selected tab has been processed, so the tab is drawn before printing starts.
                    DispatcherFrame frame = new DispatcherFrame();
                    DispatcherOperation dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate(object state)
                    {
                        frame.Continue = false;
                        return null;
                    }), null);
                    // This blocks the caller but keeps the message loop running until the callback
                    // above sets Continue to false.
                    Dispatcher.PushFrame(frame);
                }
                else
                {
                    // A detached view is printed from its own window, which only needs focus.
                    floatingWindow.Focus();
                }
            }
        }
            #endregion Print methods

        #region Set focus to control
        /// <summary>
        /// Brings the view to the front.
        /// </summary>
        public void BringToFront()
        {
            if (IsAttached)
            {
                TabItem tabItem = this.Parent as TabItem;
                
                tabItem.Visibility = System.Windows.Visibility.Visible;
                this.Visibility = System.Windows.Visibility.Visible;

                TabControl tabControl = tabItem.Parent as TabControl;
                tabControl.SelectedItem = tabItem;
            }
            else
            {
                floatingWindow.Focus();
            }
        }
        #endregion Set focus to control


        /// <summary>
        /// Get the window parent for this user control.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                // The floating window is returned only while it exists and the view is detached.
                // In every other case the main window is the parent.
                if (!IsAttached && (floatingWindow != null))
                {
                    return floatingWindow;
                }
                else
                {
                    return Application.Current.MainWindow;
                }
            }
        }
        

        /// <summary>
        /// Closes the floating window.
        /// </summary>
        public void CloseFloatingWindow()
        {
            if (!IsAttached)
            {
                // Closing the window docks the view back through the Closing handler.
                floatingWindow.Close();
            }
          
        }
        #region Maximize/Restore methods
        /// <summary>
        /// Detaches the view into a floating window or closes the floating window.
        /// </summary>
        private void ToggleDetach()
        {
            if (IsAttached)
            {
                DetachToWindow();
            }
            else
            {
                // The view is not docked here. Closing the window raises FloattingWindow_Closing,
                // which calls ReattachView.
                floatingWindow.Close();
            }
        }

        /// <summary>
        /// Switches the view to or from full screen.
        /// </summary>
        private void InternalMaximizeRestore()
        {
            if (IsAttached)
            {
                // not floatting: show it in full screen
                DetachToFullscreen();
            }
            else if (!IsFullscreen)
            {
                // floatting: reopen it in full screen
                floatingWindow.Close();
                // This must run after Close. Otherwise the view is still inside the old window's
                // dock panel and has no TabItem or DockPanel parent.
                DetachToFullscreen();
            }
            else
            {
                // full screen: close it
                floatingWindow.Close();
            }
        }

        #endregion Maximize/Restore methods

        #region Event handlers
        private void FloattingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // ReattachView runs only while the view is detached, so a Closing raised after the
            // view is already docked does nothing.
            if (!IsAttached)
            {
                ReattachView();                
            }
        }

        private void FloattingWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F7)
            {
                // This help topic is the one used when the main window is not a MainWindow3.
                HelpLauncher.HelpTopicId helpTopic = HelpLauncher.HelpTopicId.Topic29;

                var mainWindow = System.Windows.Application.Current.MainWindow as MainWindow3;
                if (mainWindow != null)
                    helpTopic = mainWindow.GetViewType(((Window)sender).Content);

                // The floating window is passed on so that help opens in relation to the detached
                // view rather than the main window.
                AppHost.MessageBus.ShowTopic(helpTopic, floatingWindow);
            }
        }

        private void FloattingWindow_Activated(object sender, EventArgs e)
        {
            // Activating the floating window refreshes the view, as Loaded does for a docked view.
            RefreshView();

            if (ActivatedEvent != null)
            {
                ActivatedEvent(this);
            }
        }
        
        private void FloattingWindow_Deactivated(object sender, EventArgs e)
        {
            // Losing activation is treated like unloading, so derived views get the same OnHidden
            // call in both cases.
            this.OnHidden();
        }

        private void FloattingWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                floatingWindow.Close();
                // Handled stays false, so the key press still travels on after the window has
                // closed.
                e.Handled = false;
            }
        }
        #endregion Event handlers

        #region Commands helper methods
        private bool ApplicationUndoCommand_CanExecute(object obj)
        {
            // Undo, save and print are passed to the static commands of the main window with this
            // view as the parameter, so they act on this view's document.
            return MainWindow3.ApplicationUndoCommandStatic.CanExecute(this);
        }

        private void ApplicationUndoCommandInvoked(object obj)
        {
            MainWindow3.ApplicationUndoCommandStatic.Execute(this);
        }

        private bool ApplicationSaveCommand_CanExecute(object obj)
        {
            return MainWindow3.ApplicationSaveCommandStatic.CanExecute(this);
        }

        private bool ApplicationPrintCommand_CanExecute(object obj)
        {
            return MainWindow3.ApplicationPrintCommandStatic.CanExecute(this);
        }

        private void ApplicationSaveCommandInvoked(object obj)
        {
            MainWindow3.ApplicationSaveCommandStatic.Execute(this);
        }

        private void ApplicationPrintCommandInvoked(object obj)
        {
            MainWindow3.ApplicationPrintCommandStatic.Execute(this);
        }

        private void DetachCommandInvoked(object obj)
        {
            this.ToggleDetach();
        }

        private void DetachFullScreenCommandInvoked(object obj)
        {
            this.InternalMaximizeRestore();
        }
        #endregion Helper methods

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Called when the view is unloaded or its floating window is deactivated.
        /// </summary>
        public virtual void OnHidden() { }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the INPC event for a given property
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is checked for null so that raising the event with no subscribers does
            // nothing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the INPC event for a given property using a lambda expression
        /// </summary>
        /// <typeparam name="T">Type of the internal property</typeparam>
        /// <param name="property">Expression limited to a property</param>
        protected void RaisePropertyChangedFor<T>(Expression<Func<T>> property)
        {
            // When T is object and the property is a value type, the lambda body is a Convert node
            // that wraps the member access. For example, () => Count gives Convert(Count), and the
            // name is then read from the Operand.
            var body = property.Body as UnaryExpression;
            //If the body is a UnaryExpression (a conversion), the property is its Operand,
            //otherwise the body itself is the property
            OnPropertyChanged(body == null ? (property.Body as MemberExpression).Member.Name : (body.Operand as MemberExpression).Member.Name);
        }
        #endregion INotifyPropertyChanged Members
    }
}
