namespace App.Drives {
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Collections.Generic;
    using System.Linq;
    using RendaNia;

    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder, System.Windows.Markup.IComponentConnector {
        public void ImportDriveFile(System.IO.Stream stream) {
            try {
                GalbeVan.DriveProperties.DriveKind oldType = drive.CommunicationSettings.Kind;
                GalbeVan.TargetInfo targetInfo = drive.CommunicationSettings.TargetInfo;
                var driveInformation = drive.DriveInformation;
                FileHandler.DCTArchiveFile.DCTFileProvider fileProvider = new FileHandler.DCTArchiveFile.DCTFileProvider(new FileHandler.Archive.ZipArchiveProvider(logger), logger);
                FileHandler.DCTArchiveFile.DCTFileVersion0 dctFile = fileProvider.OpenFile(stream);
                
                if ((dctFile as FileHandler.DCTArchiveFile.DCTFileVersion1) != null) {
                    drive.DriveInformation = ((FileHandler.DCTArchiveFile.DCTFileVersion1)dctFile).DriveInfo;
                }
                ArchiveJob reader = new ArchiveJob((ArchiveJob.WriterMode)ConstantPool.ReadInt32(28879), drive.CommunicationSettings.TargetInfo, (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(28883), "");
                GalbeVan.ItemGroup newRootGroup = null;
                GalbeVan.ConvPairTables drivePCT = null;
                reader.Read(new System.IO.MemoryStream(dctFile.UserSetFile.Content), drive, ref newRootGroup, ref drivePCT);
                
                if (oldType != default(GalbeVan.DriveProperties.DriveKind)) {
                    if (drive.CommunicationSettings.Kind != oldType) {
                        ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(84510)), drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(28887)));
                        drive.CommunicationSettings.Kind = oldType;
                        drive.CommunicationSettings.TargetInfo = targetInfo;
                        drive.DriveInformation = driveInformation;
                        return;
                    }
                }
                drive.DriveProperties.FileModified = ConstantPool.ReadInt32(28891) != 0;
                foreach (GalbeVan.Element child in ((GalbeVan.Element)newRootGroup).Children) {
                    string exceptionAddText = string.Empty;
                    if ((child as GalbeVan.Item) != null) {
                        string addText = string.Empty;
                        addText += TextHelper.PrefixText(StringPool.ReadString(84517));
                        addText += StringPool.ReadString(84524) + child.Module.ToString() + StringPool.ReadString(29352);
                        addText += StringPool.ReadString(84537) + child.Table.ToString() + StringPool.ReadString(29352);
                        addText += StringPool.ReadString(84546) + child.Row.ToString() + StringPool.ReadString(29352);
                        try {
                            addText += StringPool.ReadString(84555) + ((GalbeVan.Item)child).ItemID.ToString();
                        } catch (Exception exception) {
                            exceptionAddText = addText + StringPool.ReadString(84566) + TextHelper.PrefixText(StringPool.ReadString(84583)) + TextHelper.FormatMessage(exception.Message);
                            ErrorLog.AddError(new LogEntry(exceptionAddText, drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(28895)));
                            continue;
                        }
                        addText += StringPool.ReadString(84590);
                        if (!((GalbeVan.Item)child).IsValidItem() || ((GalbeVan.Item)child).IsHidden()) {
                            addText += TextHelper.PrefixText(StringPool.ReadString(84595));
                            ErrorLog.AddError(new LogEntry(addText, drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(28899)));
                        } else if (((GalbeVan.Item)child).ItemID == 0) {
                            addText += TextHelper.PrefixText(StringPool.ReadString(84602));
                            ErrorLog.AddError(new LogEntry(addText, drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(28903)));
                        } else if (ContainsItem((GalbeVan.Item)child)) {
                            addText += TextHelper.PrefixText(StringPool.ReadString(84609));
                            ErrorLog.AddError(new LogEntry(addText, drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(28907)));
                        } else {
                            ((GalbeVan.Element)drive.RootGroup).AddNonOverlappingChild(child);
                        }
                    }
                }
                foreach (FlagSet tempPct in drivePCT.GetTables()) {
                    drive.ConvPairTableStorage.AddTable(tempPct);
                }
                if (itemTree.Items.Count != 0) {
                    ((FilterState)itemTree.Items[ConstantPool.ReadInt32(28911)]).UpdateData();
                }
            } catch (System.Exception exception) {
                ErrorLog.AddError(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(84616)) + TextHelper.FormatMessage(exception.Message), drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(28915)));
            }
        }
        public void RefreshOnlineState()
        {
            SyncStateForward();
            try {
                if (drive.IsOnline) {
                    if (autoLoadEnabled) {
                        isOnline = ConstantPool.ReadInt32(28919) != 0;
                        currentViewMode = (ViewMode)ConstantPool.ReadInt32(28923);
                    }
                }
            } catch(Exception exception) {
                ErrorLog.AddError(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(82593)) + TextHelper.FormatMessage(exception.Message), drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(28927)));
            }
        }

        public void RefreshOfflineState()
        {
            SyncStateForward();
            try {
                if (drive.IsOnline) {
                    if (autoLoadEnabled) {
                        isOnline = ConstantPool.ReadInt32(28931) != 0;
                        currentViewMode = (ViewMode)ConstantPool.ReadInt32(28935);
                    }
                }
            } catch(Exception exception) {
                ErrorLog.AddError(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(82602)) + TextHelper.FormatMessage(exception.Message), drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(28939)));
            }
        }
        
        
        public void ApplyParameterOptions() {
            try{
                if (loadWholeTree != AppSettings.AppConfig.ParameterAndValueOptions.LoadWholeParameterTreeStructure) {
                    if (AppSettings.AppConfig.ParameterAndValueOptions.LoadWholeParameterTreeStructure) {
                        isUploading = ConstantPool.ReadInt32(28943) != 0;
                    }
                }
                loadWholeTree = AppSettings.AppConfig.ParameterAndValueOptions.LoadWholeParameterTreeStructure;
                if (drive != null) {
                    if (drive.RootGroup != null) {
                        drive.RootGroup.DefaultName = LanguageRegistry.DefaultGroupName;
                    }
                }
                if (drive != null) {
                    if (drive.CommunicationSettings.Kind == (GalbeVan.DriveProperties.DriveKind)ConstantPool.ReadInt32(28947) ||
                            drive.CommunicationSettings.Kind == (GalbeVan.DriveProperties.DriveKind)ConstantPool.ReadInt32(28951)) {
                        if (itemTree.SelectedItem != null) {
                            ((FilterState)itemTree.SelectedItem).UpdateData();
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                throw new System.Exception(string.Concat(StringPool.ReadString(24322), ex.Message));
            }
        }
        
        
        public void ApplyViewSettings() {
            try {
                ApplyViewOptions();
                if (AppSettings.AppConfig.ParameterAndValueOptions.SeparatePAndVWithColorsOption) {
                    ItemList.ItemContainerStyle = (System.Windows.Style)this.Resources[StringPool.ReadString(84623)];
                } else {
                    ItemList.ItemContainerStyle = null;
                }
                
                RefreshItemList();
                
                ExpandFirstTreeItem();
                
                SearchTextBox.Text = localizer.Translate(StringPool.ReadString(23231));
                
                if (currentSelection != null) {
                    currentSelection.IsSelected = ConstantPool.ReadInt32(28955) != 0;
                    currentSelection.IsSelected = ConstantPool.ReadInt32(28959) != 0;
                }
            }
            catch (System.Exception ex) {
                throw new System.Exception(string.Concat(StringPool.ReadString(84674), ex.Message));
            }
        }
        
        public MainWindow4.DisplayMode Type {
            get {
                return displayMode;
            }
        }

        public GalbeVan.DriveProperties.DriveKind DriveType {
            get {
                return drive.DriveProperties.Type;
            }
        }
        public bool PrintAll {
            get {
                return AppSettings.AppConfig.AppOptions.PrintAll;
            }
        }
        public override bool CanSaveDocument()
        {
            return ConstantPool.ReadInt32(28963) != 0;
        }
        public override void PrintContent() {
            StopWorker();
            drive.ValuesChanged -= new GalbeVan.Drive.DriveEventHandler(QueueAddItemGroup);
            drive.TypeChanged -= new GalbeVan.Drive.DriveTypeEventHandler(RefreshCurrentSelection);
            DriveCommands.DriveSelected -= new DriveCallback(OnDriveSelected);
            DriveCommands.DriveCommitted -= new DriveHandler(OnDriveCommitted);
            DriveCommands.NameColumnWidthRequested -= new WidthProvider(GetNameColumnWidth);
            DriveCommands.NameColumnWidthChanged -= new WidthChangedHandler(SetNameColumnWidth);
            DriveCommands.TransferFinished -= new DriveNotifier(ResetFocusState);
            AutoResizeColumn.WidthChanged -= new GroupChangedHandler(ApplyColumnWidth);
            if(parRestoreTimer != null)
            {
                parRestoreTimer.Tick -= new EventHandler(_parRestoreTimer_Tick);
                parRestoreTimer.Stop();
            }
            if(searchTimer != null)
            {
                searchTimer.Stop();
                searchTimer.Tick -= new EventHandler(_searchTimer_Tick);
            }
            if(commTimeoutTimer != null)
            {
                commTimeoutTimer.Stop();
                commTimeoutTimer.Tick -= new EventHandler(m_commTimeoutTimer_Tick);
            }
        }
        public override void RefreshView() {
            if (Type == default(DisplayMode)) {
                AppSettings.Help.RequestHelp((HelpLauncher.HelpTopicId)ConstantPool.ReadInt32(28967), floatingWindow);
            }
            if ((int)Type == ConstantPool.ReadInt32(28971)) {
                AppSettings.Help.RequestHelp((HelpLauncher.HelpTopicId)ConstantPool.ReadInt32(28975), floatingWindow);
            }
        }
        public override void UpdateState() {
            System.Windows.Media.Imaging.RenderTargetBitmap rtabmp = new System.Windows.Media.Imaging.RenderTargetBitmap((int)ContentGrid.ActualWidth, (int)ContentGrid.ActualHeight, ConstantPool.ReadDouble(28979), ConstantPool.ReadDouble(28987), PixelFormats.Default);
            rtabmp.Render(ContentGrid);
            System.Windows.Clipboard.SetDataObject(new System.Windows.DataObject(System.Windows.DataFormats.Bitmap, rtabmp));
        }
        public override bool CanUndo() {
            return ConstantPool.ReadInt32(28995) != 0;
        }
        public System.IO.Stream GetStream() {
            return ExportSelectedItems();
        }
        public void SetStream(System.IO.Stream stream)
        {
            if ((int)Type == ConstantPool.ReadInt32(28999)) {
                ImportDriveFile(stream);
            }
            if (itemTree.Items.Count > ConstantPool.ReadInt32(29003)) {
                ((FilterState)itemTree.Items[ConstantPool.ReadInt32(29007)]).UpdateData();
            }
        }
        
        public bool HasChanges() {
            return (int)Type == ConstantPool.ReadInt32(29011);
        }
        
        public void Flush() {
            System.Collections.Generic.List<GalbeVan.Item> selection;
            MainWindow4.ItemEqualityContext locals = new MainWindow4.ItemEqualityContext();
            changeHistory.IsUpdating = ConstantPool.ReadInt32(29015) != 0;
            selection = new System.Collections.Generic.List<GalbeVan.Item>();
            locals.targetItem = changeHistory.GetSelectedItem();
            selection.Add(locals.targetItem);
            UploadSelectedItems(selection);
            foreach (ParameterCell processItem in ListViewItems.Where(locals.MatchesItemRef)) {
                ItemList.SelectedItem = processItem;
                break;
            }
            changeHistory.IsUpdating = ConstantPool.ReadInt32(29019) != 0;
        }
        public bool IsValid() {
            bool con = ConstantPool.ReadInt32(29023) != 0;
            if (changeHistory != null) {
                con = changeHistory.HasValidSelection;
            }
            
            return con;
        }
        
        
        
        private void listParam_SelectionChanged(
                    object sender, 
                    System.Windows.Controls.SelectionChangedEventArgs e)
                {
                    IEnumerable<object> itemsAdded =
                                System.Linq.Enumerable.Cast<object>(e.AddedItems);
                
                    if (objectPredicate == null)
                    {
                        objectPredicate = new Func<object, bool>(IsTreeItemSelected);
                    }
                    
                    foreach (object item in itemsAdded.Where(objectPredicate))
                    {
                        ((GroupNode)item).IsSelected = ConstantPool.ReadInt32(29027) != 0;
                    }
                
                    e.Handled = ConstantPool.ReadInt32(29031) != 0;
                }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (hasUnmatchedConnection) {
                return;
            }
            hasUnmatchedConnection = ConstantPool.ReadInt32(29035) != 0;
            System.Uri resourceLocater = new System.Uri(StringPool.ReadString(84765), (System.UriKind)ConstantPool.ReadInt32(29039));
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
    }
}
