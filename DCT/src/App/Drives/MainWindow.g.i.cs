namespace App.Drives
{
    public partial class MainWindow3 : System.Windows.Window, IDriveHost, IDriveStateListener, IDriveCommandTarget, System.Windows.Markup.IComponentConnector
    {
        private System.Windows.Controls.Button CreateToolBarButton(System.Windows.Controls.MenuItem menuItem, System.Windows.Thickness margin, string imagePath)
        {
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Style = (System.Windows.Style) (System.Windows.Application.Current.Resources[(object) StringPool.ReadString(2936)]);
            image.Source = (System.Windows.Media.ImageSource) (ImageLoader.LoadImage(imagePath));
            System.Windows.Controls.Button button = new System.Windows.Controls.Button();
            button.Content = image;
            button.Command = menuItem.Command;
            button.Name = StringPool.ReadString(35013) + menuItem.Name;
            System.Windows.Data.BindingExpressionBase toolTipBinding = button.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, menuItem.GetBindingExpression(System.Windows.Controls.HeaderedItemsControl.HeaderProperty).ParentBindingBase);
            System.Windows.Controls.ToolTipService.SetShowOnDisabled(button, ConstantPool.ReadInt32(6900) != 0);
            button.Margin = margin;
            int index = ToolBar.Items.Add(button);
            return button;
        }

        private void SetMenuItemIcon(System.Windows.Controls.MenuItem menuItem, string imagePath)
        {
            try
            {
                menuItem.Icon = new System.Windows.Controls.Image();
                ((System.Windows.Controls.Image) (menuItem.Icon)).Source = (System.Windows.Media.ImageSource) (ImageLoader.LoadImage(imagePath));
                ((System.Windows.Controls.Image) (menuItem.Icon)).Height = ConstantPool.ReadDouble(6904);
                ((System.Windows.Controls.Image) (menuItem.Icon)).Width = ConstantPool.ReadDouble(6912);
                ((System.Windows.Controls.Image) (menuItem.Icon)).Style = (System.Windows.Style) (System.Windows.Application.Current.Resources[(object) StringPool.ReadString(2936)]);
            }
            catch (System.Exception e)
            {
                throw new System.Exception(StringPool.ReadString(35022) + e.Message);
            }
        }

        public void ActivateDrive(GalbeVan.Drive drive)
        {
            if (driveWindows.Windows[(DriveKey) drive].OtherArchiveView != null)
            {
                driveWindows.Windows[(DriveKey) drive].RemoveView(driveWindows.Windows[(DriveKey) drive].OtherArchiveView);
            }

            if (driveWindows.Windows[(DriveKey) drive].FirstSummaryView == null)
            {
                ParameterCopyView summaryView = driveWindows.Windows[(DriveKey) drive].AddSummaryView(drive);
                return;
            }

            driveWindows.Windows[(DriveKey) drive].FirstSummaryView.BringToFront();
        }

        public void OpenView(ref ColumnHeaders headers, int firstIndex, int secondIndex, string firstText, string secondText, string fileName, string fourthText)
        {
            if (headers is ParameterValueHeaders)
            {
                System.Collections.Generic.List<RendaNia.ColumnName> columnNames = new System.Collections.Generic.List<RendaNia.ColumnName>();
                DCT.Settings.ColumnOption columnOption = null;
                while (AppSettings.AppConfig.ParameterAndValueOptions.NextVisibleColumn(out columnOption))
                {
                    columnNames.Add(columnOption.Name);
                }

                headers = null;
                headers = new ParameterValueHeaders(columnNames, firstIndex, secondIndex, firstText, secondText, fileName, fourthText);
                return;
            }

            if (headers is ParameterHeaders)
            {
                headers = null;
                headers = new ParameterHeaders(firstIndex, secondIndex, firstText, secondText, fileName, fourthText);
                return;
            }

            if (headers is CompareHeaders)
            {
                headers = null;
                headers = new CompareHeaders(firstIndex, secondIndex, firstText, secondText, fileName, fourthText);
                return;
            }

            throw new System.Exception(StringPool.ReadString(35091));
        }

        public void AddDriveTab(GalbeVan.Drive drive)
        {
            drives.Items.Add(drive);
            InsertTab(driveWindows.CreateDriveTab(drive));
        }

        private void OnTabClosed(DCT.TabItemWithClose tab)
        {
            SideTabs.Items.Remove(tab);
            driveWindows.RemoveTab(tab.Key);
        }

        private void InsertTab(DCT.TabItemWithClose tab)
        {
            tab.CloseRequested += ConfirmTabClose;
            int insertIndex = ConstantPool.ReadInt32(6920);
            switch (((int) tab.TabMode) - (ConstantPool.ReadInt32(6924)))
            {
                case 0:
                    if (FindTabIndexByData(((PlacedTabItem.PlacementMode) (ConstantPool.ReadInt32(6928)))) != ConstantPool.ReadInt32(6932))
                    {
                        insertIndex = FindTabIndexByData(((PlacedTabItem.PlacementMode) (ConstantPool.ReadInt32(6936)))) + (ConstantPool.ReadInt32(6940));
                    }
                    else
                    {
                        throw new System.Exception(StringPool.ReadString(35172));
                    }

                    break;
                case 1:
                    if (FindTabIndexByData(((PlacedTabItem.PlacementMode) (ConstantPool.ReadInt32(6944)))) != ConstantPool.ReadInt32(6948))
                    {
                        insertIndex = FindTabIndexByData(((PlacedTabItem.PlacementMode) (ConstantPool.ReadInt32(6952)))) + (ConstantPool.ReadInt32(6956));
                    }
                    else
                    {
                        throw new System.Exception(StringPool.ReadString(35221));
                    }

                    break;
                case 2:
                    if (FindTabIndexByData(((PlacedTabItem.PlacementMode) (ConstantPool.ReadInt32(6960)))) != ConstantPool.ReadInt32(6964))
                    {
                        insertIndex = FindTabIndexByData(((PlacedTabItem.PlacementMode) (ConstantPool.ReadInt32(6968)))) + (ConstantPool.ReadInt32(6972));
                    }
                    else
                    {
                        throw new System.Exception(StringPool.ReadString(35268));
                    }

                    break;
            }

            SideTabs.Items.Insert(insertIndex, tab);
            SideTabs.SelectedItem = tab;
        }

        public string GetBaseFileName(string fileName)
        {
            return System.IO.Path.GetFileNameWithoutExtension(fileName);
        }

        public GalbeVan.Drive GetSelectedDrive()
        {
            if (drives != null)
            {
                foreach (GalbeVan.Drive candidate in drives.Items)
                {
                    if (SideTabs.SelectedItem == driveWindows.Windows[(DriveKey) candidate].SideTab)
                    {
                        return candidate;
                    }
                }
            }

            return null;
        }

        public LiveUserControlBase GetSelectedView()
        {
            DCT.TabItemWithClose selectedTab = SideTabs.SelectedItem as DCT.TabItemWithClose;
            if (selectedTab != null)
            {
                if (selectedTab.Key != null)
                {
                    return WindowManager.Windows[selectedTab.Key].GetSelectedView();
                }
            }

            return null;
        }

        public DriveKey GetSelectedKey()
        {
            DCT.TabItemWithClose selectedTab = SideTabs.SelectedItem as DCT.TabItemWithClose;
            if (selectedTab != null)
            {
                return selectedTab.Key;
            }

            return null;
        }

        private void ReportCommunicationSettings(System.Collections.Generic.List<GalbeVan.Drive> failedDrives)
        {
            string report = string.Empty;
            foreach (GalbeVan.Drive drive in failedDrives)
            {
                if ((int) drive.CommunicationSettings.Protocol == ConstantPool.ReadInt32(6996))
                {
                    report = report + AppSettings.MessageCatalog.GetText(StringPool.ReadString(35319)) + StringPool.ReadString(5255) + drive.CommunicationSettings.SerialPortName + StringPool.ReadString(6025);
                    continue;
                }

                if ((int) drive.CommunicationSettings.Protocol == ConstantPool.ReadInt32(7024))
                {
                    report = report + AppSettings.MessageCatalog.GetText(StringPool.ReadString(1714)) + drive.CommunicationSettings.Address + StringPool.ReadString(1334) + drive.CommunicationSettings.Port + StringPool.ReadString(6025);
                }
            }

            if (report != string.Empty)
            {
                ErrorLog.ReportError(new LogEntry(AppSettings.MessageCatalog.GetText(StringPool.ReadString(35372)) + StringPool.ReadString(6025) + report, (LogEntry.LogSeverity) (ConstantPool.ReadInt32(7056))));
            }
        }

        public void ProcessDrives(System.Collections.Generic.List<GalbeVan.Drive> driveList, bool showContent)
        {
            System.Collections.Generic.List<GalbeVan.Drive> failedDrives = new System.Collections.Generic.List<GalbeVan.Drive>();
            bool allConnected = ProcessDrives(driveList, showContent, ref failedDrives);
        }

        public bool ProcessDrives(System.Collections.Generic.List<GalbeVan.Drive> driveList, bool showContent, ref System.Collections.Generic.List<GalbeVan.Drive> failedDrives)
        {
            bool allConnected = (ConstantPool.ReadInt32(7060)) != 0;
            foreach (GalbeVan.Drive drive in driveList)
            {
                if (drive.TryConnect())
                {
                    AddDriveTab(drive);
                    driveWindows.Windows[(DriveKey) drive].SideTab.TabMode = (DCT.TabItemWithClose.TabModeKind) (ConstantPool.ReadInt32(7064));
                    if (showContent)
                    {
                        ShowDriveContent();
                    }
                }
                else
                {
                    bool switchRequested = drive.RequestOnlineSwitch();
                    failedDrives.Add(drive);
                    allConnected = (ConstantPool.ReadInt32(7068)) != 0;
                }
            }

            return allConnected;
        }

        public void RefreshDriveState(GalbeVan.Drive drive)
        {
            if (!drive.IsCommunicationCreated)
            {
                if (!drive.TryConnect())
                {
                    return;
                }
            }

            bool refreshed = drive.Refresh();
        }

        public void ProcessSelectedDrive()
        {
            GalbeVan.Drive selectedDrive = GetSelectedDrive();
            bool connected = TryConnect(selectedDrive, ConstantPool.ReadInt32(7072) != 0, this);
        }

        public void ReconnectOfflineDrives()
        {
            System.Collections.Generic.List<GalbeVan.Drive> offlineDrives = new System.Collections.Generic.List<GalbeVan.Drive>();
            foreach (GalbeVan.Drive drive in drives.Items)
            {
                if ((int) drive.DriveProperties.Type == ConstantPool.ReadInt32(7076))
                {
                    if (drive.Mode != ConstantPool.ReadInt32(7080) && drive.IsOnline == false)
                    {
                        offlineDrives.Add(drive);
                    }
                }
            }

            foreach (GalbeVan.Drive offlineDrive in offlineDrives)
            {
                RemoveDrive(offlineDrive);
            }
        }

        public void OpenDriveByName(string fileName)
        {
            try
            {
                GalbeVan.Drive openedDrive = OpenDriveFile(fileName);
            }
            catch (System.Exception e)
            {
                throw new System.Exception(StringPool.ReadString(35409) + e.Message);
            }
        }

        public void FailWithMessage(string fileName)
        {
            try
            {
                throw new System.Exception(StringPool.ReadString(35460));
            }
            catch (System.Exception e)
            {
                throw new System.Exception(StringPool.ReadString(35533) + e.Message);
            }
        }

        private System.Collections.Generic.List<PrintOptions> PrintableViews
        {
            get
            {
                System.Collections.Generic.List<PrintOptions> printableViews = new System.Collections.Generic.List<PrintOptions>();
                if (driveWindows == null || driveWindows.Windows == null)
                {
                    return printableViews;
                }

                var keys = driveWindows.Windows.Keys;
                for (int index = ConstantPool.ReadInt32(7096); index < keys.Count; index = index + ConstantPool.ReadInt32(7100))
                {
                    DriveViewManager viewManager = driveWindows.Windows[System.Linq.Enumerable.ElementAt(keys, index)];
                    if (viewManager != null)
                    {
                        if (viewManager.DriveViews != null)
                        {
                            if (itemPredicate == null)
                            {
                                itemPredicate = IsMissing;
                            }

                            printableViews.AddRange(System.Linq.Enumerable.ToList<PrintOptions>(System.Linq.Enumerable.Cast<PrintOptions>(System.Linq.Enumerable.Where(viewManager.DriveViews, itemPredicate))));
                        }
                    }
                }

                return printableViews;
            }
        }

        private bool HasPrintableViews()
        {
            return PrintableViews.Count > ConstantPool.ReadInt32(7104);
        }

        public void InvokeOnDispatcher(LiveUserControlBase view)
        {
            this.Dispatcher.BeginInvoke(new ItemCallback(ShowPrintPreview), view);
        }
    }
}
