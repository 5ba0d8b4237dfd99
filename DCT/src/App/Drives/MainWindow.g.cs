namespace App.Drives {
    public partial class MainWindow3 : System.Windows.Window, IDriveHost, IDriveStateListener, IDriveCommandTarget, System.Windows.Markup.IComponentConnector {
        private void PrintControl(object control) {
            try
            {
                LiveUserControlBase liveControl = null;
                if (!(control is LiveUserControlBase))
                {
                    throw new System.Exception(StringPool.ReadString(33762));
                }
                liveControl = (LiveUserControlBase)control;
                AppSettings.HelpService.RequestHelp((HelpLauncher.HelpTopicId)ConstantPool.ReadInt32(6752), this);
                CommentDialog dialog = new CommentDialog(AppSettings.MessageCatalog.GetText(StringPool.ReadString(33807)), AppSettings.MessageCatalog.GetText(StringPool.ReadString(33844)), AppSettings.MessageCatalog.GetText(StringPool.ReadString(2372)), AppSettings.MessageCatalog.GetText(StringPool.ReadString(5750)), AppSettings.MessageCatalog.GetText(StringPool.ReadString(33881)), AppSettings.MessageCatalog.GetText(StringPool.ReadString(14948)));
                dialog.Owner = this;
                System.Nullable<bool> dialogResult = dialog.ShowDialog();
                if (!dialogResult.HasValue)
                {
                    throw new System.Exception(StringPool.ReadString(34003));
                }
                if (!dialogResult.Value)
                {
                    return;
                }
                switch (dialog.Result)
                {
                    case CommentDialog.CommentResult.PrintWithComment:
                        liveControl.Comment = dialog.Comment;
                        liveControl.PrintComment = ConstantPool.ReadInt32(6756) != 0;
                        break;
                    case CommentDialog.CommentResult.PrintWithoutComment:
                        liveControl.Comment = string.Empty;
                        liveControl.PrintComment = ConstantPool.ReadInt32(6760) != 0;
                        break;
                    case CommentDialog.CommentResult.None:
                        throw new System.Exception(StringPool.ReadString(33918));
                }
                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
                printDialog.UserPageRangeEnabled = ConstantPool.ReadInt32(6764) != 0;
                System.Printing.PrintQueue queue = System.Printing.LocalPrintServer.GetDefaultPrintQueue();
                printDialog.PrintQueue = queue;
                new PrintQueueHolder(queue);
                this.Cursor = System.Windows.Input.Cursors.Wait;
                PrintJobResult job = BuildPrintDocument(liveControl);
                itemGroups.Clear();
                queue.UserPrintTicket = job.Printticket;
                System.Windows.Window preview = new PrintPreviewHost(queue, AppSettings.MessageCatalog.GetText(StringPool.ReadString(34086)), job.XpsFilename, job.Description);
                preview.ShowInTaskbar = ConstantPool.ReadInt32(6768) != 0;
                preview.Topmost = ConstantPool.ReadInt32(6772) != 0;
                DCT.Settings.PrintWindowResize resize = new DCT.Settings.PrintWindowResize();
                if (!double.IsNaN(resize.WindowHeight))
                {
                    preview.Height = resize.WindowHeight;
                    preview.Width = resize.WindowWidth;
                    preview.Top = resize.WindowTop;
                    preview.Left = resize.WindowLeft;
                    if ((int)resize.WindowState != ConstantPool.ReadInt32(6776))
                    {
                        preview.WindowState = resize.WindowState;
                    }
                }
                else
                {
                    preview.WindowStartupLocation = (System.Windows.WindowStartupLocation)ConstantPool.ReadInt32(6780);
                }
                preview.Loaded += new System.Windows.RoutedEventHandler(PrintPreviewWindow_Loaded);
                preview.Closing += new System.ComponentModel.CancelEventHandler(PrintPreviewWindow_Closing);
                preview.Closed += new System.EventHandler(PrintPreviewWindow_Closed);
                DriveKey key = GetSelectedKey();
                driveWindows.Windows[key].AddWindow(preview);
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                preview.Show();
                DCT.Settings.XPSSettings xpsSettings = new DCT.Settings.XPSSettings();
                if (!double.IsNaN(xpsSettings.PrintWindowZoom))
                {
                    if (xpsSettings.PrintWindowMaxPagesAcross > ConstantPool.ReadInt32(6784))
                    {
                        ((PrintPreviewHost)preview).DocViewer.FitToMaxPagesAcross(xpsSettings.PrintWindowMaxPagesAcross);
                        ((PrintPreviewHost)preview).DocViewer.Zoom = xpsSettings.PrintWindowZoom;
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                ErrorLog.Log(new LogEntry(string.Concat(TextHelper.PrefixText(StringPool.ReadString(34123)), TextHelper.FormatMessage(ex.Message)), GetSelectedDrive().DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(6788)));
            }
        }
        private int PrintItems(System.Windows.Controls.ItemCollection items, ref PrintQueueHolder writer, ref System.Printing.PrintQueue queue, ref ColumnHeaders page, int columns, ref int pageNumber, string title, string subtitle, string header, string footer) {
            itemGroups.Clear();
            if (columns == 0)
            {
                for (int index = ConstantPool.ReadInt32(6792); index < items.Count; index = index + ConstantPool.ReadInt32(6808))
                {
                    if (!(items[index] is EmptyParameterCell))
                    {
                        if (!page.TryAddItem(((ParameterCell)items[index]).Item))
                        {
                            decimal rows = System.Convert.ToDecimal(index - ConstantPool.ReadInt32(6796));
                            decimal count = System.Convert.ToDecimal(items.Count);
                            decimal ratio = count / rows;
                            columns = System.Convert.ToInt32(System.Math.Round(ratio + System.Convert.ToDecimal(ConstantPool.ReadDouble(6800))));
                            break;
                        }
                    }
                }
            }
            OpenView(ref page, pageNumber, columns, title, subtitle, header, footer);
            bool pending = ConstantPool.ReadInt32(6812) != 0;
            GalbeVan.ItemGroup currentGroup = null;
            for (int index = ConstantPool.ReadInt32(6816); index < items.Count; index = index + ConstantPool.ReadInt32(6848))
            {
                if (!(items[index] is EmptyParameterCell))
                {
                    if (currentGroup != null)
                    {
                        if (!(((GalbeVan.Element)((ParameterCell)items[index]).Item).Parent is GalbeVan.ItemGroup))
                        {
                            throw new System.Exception(StringPool.ReadString(34134));
                        }
                        if (((GalbeVan.Element)((ParameterCell)items[index]).Item).Parent != currentGroup)
                        {
                            if (!page.TryAddGroup((GalbeVan.ItemGroup)((GalbeVan.Element)((ParameterCell)items[index]).Item).Parent, itemGroups))
                            {
                                page.Complete();
                                writer.Write(queue, page.Visual);
                                pageNumber = pageNumber + ConstantPool.ReadInt32(6820);
                                OpenView(ref page, pageNumber, columns, title, subtitle, header, footer);
                                pending = ConstantPool.ReadInt32(6824) != 0;
                                index = index - ConstantPool.ReadInt32(6828);
                                continue;
                            }
                            currentGroup = (GalbeVan.ItemGroup)((GalbeVan.Element)((ParameterCell)items[index]).Item).Parent;
                        }
                    }
                    else
                    {
                        currentGroup = (GalbeVan.ItemGroup)((GalbeVan.Element)((ParameterCell)items[index]).Item).Parent;
                        if (!page.TryAddGroup((GalbeVan.ItemGroup)((GalbeVan.Element)((ParameterCell)items[index]).Item).Parent, itemGroups))
                        {
                            throw new System.Exception(StringPool.ReadString(34207));
                        }
                    }
                    if (!page.TryAddItem(((ParameterCell)items[index]).Item))
                    {
                        page.Complete();
                        writer.Write(queue, page.Visual);
                        pageNumber = pageNumber + ConstantPool.ReadInt32(6832);
                        OpenView(ref page, pageNumber, columns, title, subtitle, header, footer);
                        pending = ConstantPool.ReadInt32(6836) != 0;
                        index = index - ConstantPool.ReadInt32(6840);
                    }
                    else
                    {
                        pending = ConstantPool.ReadInt32(6844) != 0;
                    }
                }
            }
            if (pending)
            {
                page.Complete();
                writer.Write(queue, page.Visual);
            }
            return columns;
        }
        private void CheckForUpdates() {
            try
            {
                updateChecker.Run();
            }
            catch (System.Exception ex)
            {
                ErrorLog.LogGeneral(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(34318)) + TextHelper.FormatMessage(ex.Message), (LogEntry.LogSeverity)ConstantPool.ReadInt32(6852)));
            }
        }
        private void LoadImages() {
            string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            Icon = (System.Windows.Media.ImageSource)ImageLoader.LoadIcon(System.IO.Path.Combine(baseDirectory, StringPool.ReadString(2341)));
            logoImage.Source = (System.Windows.Media.ImageSource)ImageLoader.LoadImage(System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34329)));
            SetMenuItemIcon(driveCustomizerMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34370)));
            SetMenuItemIcon(editMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(28191)));
            SetMenuItemIcon(viewMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(3016)));
            SetMenuItemIcon(undoMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34427)));
            SetMenuItemIcon(helpMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(3339)));
            SetMenuItemIcon(saveMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(3339)));
            SetMenuItemIcon(reloadBrandMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(3047)));
            SetMenuItemIcon(copyImageMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(3084)));
            SetMenuItemIcon(printMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34458)));
            SetMenuItemIcon(driveSettingsMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(2198)));
            SetMenuItemIcon(driveDiagnosticsMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34493)));
            SetMenuItemIcon(openBrandMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34566)));
            SetMenuItemIcon(checkUpdatesMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34601)));
            SetMenuItemIcon(optionsMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34644)));
            SetMenuItemIcon(faultDiagnosticsMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34687)));
            SetMenuItemIcon(aboutMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34716)));
            SetMenuItemIcon(parameterBrowserMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34773)));
            SetMenuItemIcon(userSetMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34830)));
            SetMenuItemIcon(monitoringMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34877)));
            SetMenuItemIcon(dataloggerMenuItem, System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34601)));
            System.Windows.Controls.Button editButton = CreateToolBarButton(editMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(28191)));
            System.Windows.Controls.Button viewButton = CreateToolBarButton(viewMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(3016)));
            System.Windows.Controls.Button operatingToolbarButton = CreateToolBarButton(operatingToolbarMenuItem, new System.Windows.Thickness(ConstantPool.ReadDouble(6856), ConstantPool.ReadDouble(6864), ConstantPool.ReadDouble(6872), ConstantPool.ReadDouble(6880)), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34916)));
            System.Windows.Controls.Button driveCustomizerButton = CreateToolBarButton(driveCustomizerMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34370)));
            System.Windows.Controls.Button aboutButton = CreateToolBarButton(aboutMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34716)));
            System.Windows.Controls.Button parameterBrowserButton = CreateToolBarButton(parameterBrowserMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34773)));
            System.Windows.Controls.Button checkUpdatesButton = CreateToolBarButton(checkUpdatesMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34601)));
            System.Windows.Controls.Button userSetButton = CreateToolBarButton(userSetMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34830)));
            System.Windows.Controls.Button optionsButton = CreateToolBarButton(optionsMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34644)));
            reloadButton = CreateToolBarButton(faultDiagnosticsMenuItem, default(System.Windows.Thickness), System.IO.Path.Combine(baseDirectory, StringPool.ReadString(34687)));
            if (((AppSettings)System.Windows.Application.Current).IsEmbedded)
            {
                exitMenuItem.Visibility = (System.Windows.Visibility)ConstantPool.ReadInt32(6888);
            }
            if (!((AppSettings)System.Windows.Application.Current).BrandingEnabled)
            {
                openBrandMenuItem.Visibility = (System.Windows.Visibility)ConstantPool.ReadInt32(6892);
            }
            if (AppSettings.HideDatalogger)
            {
                dataloggerMenuItem.Visibility = (System.Windows.Visibility)ConstantPool.ReadInt32(6896);
            }
            try
            {
                if (AppSettings.ShowTitleSuffix)
                {
                    Title = string.Concat(this.FindResource(StringPool.ReadString(34949)), StringPool.ReadString(34986));
                }
            }
            catch
            {
            }
        }
    }
}
