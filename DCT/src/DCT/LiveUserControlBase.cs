/*
 * Hosts a drive-bound WPF view that can live docked (inside a tab item, or in a dock panel for an
 * OperatingBar) or float in its own window, normal or full screen. Detach and DetachToFullScreen
 * record the docked parent, unhook the control, and show it in a new window above a StatusBar;
 * closing that window runs Attach, which puts the control back where it came from. The constructor
 * binds the detach commands and the standard print, save, options and help commands, forwarding
 * most of them to MainWindow. The Loaded and Unloaded handlers stash and restore the command
 * bindings and content, so an unloaded view holds neither. Subclasses supply the closing,
 * activation and clipboard behaviour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;

using RendaNia;
using DCT.Help;
using GalbeVan;

namespace DCT
{
  /// <summary>
  /// Signature of ActivatedEvent; receives the view that became active.
  /// </summary>
  public delegate void LiveUserControlBaseActivated(LiveUserControlBase ctrl);

  /// <summary>
  /// Tracks whether it is docked or floating through IsAttached and IsFullscreen, and remembers its
  /// docked parent in private fields so Attach can undo a detach.
  /// </summary>
  public abstract class LiveUserControlBase : UserControl, INotifyPropertyChanged
  {
    public enum LiveTab { Appearing, Disappearing };

    /// <summary>
    /// Event that is triggered when the view is activated, like when the window is activated, the form gets focus or the tab is shown
    /// Its here to give a consistant name for the event independently of type to be used in the property tray
    /// </summary>
    public event LiveUserControlBaseActivated ActivatedEvent;

    #region Protected fields
    /// <summary>
    /// Root panel of the floating window, rebuilt on every detach; the control is removed from it
    /// on Attach.
    /// </summary>
    private DockPanel m_DockPanelForFloatingWindow;
    /// <summary>
    /// Original DockPanel parent of an OperatingBar, kept so Attach can reinsert the bar into it.
    /// </summary>
    private DockPanel m_DockPanelForOperatingToolbar;
    /// <summary>
    /// Tab item and tab control the view was detached from; Attach restores content into this tab
    /// item and selects it again.
    /// </summary>
    private TabItem m_ParentTabItem;
    private TabControl m_ParentTabCtrl;
    /// <summary>
    /// Current floating window; set to null by Attach.
    /// </summary>
    private Window m_FloattingWindow;

    /// <summary>
    /// Drive passed to the constructor; it supplies the window title and the floating status bar's
    /// drive.
    /// </summary>
    private Drive m_Drive;
    /// <summary>
    /// Content taken out on Unloaded and put back on Loaded.
    /// </summary>
    private object m_HiddenContent;
    #endregion

    public static RoutedCommand DetachCmd = new RoutedCommand("Detach", typeof(LiveUserControlBase));
    public static RoutedCommand DetachFullScreenCmd = new RoutedCommand("Detach to Full Screen", typeof (LiveUserControlBase));

    /// <summary>
    /// Holds the command bindings moved out of CommandBindings while the control is unloaded.
    /// </summary>
    private List<CommandBinding> m_CommandBinds;

    /// <summary>
    /// Offers a handle to tell that the view can close or sending the view to be closed
    /// </summary>
    public abstract bool IsClosingViewOK();

    /// <summary>
    /// The affected view is sent to be closed without any further check.
    /// </summary>
    /// <remarks>
    /// Before executing this the method IsClosingViewOK() above should be called
    /// </remarks>
    public abstract void CloseView();

    // Occurs when the view is activated, when ie. the window, form, tab item gets focus.
    public abstract void ViewActivated();

    public abstract void CopyViewToClipboard();

    /// <summary>
    /// Does this view have something to copy to the clipboard
    /// </summary>
    public abstract bool CopyViewToClipboard_CanExecute();

    /// <summary>
    /// True from construction until a detach; Attach sets it back.
    /// </summary>
    public bool IsAttached { get; private set; }

    /// <summary>
    /// Set only by DetachToFullScreen and cleared by Attach, so DetachFullScreenExecuted can tell a
    /// normal floating window from a full-screen one.
    /// </summary>
    public bool IsFullscreen { get; private set; }

    public LiveUserControlBase(Drive drive)
    {
      m_Drive = drive;
      IsAttached = true;

      // A focus scope keeps its own focused element, so focus inside the view is tracked
      // separately from the window around it.
      FocusManager.SetIsFocusScope(this, true);

      // Bind key bindings to attach and detach operation for live views
      CommandBindings.Add(new CommandBinding(DetachCmd, DetachExecuted, DetachCanExecute));
      CommandBindings.Add(new CommandBinding(DetachFullScreenCmd, DetachFullScreenExecuted, DetachFullScreenCanExecute));

      // Standard application commands; their handlers below defer to MainWindow, passing this
      // view.
      CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, printBinding_Executed, printBinding_CanExecute));
      CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, saveBinding_Executed, saveBinding_CanExecute));
      CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, saveAsBinding_Executed, saveAsBinding_CanExecute));
      CommandBindings.Add(new CommandBinding(ApplicationCommands.Properties, optionsBinding_Executed, optionsBinding_CanExecute));
      CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, helpBinding_Executed, helpBinding_CanExecute));

      // Removing the control from its parent during detach raises Unloaded, and adding it to the
      // floating panel raises Loaded, so these handlers run on every move.
      Loaded += new RoutedEventHandler(LiveUserControlBase_Loaded);
      Unloaded += new RoutedEventHandler(LiveUserControlBase_Unloaded);
      
      m_CommandBinds = new List<CommandBinding>();
    }

    private void LiveUserControlBase_Loaded(object sender, RoutedEventArgs e)
    {
      // Bindings are restored only when the collection is empty, as it is after Unloaded. On the
      // first load the constructor's bindings are still present and the empty stash is not added.
      if (CommandBindings.Count == 0)
      {
        foreach (CommandBinding commandBind in m_CommandBinds)
        {
          CommandBindings.Add(commandBind);
        }
        m_CommandBinds.Clear();
      }
      // Gives back the content removed on Unloaded.
      if (m_HiddenContent != null)
      {
        Content = m_HiddenContent;
      }
      // Every load counts as an activation, including the reload after being moved into or out of
      // a floating window.
      ViewActivated();
    }

    private void LiveUserControlBase_Unloaded(object sender, RoutedEventArgs e)
    {
      // Moves the bindings into the stash and clears the live collection, so an unloaded view
      // answers no commands.
      foreach (CommandBinding commandBind in CommandBindings)
      {
        m_CommandBinds.Add(commandBind);
      }
      CommandBindings.Clear();
      // If Content is already null, the content stashed earlier is kept rather than being
      // overwritten with null.
      if (Content != null)
      {
        m_HiddenContent = Content;
      }
      Content = null;
      // Pairs with the ViewActivated call made on Loaded.
      ViewDeActivated();
    }

    // Returns the drivename for the associated drive to the live view.
    public string GetViewDriveName()
    {
      return m_Drive.DriveName;
    }

    public void Detach()
    {
      // The owner is set here so that CenterOwner can place the new window over the main window
      // when it is shown.
      m_FloattingWindow = new Window();
      m_FloattingWindow.Owner = Application.Current.MainWindow;
      m_FloattingWindow.Style = ((MainWindow)Application.Current.MainWindow).Style;
      m_FloattingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      m_FloattingWindow.Closing += new System.ComponentModel.CancelEventHandler(FloattingWindow_Closing);
      m_FloattingWindow.Activated += new EventHandler(FloattingWindow_Activated);
      m_FloattingWindow.Deactivated += new EventHandler(m_FloattingWindow_Deactivated);
      m_FloattingWindow.Topmost = false;
      m_FloattingWindow.Title = GetViewDriveName();
      m_FloattingWindow.PreviewKeyUp += new KeyEventHandler(m_FloattingWindow_PreviewKeyUp);

      // An OperatingBar is expected to sit in a DockPanel; the title gets an extra suffix taken
      // from the language file.
      if (this is OperatingBar)
      {
        m_DockPanelForOperatingToolbar = (this.Parent as DockPanel);
        m_DockPanelForOperatingToolbar.Children.Remove(this);
        m_FloattingWindow.SizeToContent = SizeToContent.WidthAndHeight;
        m_FloattingWindow.Title += " - " + App.Language.GetValueFromLanguageFileByID("lang_text_dct_0095");
      }
      else
      {
        // Any other view is expected to be the content of a TabItem inside a TabControl.
        m_ParentTabItem = (this.Parent as TabItem);
        m_ParentTabCtrl = m_ParentTabItem.Parent as TabControl;
        // Clearing the tab's content detaches the control from the tab, because a WPF element can
        // have only one parent and must be free before it is added to the new panel.
        m_ParentTabItem.Visibility = Visibility.Collapsed;
        m_ParentTabItem.Content = null;
        // jump to another tab item
        if (m_ParentTabCtrl.Items.Count == 0)
        {
          m_ParentTabCtrl.Focus();
        }
        else
        {
          // Selects the first tab other than the collapsed one. Every item is cast to
          // TabItemWithClose, and if the collapsed tab is the only item the selection does not
          // change.
          foreach (TabItemWithClose item in m_ParentTabCtrl.Items)
          {
            if (item != m_ParentTabItem)
            {
              m_ParentTabCtrl.SelectedItem = item;
              break;
            }
          }
        }

        // Reads the size the view rendered at while still docked, before it is moved.
        m_FloattingWindow.Height = this.ActualHeight;
        m_FloattingWindow.Width = this.ActualWidth;

        // A header given as XML contributes its inner text; any other header uses ToString.
        if (m_ParentTabItem.Header is XmlElement)
        {
          m_FloattingWindow.Title += " - " + ((XmlElement)m_ParentTabItem.Header).InnerText;
        }
        else
        {
          m_FloattingWindow.Title += " - " + m_ParentTabItem.Header.ToString();
        }
      }
      // The status bar is added first and docked at the bottom. With LastChildFill, the view,
      // added last, fills the space above it.
      m_DockPanelForFloatingWindow = new DockPanel();
      m_DockPanelForFloatingWindow.LastChildFill = true;
     

      DockPanel.SetDock(this, Dock.Top);
      StatusBar floatingStatusBar = new StatusBar();
      floatingStatusBar.StatusDrive = m_Drive;
      floatingStatusBar.DefaultUserControl = this;
      DockPanel.SetDock(floatingStatusBar, Dock.Bottom);

      m_DockPanelForFloatingWindow.Children.Add(floatingStatusBar);
      
      m_DockPanelForFloatingWindow.Children.Add(this);
      m_FloattingWindow.Content = m_DockPanelForFloatingWindow;
      m_FloattingWindow.Show();

      // Once shown, the owner is cleared so the floating window no longer stays above the main
      // window or minimizes with it; focusing it again brings it to the front.
      m_FloattingWindow.Owner.Focus();
      m_FloattingWindow.Owner = null;
      m_FloattingWindow.Focus();//bring it to the front
      
      m_FloattingWindow.ShowInTaskbar = true;
      // Loads the icon from Images\logo.ico under the application base directory.
      m_FloattingWindow.Icon = WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\logo.ico"));

      this.IsAttached = false;
    }

    public void DetachToFullScreen()
    {
      // Builds a borderless, maximized, non-resizable window. Escape closes it through
      // FloattingWindow_KeyDown, and no Activated or Deactivated handlers are attached here.
      m_FloattingWindow = new Window();
      m_FloattingWindow.Owner = Application.Current.MainWindow;
      m_FloattingWindow.WindowStyle = WindowStyle.None;
      m_FloattingWindow.WindowState = WindowState.Maximized;
      m_FloattingWindow.ResizeMode = ResizeMode.NoResize;
      m_FloattingWindow.Closing += new System.ComponentModel.CancelEventHandler(FloattingWindow_Closing);
      m_FloattingWindow.KeyDown += new KeyEventHandler(FloattingWindow_KeyDown);
      m_FloattingWindow.Topmost = false;
      m_FloattingWindow.Title = GetViewDriveName();
      m_FloattingWindow.PreviewKeyUp += new KeyEventHandler(m_FloattingWindow_PreviewKeyUp);

      // An OperatingBar gets no title suffix in full screen.
      if (this is OperatingBar)
      {
        m_DockPanelForOperatingToolbar = (this.Parent as DockPanel);
        m_DockPanelForOperatingToolbar.Children.Remove(this);
      }
      else
      {
        m_ParentTabItem = (this.Parent as TabItem);
        m_ParentTabCtrl = m_ParentTabItem.Parent as TabControl;
        m_ParentTabItem.Visibility = Visibility.Collapsed;
        m_ParentTabItem.Content = null;
        // jump to another tab item
        if (m_ParentTabCtrl.Items.Count == 0)
        {
          m_ParentTabCtrl.Focus();
        }
        else
        {
          foreach (TabItemWithClose item in m_ParentTabCtrl.Items)
          {
            if (item != m_ParentTabItem)
            {
              m_ParentTabCtrl.SelectedItem = item;
              break;
            }
          }
        }
 
        if (m_ParentTabItem.Header is XmlElement)
        {
          m_FloattingWindow.Title += " - " + ((XmlElement)m_ParentTabItem.Header).InnerText;
        }
        else
        {
          m_FloattingWindow.Title += " - " + m_ParentTabItem.Header.ToString();
        }
        if (m_ParentTabCtrl.Items.Count == 0)
        {
          m_ParentTabCtrl.Focus();
        }
      }
      // Same layout as Detach: status bar at the bottom, with the view filling the rest.
      m_DockPanelForFloatingWindow = new DockPanel();
      m_DockPanelForFloatingWindow.LastChildFill = true;

      DockPanel.SetDock(this, Dock.Top);
      StatusBar floatingStatusBar = new StatusBar();
      floatingStatusBar.StatusDrive = m_Drive;
      floatingStatusBar.DefaultUserControl = this;
      DockPanel.SetDock(floatingStatusBar, Dock.Bottom);

      m_DockPanelForFloatingWindow.Children.Add(floatingStatusBar);

      m_DockPanelForFloatingWindow.Children.Add(this);
      m_FloattingWindow.Content = m_DockPanelForFloatingWindow;
      m_FloattingWindow.Show();

      m_FloattingWindow.Owner.Focus();
      m_FloattingWindow.Owner = null;
      m_FloattingWindow.Focus();//bring it to the front

      m_FloattingWindow.ShowInTaskbar = true;
      m_FloattingWindow.Icon = WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\logo.ico"));

      // IsFullscreen is set before IsAttached is cleared; both stay this way until Attach.
      IsFullscreen = true;
      this.IsAttached = false;
    
    }

    /// <summary>
    /// Runs from the window's Closing handler, so it does not close the window itself. It relies on
    /// the parent fields recorded by the last detach.
    /// </summary>
    public void Attach()
    {
      m_DockPanelForFloatingWindow.Children.Remove(this);
      m_FloattingWindow.Content = null;
      m_FloattingWindow = null;

      if (this is OperatingBar)
      {
        // The bar is inserted at index 0 of its dock panel, docked to the bottom and aligned left.
        this.HorizontalAlignment = HorizontalAlignment.Left;
        DockPanel.SetDock(this, Dock.Bottom);
        m_DockPanelForOperatingToolbar.Children.Insert(0, this);
      }
      else
      {
        m_ParentTabItem.Content = this;
        m_ParentTabItem.Visibility = Visibility.Visible;

        // Makes the restored tab the selected one.
        m_ParentTabCtrl.SelectedItem = m_ParentTabItem;
      }

      this.IsAttached = true;
      IsFullscreen = false;
    }

    /// <summary>
    /// Docked views are shown by making their tab visible and selecting it; this path expects the
    /// parent to be a TabItem. Floating views just get their window focused.
    /// </summary>
    public void BringToScreen()
    {
      if (this.IsAttached)
      {
        TabItem tabItem = (this.Parent as TabItem);
        tabItem.Visibility = Visibility.Visible;
        this.Visibility = Visibility.Visible;
        TabControl tabControl = (tabItem.Parent as TabControl);
        tabControl.SelectedItem = tabItem;
      }
      else
      {
        m_FloattingWindow.Focus();
      }
    }

    // Occurs when the detach key is pressed
    private void DetachExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Toggles the view: a docked view is detached, while a floating one is closed, and closing
      // reattaches it through FloattingWindow_Closing.
      if (this.IsAttached)
        this.Detach();
      else
        m_FloattingWindow.Close();
      e.Handled = true;
    }

    /// <summary>
    /// The floating window while detached, otherwise the main window.
    /// </summary>
    public Window ParentWindow
    {
      get
      {
        if (!IsAttached && m_FloattingWindow != null)
          return m_FloattingWindow;
        return Application.Current.MainWindow;
      }
    }

    /// <summary>
    /// Does nothing while the view is docked.
    /// </summary>
    public void CloseFloater()
    {
      if (!IsAttached)
        m_FloattingWindow.Close();
    }

    /// <summary>
    /// Detach is always available.
    /// </summary>
    private void DetachCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.Handled = true;
      e.CanExecute = true;
    }

    // Occurs when the detach to fullscreen key is pressed
    private void DetachFullScreenExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // There are three cases. A docked view goes full screen. A normal floating view is closed,
      // which reattaches it, and is then detached again to full screen. A full-screen view is
      // closed and so returns to its tab.
      if (this.IsAttached)
        this.DetachToFullScreen();
      else if (!this.IsFullscreen)
      {
        m_FloattingWindow.Close();
        this.DetachToFullScreen();
      }
      else
      {
        m_FloattingWindow.Close();
      }
      e.Handled = true;
    }

    private void DetachFullScreenCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.Handled = true;
      e.CanExecute = true;
    }

    /// <summary>
    /// Closing the floating window in any way, by command, Escape or the title bar, puts the view
    /// back.
    /// </summary>
    private void FloattingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (!this.IsAttached)
        Attach();
    }

    // Occurs when the user press F1 the key, to open the help media.
    private void m_FloattingWindow_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      // F1 opens a help page chosen by MainWindow from the window's content. If the main window is
      // not a MainWindow, the intro page is used.
      if (e.Key == Key.F1)
      {
        HelpManager.HelpPages page = HelpManager.HelpPages.IntroPage;

        // retrieve a reference to the MainWindow
        MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
        // if a reference to mainwindow is retrieved get the help page according to mode
        if (_mainWindow != null)
          page = _mainWindow.GetHelpPage(((Window)sender).Content, null);

        App.Help.OpenPage(page);
      }
    }

    /// <summary>
    /// Activation of a normal floating window raises both the abstract hook and ActivatedEvent.
    /// </summary>
    private void FloattingWindow_Activated(object sender, EventArgs e)
    {
      ViewActivated();

      if (ActivatedEvent != null)
      {
        ActivatedEvent(this); // Update information in the property tray.
      }
    }

    /// <summary>
    /// The matching deactivation hook; it also runs on Unloaded.
    /// </summary>
    private void m_FloattingWindow_Deactivated(object sender, EventArgs e)
    {
      ViewDeActivated();
    }

    /// <summary>
    /// Only the full-screen window subscribes to this handler, since it has no title bar to close
    /// it with.
    /// </summary>
    private void FloattingWindow_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        this.m_FloattingWindow.Close();
        e.Handled = true;
      }
    }


    #region Operation bar key bindings

    /// <summary>
    /// A command binding's sender is the element that owns the binding, here this view; MainWindow
    /// decides whether it can print.
    /// </summary>
    private void printBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
      e.CanExecute = _mainWindow.CanPrintExecute(sender as LiveUserControlBase);            
    }

    private void printBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;      
      _mainWindow.ExecutePrint(sender as LiveUserControlBase);
    }

    private void saveAsBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
      e.CanExecute = _mainWindow.CanSaveAsExecute(sender as LiveUserControlBase);
    }

    private void saveAsBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
      _mainWindow.ExecuteSaveAs(sender as LiveUserControlBase);
    }

    private void saveBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
      // Save is enabled under the same condition as Save As.
      e.CanExecute = _mainWindow.CanSaveAsExecute(sender as LiveUserControlBase);
    }

    private void saveBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
      _mainWindow.ExecuteSave(sender as LiveUserControlBase);
    }

    /// <summary>
    /// Options is always enabled and does not depend on the view.
    /// </summary>
    private void optionsBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void optionsBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
      _mainWindow.ExecuteOptions();
    }

    // Type of help media allowed.
    private void helpBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Whether help can be shown is decided entirely by MainWindow.
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
      e.CanExecute = _mainWindow.CanHelpExecute();
    }

    // Execute the help media
    private void helpBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      MainWindow _mainWindow = Application.Current.MainWindow as MainWindow;
      _mainWindow.ExecuteHelp(sender as LiveUserControlBase);
    }

    #endregion

    /// <summary>
    /// Default hook does nothing; derived views override it to react when they are unloaded or
    /// their floating window loses activation.
    /// </summary>
    public virtual void ViewDeActivated()
    {
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged for the named property, if anyone is subscribed.
    /// </summary>
    protected void NotifyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion
  }
}
