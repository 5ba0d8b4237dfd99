using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DCT;
using GalbeVan;
using RendaNia.DTCCommon;
using RendaNia.Context.Device;
using RendaNia.Context.Project;

namespace App.Drives
{
    /// <summary>
    /// This part of DriveViewManager holds the handling of the tabs
    /// and their headers.
    /// </summary>
    public partial class DriveViewManager
    {
        /// <summary>
        /// Adds an driveview to the list and control the tab of the driveView
        /// </summary>
        /// <param name="driveView">the driveview for which we want to add the tab</param>
        private void AddDriveView(LiveUserControlBase driveView)
        {
            // The view is listed first, so the lookups already find it while its tab is being set
            // up.
            DriveViews.Add(driveView);
            // add activation event
            driveView.ActivatedEvent += driveView_ActivatedEvent;

            var tabItemWithClose = new TabItemWithClose();
            tabItemWithClose.CloseRequested += TabItemWithClose_IconClick;
            tabItemWithClose.Content = driveView;
            // The tab name is built from the view's AutomationName, so views with the same
            // AutomationName give tabs with the same name.
            tabItemWithClose.Name = "tab" + driveView.AutomationName;

            // Monitor and viewer tabs get a fixed caption taken once here; every other view gets a
            // bound header that can change later.
            if (driveView is MonitorView)
            {
                tabItemWithClose.Header = ((MonitorView)driveView).GetWindowCaption();
            }
            else if (driveView is MonitorWindow)
            {
                tabItemWithClose.Header = ((MonitorWindow)driveView).GetWindowTitle();
            }
            else if (driveView is MultiMonitorPanel)
            {
                tabItemWithClose.Header = driveView.ViewName;
            }
            else
            {
                tabItemWithClose.SetBinding(HeaderedContentControl.HeaderProperty, AddResourceToCount(driveView));
            }

            int tabItemIndex = DriveTabControl.Items.Add(tabItemWithClose);
            // A newly added view always becomes the selected tab.
            DriveTabControl.SelectedItem = tabItemWithClose;
        }

        void driveView_ActivatedEvent(object sender)
        {
            // Any activation inside a view brings the drive's side tab forward in its parent tab
            // control.
            ActivateSideTab();
        }


        /// <summary>
        /// Select the side tab
        /// </summary>
        public void ActivateSideTab()
        {
            // Nothing happens when the side tab is not hosted in a TabControl.
            var tabControl = SideTab.Parent as TabControl;
            if (tabControl != null)
            {
                tabControl.SelectedItem = SideTab;
            }
        }
        /// <summary>
        /// Handles the close button click of the tab view header.
        /// Archive views and viewers only get their tab hidden and one of the remaining visible tabs is selected.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        private void TabItemWithClose_IconClick(TabItemWithClose sender)
        {
            LiveUserControlBase driveView = sender.Content as LiveUserControlBase;

            // Archive views and viewers are only hidden and stay in DriveViews; all other views
            // are removed, but only when CanSaveDocument returns true.
            if (driveView is MainWindow4 || driveView is MonitorWindow)
            {
                SetViewTabVisible(driveView);


                if (DriveTabControl.Items.Count > 0)
                {
                    // Reselection is needed only when the hidden tab was the selected one; the
                    // first still-visible tab is chosen, and if none is visible the selection
                    // stays.
                    if (sender.IsSelected)
                    {
                        for (int i = 0; i < DriveTabControl.Items.Count; i++)
                        {
                            if (((TabItemWithClose) DriveTabControl.Items[i]).Visibility == Visibility.Visible)
                            {
                                ((TabItemWithClose) DriveTabControl.Items[i]).IsSelected = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                if (driveView.CanSaveDocument())
                    RemoveView(driveView);
            }


        }

        /// <summary>
        /// Handles the changed selection programatically.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DriveTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled keeps this tab control's selection changes from bubbling
            // up to the containing controls.
            e.Handled = true;
        }

        /// <summary>
        /// Binds the Header of the the view dynamically, so
        /// that the header can change depending on the content of the view.
        /// </summary>
        /// <param name="driveView">The drive view.</param>
        /// <returns>Binding of the header.</returns>
        private Binding AddResourceToCount(LiveUserControlBase driveView)
        {
            try
            {
                Binding bind = new Binding();
                // The header text comes from the main window's "ModelDataInstance" resource
                // through XPath, so the header follows changes in that data. If the main window is
                // not a MainWindow3, the null access is caught and rethrown with only its message.
                MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
                bind.Source = mainWindow.FindResource("ModelDataInstance");

                if (driveView is MainWindow4 && ((MainWindow4)driveView).Type == ParameterViewType.Default)
                {
                    bind.XPath = "Header_ParameterDF_Tab";
                }
                else if (driveView is MainWindow4 && ((MainWindow4)driveView).Type == ParameterViewType.AllParameter)
                {
                    bind.XPath = "Header_ParameterAL_Tab";
                }
                else if (driveView is FaultTreeWindow)
                {
                    bind.XPath = "Header_ParameterMap_Tab";
                }
                else if (driveView is MonitorView)
                {
                    bind.XPath = "Header_Monitor_Tab";
                }
                else if (driveView is DriveComparisonView)
                {
                    bind.XPath = "Header_Comparison_Tab";
                }
                else if (driveView is MonitorWindow)
                {
                    bind.XPath = "Header_DataLogger_Tab";
                }
                else if (driveView is LlpMonitorView)
                {
                    bind.XPath = "Header_Programming_Tab";
                }
                else if (driveView is ParameterCopyView)
                {
                    bind.XPath = "Header_Diagnostic_Tab";
                }

                return bind;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception at updating the header of the tab: " + ex.Message );
            }

        }

        #region nur für projektebene
        /// <summary>
        /// Returns the selected drive view, if any.
        /// </summary>
        public LiveUserControlBase GetSelectedView()
        {
            if (DriveTabControl.SelectedContent is LiveUserControlBase)
            {
                return DriveTabControl.SelectedContent as LiveUserControlBase;
            }
            return null;
        }

        /// <summary>
        /// Despite its name, this hides the view's tab by collapsing it, while the view itself
        /// stays visible and listed.
        /// </summary>
        public void SetViewTabVisible(LiveUserControlBase driveView)
        {
            foreach (TabItemWithClose tabItem in DriveTabControl.Items)
            {
                if (tabItem.Content == driveView)
                {
                    tabItem.Visibility = Visibility.Collapsed;
                    driveView.Visibility = Visibility.Visible;
                    break;
                }
            }

        }
        #endregion nur für projektebene

    }
}
