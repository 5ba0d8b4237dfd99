using DCT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;


/******************************************************************************
Diese Klasse wird verwendet, um die Tabs der Drives zu verwalten (z. B. Hinzufügen/Löschen von Drives).
******************************************************************************/

namespace App.Drives
{
    /**************************************************************************
    PUBLIC METHOD: TabManager constructor
    Initialises a new instance of the TabManager class.
    **************************************************************************/
    public class TabManager
    {
        public TabManager()
        {
            Windows = new Dictionary<DriveKey, DriveViewManager>();
        }

        /**************************************************************************
        PUBLIC PROPERTY: Windows
        Gets the view managers of the open tabs
        **************************************************************************/
        public Dictionary<DriveKey, DriveViewManager> Windows { get; private set; }


        /**************************************************************************
        PUBLIC PROPERTY: OpenContents
        return the first monitor views of the open tabs
        **************************************************************************/
        public IList<MultiMonitorPanel> OpenContents
        {
            get
            { 
                // Managers without a first monitor view are skipped, so the list can be shorter
                // than Windows.
                return Windows.Values.Where(f => f.FirstMonitorView != null).Select(f => f.FirstMonitorView).ToList(); 
            }
        }



        public TabItemWithClose CreateTab(DriveKey tab)
        {

            // A plain key tab always gets the Empty header style, since there is no drive kind to
            // choose from.
            var header = TabItemWithClose.TabModeKind.Empty;

            var item = new TabItemWithClose(header, tab);
            BuildTabContent(item, tab);

            return item;
        }


        public TabItemWithClose CreateDriveTab(GalbeVan.Drive drive)
        {
            TabItemWithClose.TabModeKind header = TabItemWithClose.TabModeKind.Empty;


            #region TabDrive Headerstyle
            switch (drive.DriveProperties.Type)
            {
                case GalbeVan.DriveProperties.DriveKind.Undefined:
                    // An undefined kind is rejected before any tab is built, so no half-built tab
                    // is registered in Windows.
                    throw new Exception("Drive Type == null");

                // Closed and opened DBF drives share one header style; editable and any other
                // kinds keep the Empty style.
                case GalbeVan.DriveProperties.DriveKind.ClosedDBFDrive:
                case GalbeVan.DriveProperties.DriveKind.OpenedDBFDrive:
                    header = TabItemWithClose.TabModeKind.Dbf;
                    break;
                case GalbeVan.DriveProperties.DriveKind.CCUDrive:
                    header = TabItemWithClose.TabModeKind.Ccu;
                    break;
                default:
                    break;
            }
            #endregion
            

            // Die Name der neuen erstellte Drive soll es sein: Drive+Drivenr für die neu erstellte Drive
            if (drive.DriveProperties.Type == GalbeVan.DriveProperties.DriveKind.EditableDrive)
            {
                // Only a drive with an empty file path counts as new and unsaved; a loaded drive
                // keeps its own name and groups. A null FilePath throws here rather than matching.
                if (drive.DriveProperties.FilePath.Equals(""))
                {
                    // The counter is static on Drive, so numbering runs across all tabs and never
                    // goes back down when a tab closes. With three new drives created, the next
                    // one is named with the suffix 4.
                    GalbeVan.Drive.driveNr += 1;

                    drive.DriveName = AppSettings.MessageCatalog.GetString("Noname_Drive") + " " + GalbeVan.Drive.driveNr.ToString() ;

                    // Each new drive gets a root program group at "/" so that it has a place for
                    // programs from the start.
                    GalbeVan.ItemGroup rootGroup = new GalbeVan.ItemGroup(drive, "root", "/", "ST");
                    rootGroup.DefaultName = AppSettings.MessageCatalog.GetString("Noname_Program");
                    drive.AddToList(rootGroup);
                }
            }

            var item = new TabItemWithClose(header, drive);
            BuildTabContent(item, drive);

            return item;
        }

        /**************************************************************************
        BUILD TAB CONTENT
        Sets the bound header and a new panel as content and registers the tab
        **************************************************************************/
        public void BuildTabContent(TabItemWithClose item, DriveKey tab)
        {
            var panel = new System.Windows.Controls.DockPanel();
            var tabControl = new System.Windows.Controls.TabControl();
            panel.Children.Add(tabControl);

            //Binding
            var binding = new Binding(ObservableBase.GetPropertyName<string>(() => tab.TabHeader))
            {
                Source = tab
            };
            var tooltipBinding = new Binding(ObservableBase.GetPropertyName<string>(() => tab.TabTooltip))
            {
                Source = tab
            };
            
          
            // Binding of the Header string 
            var textBlock = new System.Windows.Controls.TextBlock
            {
                MinWidth = 50,
                Width = 80,
                TextAlignment = System.Windows.TextAlignment.Left
            };
            textBlock.SetBinding(System.Windows.Controls.TextBlock.TextProperty, binding);
            textBlock.ToolTip = new System.Windows.Controls.TextBlock();
            ((System.Windows.Controls.TextBlock)textBlock.ToolTip).TextAlignment = System.Windows.TextAlignment.Left;
            ((System.Windows.Controls.TextBlock)textBlock.ToolTip).SetBinding(System.Windows.Controls.TextBlock.TextProperty, tooltipBinding);
            
            
            item.Header = textBlock;
            item.Content = panel;

            // store the wrapper into the dictionary for later use
            Windows[tab] = new DriveViewManager(tab, tabControl, panel, item);
        }

        /**************************************************************************
        Methoden
        **************************************************************************/

        // Delete für eine Drive
        public void RemoveDriveTab(GalbeVan.Drive drive)
        {
            RemoveTab(drive);
        }

        // Delete für ausgewählten Tab
        public void RemoveTab(DriveKey tab)
        {
            // The indexer throws KeyNotFoundException for a tab that was never built or is already
            // removed, so each tab can be removed only once.
            var obj = Windows[tab];
            // Views are closed while the entry is still registered, before the wrapper is dropped.
            obj.CloseAllViews(tab);

            // remove the wrapper from dictionary
            var success = Windows.Remove(tab);
        }
    }
}
