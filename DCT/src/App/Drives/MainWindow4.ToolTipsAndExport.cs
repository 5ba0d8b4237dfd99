/*
 * Binds localized tooltips to the toolbar controls, exports the selected parameter rows into an
 * in-memory archive stream, and supplies helpers for hit-testing list rows, reloading, choosing
 * view flags, picking target drives, replaying previous values and checking XML files. Several
 * members work on the shared `drive` object: export reads its conversion tables, format manager,
 * comments and drive information, while `ContainsItem` scans its root group. Export also changes
 * `DefaultIndex` on some items for the length of one archive build. Most methods catch any
 * exception and rethrow a plain `Exception` whose message is a pooled prefix followed by the inner
 * message.
 */
using App.Drives;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

using RendaNia;
using GalbeVan;
using MultiMonitor;
using FileHandler;
using FileHandler.DCTArchiveFile;
using VFC.CommUtils;

namespace App.Drives
{
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
    {
        /// <summary>
        /// Gives every listed button, toggle and the search box a `ToolTip` binding whose source is
        /// the `XmlDataProvider` resource found on the main window and whose XPath picks that
        /// control's node. The tooltips are bindings rather than fixed strings, so they follow
        /// whatever document the provider holds.
        /// </summary>
        private void BindToolTips()
        {
            try
            {
                // If the application's main window is not a `MainWindow3`, `_oDCT` is null and the
                // first `FindResource` call throws. The catch below then wraps that exception.
                MainWindow3 _oDCT = Application.Current.MainWindow as MainWindow3;
                System.Windows.Data.Binding oTooltipBinding = null;
                
                // A new `Binding` is created for each control because WPF does not allow a binding
                // to be changed after it has been used. Only the variable is reused, never the
                // instance.
                oTooltipBinding = new System.Windows.Data.Binding();
                // `FindResource` throws when the key is missing, so one absent resource stops
                // every binding after this point.
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(4259);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase144_98_114_113 = this.ActionButton10.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(55845);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase149_45_114_151 = this.ParametersButton.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(75614);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase154_44_114_187 = this.ToolBarButton2.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(83470);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase159_59_114_226 = this.ActionButton5.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(3732);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase164_44_114_260 = this.ActionButton6.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(83551);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase169_45_114_294 = this.ShowParametersToggle.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(83632);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase174_45_114_328 = this.ShowValuesToggle.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(83713);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase179_45_114_362 = this.FilterToggle.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(83794);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase184_45_114_396 = this.GroupToggle.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(83875);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase189_45_114_431 = this.SortToggle.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                
                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(83956);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase194_45_114_467 = this.ExpandToggle.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(84037);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase199_45_114_484_optional = this.CollapseToggle.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(4551);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase204_49_114_528_optional = this.ActionButton1.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(4632);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase209_42_114_571_optional = this.ActionButton2.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(4713);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase214_45_114_606_optional = this.ActionButton3.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(84118);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase219_44_114_642 = this.ActionButton7.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(84199);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase224_44_114_689_optional = this.ActionButton8.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(75857);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase229_43_114_727 = this.ActionButton9.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(4198);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase234_48_114_765_optional = this.ActionButton11.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(24190);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase240_42_114_838 = this.SearchTextBox.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
                // Unlike the tooltip, the search box text is looked up once through the localizer
                // and assigned directly. It is not bound, so it keeps this value until code sets
                // it again.
                this.SearchTextBox.Text = this.localizer.LookupText(StringPool.ReadString(23231));

                oTooltipBinding = new System.Windows.Data.Binding();
                oTooltipBinding.Source = (System.Windows.Data.XmlDataProvider)_oDCT.FindResource(StringPool.ReadString(1278));
                oTooltipBinding.XPath = StringPool.ReadString(84260);
                System.Windows.Data.BindingExpressionBase bindingExpressionBase243_42_123_732 = this.ActionButton4.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, oTooltipBinding);
            }
            catch (Exception _oEx)
            {
                // The original exception is not attached as `InnerException`; only its message
                // text is carried into the new exception.
                throw new Exception(StringPool.ReadString(4871) + _oEx.Message);
            }
        }
        
        /// <summary>
        /// Returns null when no rows are selected. Otherwise it copies the selected items into a
        /// new `ItemGroup`, builds an archive job from them, and wraps the job's content as the
        /// user-set entry of a new version-7 file. It then saves that file into a `MemoryStream`,
        /// which is returned to the caller.
        /// </summary>
        private Stream ExportSelectedItems()
        {
            try
            {
                IList<ParameterCell> oSelectedListViewItems = this.SelectedListViewItems;
                if ((oSelectedListViewItems == null) || (oSelectedListViewItems.Count == 0))
                {
                    return null;
                }
                // The group is tied to the current drive; its other three constructor arguments
                // come from the constant pool.
                ItemGroup _oSelectedItemGroup = new ItemGroup(this.drive, ConstantPool.ReadInt32(28775), 
                    ConstantPool.ReadInt32(28779), ConstantPool.ReadInt32(28783));
                List<Item> _oItemToRestoreList = new List<Item>();

                ConvPairTables _oConvPairTables = this.drive.ConvPairTableStorage;
                FormatManager _oSDTFormatManager = this.drive.SDTFormatManager;
                foreach (ParameterCell _oListViewItem in oSelectedListViewItems)
                {
                    // Items with an empty `DefaultIndex` get their `ItemIndex` copied into it just
                    // for the build and are remembered so the change can be undone. For example,
                    // an item with `DefaultIndex` "" and `ItemIndex` "12" is built with "12" and
                    // reset to "" afterwards.
                    if (_oListViewItem.Item.DefaultIndex == string.Empty)
                    {
                        _oListViewItem.Item.DefaultIndex = _oListViewItem.Item.ItemIndex;
                        _oItemToRestoreList.Add(_oListViewItem.Item);
                    }
                    // Each selected item is added even when its index was not changed, so the
                    // group always holds every selected row in selection order.
                    _oSelectedItemGroup.AddDragDropItem(_oListViewItem.Item);
                }

                // The writer mode and target come from the constant pool, and the drive type comes
                // from the drive's communication settings. `Build` takes the drive's conversion
                // tables, format manager and comments directly from `drive`.
                ArchiveJob oCreateNewUserSetFile = new ArchiveJob((ArchiveJob.WriterMode)ConstantPool.ReadInt32(28787), 
                    this.drive.CommunicationSettings.DriveType, (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(28791), "");
                oCreateNewUserSetFile.Build(_oSelectedItemGroup, 
                    this.drive.ConvPairTableStorage, this.drive.SDTFormatManager, 
                    this.drive.Comments);

                // Runs after `Build` returns. Items that had an empty `DefaultIndex` carry the
                // borrowed value only while the job is built.
                foreach (Item _oItemRestore in _oItemToRestoreList)
                {
                    _oItemRestore.DefaultIndex = string.Empty;
                }

                // Each export creates a new provider backed by a zip archive provider and the
                // control's logger.
                DCTFileProvider _oDCTFileProvider = new DCTFileProvider(new FileHandler.Archive.ZipArchiveProvider(this.logger), this.logger);
                DCTFileVersion7 _oSaveFile = _oDCTFileProvider.CreateNewFile();
                _oSaveFile.DriveInfo = this.drive.DriveInformation;
                // The user-set entry is given an empty name, and its data is the finished job's
                // content.
                _oSaveFile.UserSetFile = new ArchiveEntry("", oCreateNewUserSetFile.GetContent(), this.logger);
                MemoryStream _oStream;
                // `SaveFile` creates the stream through its out parameter, and that stream is
                // returned as is. The caller takes ownership of it.
                bool _oSaveResult = _oDCTFileProvider.SaveFile(_oSaveFile, out _oStream);
                return _oStream;
            }
            catch(Exception _oEx)
            {
                throw new Exception(StringPool.ReadString(49597) + _oEx.Message);
            }
        }

        /// <summary>
        /// Walks the list's containers from a pooled start index with a pooled step and returns the
        /// index of the first row whose bounds contain the point given by `pointProvider`. If no
        /// row matches, it returns the pooled default. Rows with no generated container are
        /// skipped.
        /// </summary>
        private int FindItemIndex(ElementPointProvider pointProvider)
        {
            int _nIndex = ConstantPool.ReadInt32(28795);
            ItemCollection _oItemCollection = this.ItemList.Items;
            int i = ConstantPool.ReadInt32(28799);
            while (i < _oItemCollection.Count)
            {
                // `GetListViewItem` returns null when the generator is not in the expected status
                // or the row has no container. Such rows can never match.
                ListViewItem _oListViewItem = this.GetListViewItem(i);
                if (_oListViewItem != null)
                {
                    if (this.IsPointInsideItem(_oListViewItem, pointProvider))
                    {
                        _nIndex = i;

                        break;
                    }
                }

                i += ConstantPool.ReadInt32(28803);
            }
            return _nIndex;
        }

        /// <summary>
        /// GetListViewItem
        /// </summary>
        private ListViewItem GetListViewItem(int index)
        {
            // The generator status is compared as an integer with a pooled value. Any other status
            // makes every lookup return null.
            if ((int)this.ItemList.ItemContainerGenerator.Status != ConstantPool.ReadInt32(28807))
            {
                return null;
            }
            // Under virtualization, `ContainerFromIndex` returns null for rows that have no
            // realized container, and the `as` cast also gives null if the container is not a
            // `ListViewItem`.
            return this.ItemList.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        private bool IsPointInsideItem(Visual visual, ElementPointProvider pointProvider)
        {
            // `GetDescendantBounds` gives the row's bounds in its own coordinate space.
            // `pointProvider` is called with the same visual, so the point is expected in that
            // same space. For example, bounds (0,0,200,24) and a point (50,30) give false, because
            // 30 is below the row's height.
            Rect _rect = VisualTreeHelper.GetDescendantBounds(visual);
            Point point = pointProvider((IInputElement)visual);
            return _rect.Contains(point);
        }

        /// <summary>
        /// Loads parameters before refreshing the view, so the refresh shows the data that was just
        /// loaded. A failure in either step is wrapped under one pooled message.
        /// </summary>
        private void Reload()
        {
            try
            {
                this.LoadParameters();
                this.RefreshView();
            }
            catch (Exception _oEx)
            {
                throw new Exception(StringPool.ReadString(24251) + _oEx.Message);
            }
        }

        /// <summary>
        /// AdjustDisplay
        /// </summary>
        private void ApplyViewOptions()
        {
            // Maps the configured `ViewableItems` value onto the two display flags. Two pooled
            // values select the first two branches, and every other value falls through to the
            // third. Each flag is true when its pooled constant is nonzero.
            if ((int)AppSettings.AppConfig.ParameterAndValueOptions.ViewableItems == ConstantPool.ReadInt32(28811))
            {
                displayOptions.ShowParameters = ConstantPool.ReadInt32(28815) != 0;
                displayOptions.ShowValues = ConstantPool.ReadInt32(28819) != 0;
            }
            else if ((int)AppSettings.AppConfig.ParameterAndValueOptions.ViewableItems == ConstantPool.ReadInt32(28823))
            {
                displayOptions.ShowParameters = ConstantPool.ReadInt32(28827) != 0;
                displayOptions.ShowValues = ConstantPool.ReadInt32(28831) != 0;
            }
            else
            {
                displayOptions.ShowParameters = ConstantPool.ReadInt32(28835) != 0;
                displayOptions.ShowValues = ConstantPool.ReadInt32(28839) != 0;
            }
        }
        
        private void RefreshItemList()
        {
            // Rebuilds the columns of `ItemList` only; items are not reloaded here.
            this.RebuildColumns(this.ItemList);
        }
        
        /// <summary>
        /// Shows a modal drive-selection dialog for the current drive type. It returns the dialog's
        /// selected drives when the dialog result is true, and an empty list when the result is
        /// false. A null result raises an exception.
        /// </summary>
        private List<GalbeVan.Drive> SelectDrives()
        {
            bool _flag = true;
            List<GalbeVan.Drive> _oDriveContollerList = new List<GalbeVan.Drive>();
            try
            {
                // Setting `Owner` keeps the dialog above the parent window and ties it to that
                // window.
                DriveSelectionWindow _oDC = new DriveSelectionWindow(this.drive.CommunicationSettings.DriveType)
                {
                    Owner = this.ParentWindow
                };

                bool? lShowDialog = _oDC.ShowDialog();
                if (!lShowDialog.HasValue)
                {
                    throw new Exception(StringPool.ReadString(33524));
                }
                if (lShowDialog.Value == _flag)
                {
                    // Return the selected DriveControllers
                    _oDriveContollerList = _oDC.SelectedDrives;
                }
            }
            catch (Exception _oEx)
            {
                // Only the message is carried over into the new exception, without a pooled
                // prefix.
                throw new Exception(_oEx.Message);
            }
            return _oDriveContollerList;
        }

        /// <summary>
        /// Checks only the direct children of the drive's root group and matches on `ItemID`. Items
        /// inside nested groups are not found by this scan. Both return values come from pooled
        /// constants compared with zero.
        /// </summary>
        private bool ContainsItem(GalbeVan.Item targetItem)
        {
            try
            {
                foreach (Element h in this.drive.RootGroup.Children)
                {
                    if (h is GalbeVan.Item)
                    {
                        if (((GalbeVan.Item)h).ItemID == targetItem.ItemID)
                            return ConstantPool.ReadInt32(28843) != 0;
                    }
                }
                return ConstantPool.ReadInt32(28847) != 0;
            }
            catch (Exception _oEx)
            {
                throw new Exception(StringPool.ReadString(84321) + _oEx.Message);
            }
        }

        /// <summary>
        /// Pushes a `ValueChange` onto `changeHistory` for each item that has a `PreviousValue`,
        /// then uploads the whole list. Items without a previous value are uploaded too but leave
        /// no history entry. A null list throws on `Count`, and nothing here wraps that exception.
        /// </summary>
        public void ApplyPreviousValues(List<GalbeVan.Item> sourceItems)
        {
            var _oWin = System.Windows.Application.Current.MainWindow;
            for (int i = ConstantPool.ReadInt32(28851); i < sourceItems.Count; i += ConstantPool.ReadInt32(28855))
            {
                if (sourceItems[i].PreviousValue != null)
                {
                    this.changeHistory.Push(new ValueChange(sourceItems[i], sourceItems[i].PreviousValue));
                }
            }

            this.UploadSelectedItems(sourceItems);

        }

        public void InitializeViewMode()
        {
            // The initial view mode is a pooled integer cast to `ViewMode`.
            this.currentViewMode = (ViewMode)ConstantPool.ReadInt32(28859);
        }

        public void SaveChanges()
        {
            try
            {
                // State is updated from the root only when `ComputeSyncEnabled` is true; otherwise
                // the call does nothing.
                if (this.ComputeSyncEnabled())
                {
                    this.UpdateStateFromRoot();
                }
            }
            catch (Exception _oEx)
            {
                throw new Exception(StringPool.ReadString(84386) + _oEx.Message);
            }
        }

        /// <summary>
        /// Sets `IsSelected` on the tree entry at a pooled index to a pooled flag. An index out of
        /// range, or an entry that is not a `FilterState`, throws, and that exception is wrapped.
        /// </summary>
        public void SelectTreeItem()
        {
            try
            {
                ((FilterState)this.itemTree.Items[ConstantPool.ReadInt32(28863)]).IsSelected = ConstantPool.ReadInt32(28867) != 0;
            }
            catch (Exception _oEx)
            {
                throw new Exception(StringPool.ReadString(84435) + _oEx.Message);
            }
        }

        /// <summary>
        /// Returns the first pooled flag when the whole file loads as XML, and the second on any
        /// exception, including a missing file, denied access or malformed content. With
        /// `XmlResolver` set to null, external references in the document are not fetched while it
        /// loads.
        /// </summary>
        public bool IsValidXmlFile(string fileName)
        {
            try
            {
                XmlDocument _oXmlDocument = new XmlDocument();
                _oXmlDocument.XmlResolver = null;
                _oXmlDocument.Load(fileName);
                return ConstantPool.ReadInt32(28871) != 0;
            }
            catch
            {
                return ConstantPool.ReadInt32(28875) != 0;
            }
        }
    }
}
