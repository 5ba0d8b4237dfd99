/*
 * Handles the item tree and item list of the drive window. A tree selection change counts every
 * element under the selected root group, under a lock on that group, and decides whether to rebind
 * the list. Rebinding sets the list's ItemsSource, then attaches FilterItem, a sort order and a
 * column auto-resize handler to the default collection view. FilterItem checks the display options
 * first, then matches the search text against the configured columns. LoadDriveFromStream and
 * SaveRootGroup read or re-apply the drive's root group and rethrow any failure as a plain
 * Exception.
 */
#pragma warning disable 1591

namespace App.Drives {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Baml2006;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    public partial class MainWindow4 : App.Drives.LiveUserControlBase, IStreamHolder, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// When the list is empty, returns a flag read from the constant pool; any non-empty list
        /// returns defaultResult unchanged. The list must not be null, because Count is read first.
        /// </summary>
        private bool ResolveFailureResult(bool defaultResult, System.Collections.Generic.List<RendaNia.UIComponents.FailureRow> 
        failureRows) {
            if ((failureRows.Count == 0)) {
                return (ConstantPool.ReadInt32(27467) != 0);
            }
            return defaultResult;
        }
        
        /// <summary>
        /// Stops at the first row whose Failed is set and returns one pooled flag; if no row has
        /// failed, or the list is empty, it returns a second pooled flag.
        /// </summary>
        private bool HasFailedRow(System.Collections.Generic.List<RendaNia.UIComponents.FailureRow> failureRows) {
            foreach (RendaNia.UIComponents.FailureRow row in failureRows) {
                if (row.Failed) {
                    return (ConstantPool.ReadInt32(27471) != 0);
                }
            }
            return (ConstantPool.ReadInt32(27475) != 0);
        }
        
        private void ClearTreeItems() {
            this.itemTree.Items.Clear();
        }

        /// <summary>
        /// Handled is set before the type check, so it is also set for a new value that is not a
        /// FilterState, which is then ignored.
        /// </summary>
        private void treeParam_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e) {
            FilterState selection = (e.NewValue as FilterState);
            e.Handled = (ConstantPool.ReadInt32(27479) != 0);
            if ((selection == null)) {
                return;
            }
            // reload starts from a pooled value and is changed only by the depth rule below.
            // Together with a change in item count, it decides whether the list is rebound.
            bool reload = ((byte)ConstantPool.ReadInt32(27483) != 0);
            if ((this.currentSelection != null)) {
                // Reselecting within the same root group advances selectionDepth by a pooled step;
                // once the depth reaches the pooled threshold, reload takes another pooled value.
                // Switching to a different root group resets the depth, and reload keeps its start
                // value.
                if ((this.currentSelection.RootGroup == selection.RootGroup)) {
                    if ((this.selectionDepth >= ConstantPool.ReadInt32(27487))) {
                        reload = ((byte)ConstantPool.ReadInt32(27491) != 0);
                    }
                    // The byte cast wraps the sum past 255, so with a step of one, a depth of 255
                    // becomes 0.
                    this.selectionDepth = ((byte)((this.selectionDepth 
                                + ConstantPool.ReadInt32(27495))));
                } 
                else {
                    this.selectionDepth = ((byte)(ConstantPool.ReadInt32(27499)));
                }
            }
            this.currentSelection = selection;
            // The count is a ushort that wraps past 65535, so two trees whose sizes differ by
            // exactly 65536 give the same count.
            ushort itemCount = ((ushort)(ConstantPool.ReadInt32(27503)));
            // The lock on the root group keeps the count from interleaving with any other code
            // that locks the same group object.
            lock (selection.RootGroup) {
                this.CountItemsRecursive(selection.RootGroup, ref itemCount);
            }
            // The view mode changes only for a root group not yet loaded from the drive, and only
            // when reload is set, the drive is online, auto-load is enabled and the current mode
            // is the default or a pooled mode.
            if ((this.currentSelection.RootGroup.GroupLoadedFromDrive == false)) {
                if ((reload != false)) {
                    if (((drive.IsOnline 
                                && (this.autoLoadEnabled != false)) 
                                && ((this.currentViewMode == default(MainWindow4.ViewMode)) 
                                || ((int)this.currentViewMode == ConstantPool.ReadInt32(27507))))) {
                        this.currentViewMode = ((MainWindow4.ViewMode)(ConstantPool.ReadInt32(27511)));
                    }
                }
            }
            // The list is rebound when reload is set or the tree size differs from the last
            // selection. lastItemCount is updated in both cases, so the next selection compares
            // against this one.
            if (((reload != false) 
                        || (itemCount != this.lastItemCount))) {
                this.BindItemsToList(selection);
            }
            this.lastItemCount = itemCount;
        }
        
        /// <summary>
        /// Walks the group depth-first: every child adds a pooled increment to count, and a child
        /// that is itself an ItemGroup is descended into before its next sibling. The loop's start
        /// index and step also come from the constant pool.
        /// </summary>
        private void CountItemsRecursive(GalbeVan.ItemGroup group, ref ushort 
        count) {
            for (int i = ((int)(ConstantPool.ReadInt32(27515))); (i < group.Children.Count); i = (i + ConstantPool.ReadInt32(27523))) {
                GalbeVan.Element child = group.Children[i];
                count = ((ushort)((count 
                            + ConstantPool.ReadInt32(27519))));
                if ((child is GalbeVan.ItemGroup)) {
                    this.CountItemsRecursive(((GalbeVan.ItemGroup)(child)), ref 
                                count);
                }
            }
        }

        /// <summary>
        /// Builds an ArchiveJob whose writer mode and target depend on the drive kind. It reads the
        /// stream into a root group and conversion tables through ref parameters, then installs
        /// both on the drive.
        /// </summary>
        private void LoadDriveFromStream(System.IO.Stream stream) {
            try {
                ArchiveJob loader = null;
                GalbeVan.ItemGroup rootGroup = null;
                GalbeVan.ConvPairTables convPairTables = null;
                string defaultName = string.Empty;
                GalbeVan.DriveProperties.DriveKind driveKind = drive.DriveProperties.Type;
                // Only for this drive kind is the drive name captured. It is later written into
                // the loaded root group as its DefaultName.
                if (((int)driveKind == ConstantPool.ReadInt32(27527))) {
                    loader = new ArchiveJob(((ArchiveJob.WriterMode)(ConstantPool.ReadInt32(27531))), drive.CommunicationSettings.Protocol, ((ArchiveJob.WriterTarget)(ConstantPool.ReadInt32(27535))), "");
                    defaultName = drive.DriveName;
                }
                else {
                    loader = new ArchiveJob(((ArchiveJob.WriterMode)(ConstantPool.ReadInt32(27539))), drive.CommunicationSettings.Protocol, ((ArchiveJob.WriterTarget)(ConstantPool.ReadInt32(27543))), "");
                }
                // Read fills rootGroup and convPairTables through ref; both start as null, and the
                // lines below use whatever Read leaves in them.
                loader.Read(stream, drive, ref rootGroup, ref convPairTables);
                if ((defaultName != string.Empty)) {
                    rootGroup.DefaultName = defaultName;
                }
                // The conversion tables are stored on the drive before ApplyRootGroup runs with
                // the new group.
                drive.ConvPairTableStorage = convPairTables;
                drive.ApplyRootGroup(rootGroup);
            }
            catch (System.Exception exception) {
                // Only the message is carried into the new exception; the caught exception is not
                // attached as InnerException, so its type and stack trace are not passed on.
                throw new System.Exception(exception.Message);
            }
        }
        
        /// <summary>
        /// Re-applies the drive's current root group to the drive itself. Any failure is rethrown
        /// with a pooled text placed in front of the original message.
        /// </summary>
        private void SaveRootGroup() {
            try {
                drive.ApplyRootGroup(drive.RootGroup);
            }
            catch (System.Exception exception) {
                throw new System.Exception((StringPool.ReadString(81977) 
                                + exception.Message));
            }
        }
        
        /// <summary>
        /// Runs while a grid column header's gripper is dragged. When the column's rendered width
        /// drops below a pooled minimum, its Width is set to another pooled value.
        /// </summary>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e) {
            System.Windows.Controls.Primitives.Thumb thumb = (e.OriginalSource as System.Windows.Controls.Primitives.Thumb);
            System.Windows.Controls.GridViewColumnHeader header = (thumb.TemplatedParent as System.Windows.Controls.GridViewColumnHeader);
            if ((header == null)) {
                return;
            }
            if ((header.Column.ActualWidth < ((double)(ConstantPool.ReadDouble(27547))))) {
                header.Column.Width = ((double)(ConstantPool.ReadDouble(27555)));
            }
        }
        
        /// <summary>
        /// Shows the wait cursor while rebinding. The cursor returns to the arrow only if every
        /// step completes.
        /// </summary>
        private void BindItemsToList(FilterState 
        selection) {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            // Binds ItemsSource to a pooled property path on the selection, so the list follows
            // that property of the new FilterState.
            System.Windows.Data.BindingExpressionBase bindingExpression = this.ItemList.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding(StringPool.ReadString(82052)) {
                        Source = selection,
                    });
            System.ComponentModel.ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(this.ItemList.ItemsSource);
            // Each call adds this handler to the default view again, so the view can carry several
            // subscriptions to CollectionChanged.
            view.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.CollectionChanged);
            // The filter is attached only when the view has none. Delegate.Combine with a null
            // first argument yields just the FilterItem delegate, so an existing filter is never
            // replaced.
            if ((view.Filter == null)) {
                view.Filter = ((System.Predicate<object>)(System.Delegate.Combine(view.Filter, new System.Predicate<object>(this.FilterItem))));
            }
            // A sort is added only for drive types other than a pooled one, and only when the view
            // has no sort yet, so a sort already set on the view is kept.
            if (((int)this.DriveType != ConstantPool.ReadInt32(27563))) {
                if ((view.SortDescriptions.Count == 0)) {
                    view.SortDescriptions.Add(new System.ComponentModel.SortDescription(StringPool.ReadString(82069), ((System.ComponentModel.ListSortDirection)(ConstantPool.ReadInt32(27567)))));
                }
            }
            // Refresh re-evaluates FilterItem and the sort for every item before the scroll and
            // selection below read ItemList.Items.
            view.Refresh();
            // Scrolling and preselection each happen only when their list is longer than a pooled
            // count, which guards the pooled index used to pick the item.
            if ((this.ItemList.Items.Count > ConstantPool.ReadInt32(27571))) {
                this.ItemList.ScrollIntoView(this.ItemList.Items[ConstantPool.ReadInt32(27575)]);
            }
            if ((this.ListViewItems.Count > ConstantPool.ReadInt32(27579))) {
                this.ItemList.SelectedItem = this.ListViewItems[ConstantPool.ReadInt32(27583)];
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Casts ItemList.View to GridView, so the list must use a GridView. Only AutoResizeColumn
        /// columns whose ShouldAutoResizeOnCollectionChange is set are resized.
        /// </summary>
        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) {
            foreach (System.Windows.Controls.GridViewColumn column in ((System.Windows.Controls.GridView)(this.ItemList.View)).Columns) {
                if ((column is AutoResizeColumn)) {
                    System.Windows.Controls.GridViewColumn resizeColumn = column;
                    if ((resizeColumn as AutoResizeColumn).ShouldAutoResizeOnCollectionChange) {
                        this.AutoResizeColumnWidth(resizeColumn);
                    }
                }
            }
        }

        private void AutoResizeColumnWidth(System.Windows.Controls.GridViewColumn column) {
            // An auto-sized column has a NaN Width. It is first fixed to its rendered width, so
            // the pooled value below is assigned over a concrete width.
            if (double.IsNaN(column.Width)) {
                column.Width = column.ActualWidth;
            }
            column.Width = ((double)(ConstantPool.ReadDouble(27587)));
        }
        
        /// <summary>
        /// Re-runs the filter and sort on the current default view. With no list or no ItemsSource,
        /// it only toggles the cursor.
        /// </summary>
        public void RefreshItemsView() {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            if ((this.ItemList != null)) {
                if ((this.ItemList.ItemsSource != null)) {
                    System.Windows.Data.CollectionViewSource.GetDefaultView(this.ItemList.ItemsSource).Refresh();
                }
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Decides in a fixed order: null and empty cells, then group nodes while filtering is on,
        /// then the ShowValues and ShowParameters options, then filtering disabled, then an empty
        /// search text. Each of these returns a pooled result before any search is done.
        /// </summary>
        private bool FilterItem(object item) {
            if (((item == null) 
                        || (item is EmptyParameterCell))) {
                return (ConstantPool.ReadInt32(27595) != 0);
            }
            if (((item is GroupNode) 
                        && (this.filterEnabled != false))) {
                return (ConstantPool.ReadInt32(27599) != 0);
            }
            // The cast yields null for items that are not ParameterCell; such items skip the
            // option checks and the column loop, so they return the result chosen by matches'
            // start value.
            ParameterCell cell = (item as ParameterCell);
            if ((cell != null)) {
                if ((cell.Item != null)) {
                    if (((this.displayOptions.ShowValues == false) 
                                && cell.Item.IsValue())) {
                        return (ConstantPool.ReadInt32(27603) != 0);
                    }
                    if (((this.displayOptions.ShowParameters == false) 
                                && cell.Item.IsParameter())) {
                        return (ConstantPool.ReadInt32(27607) != 0);
                    }
                }
            }
            if ((this.filterEnabled == false)) {
                return (ConstantPool.ReadInt32(27611) != 0);
            }
            // matches starts from a pooled value and is changed only when a searched column
            // contains the text; the last two returns map it to the final result.
            bool matches = ((byte)ConstantPool.ReadInt32(27615) != 0);
            string searchText = this.SearchFilter;
            if ((searchText == string.Empty)) {
                return (ConstantPool.ReadInt32(27619) != 0);
            }
            DCT.Settings.ColumnOption column = null;
            // NextColumn hands out the configured columns one at a time until it returns false.
            // The default column name searches ItemIndex, and pooled column numbers select
            // ItemName, formatted value, min, max, unit, formatted default and ItemID.
            while (((cell != null) 
                        && (cell.Item != null) 
                        && AppSettings.AppConfig.ParameterAndValueOptions.NextColumn(out column))) {
                if ((column.Name == default(RendaNia.ColumnName))) {
                    // Both sides are lowercased with the same culture, built from a pooled name,
                    // so the match ignores case: a search for "Mot" finds "Motor speed" because
                    // "motor speed" contains "mot".
                    if (cell.Item.ItemIndex.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27623) != 0))).Contains(searchText.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27627) != 0))))) {
                        matches = ((byte)ConstantPool.ReadInt32(27631) != 0);
                    }
                }
                else if (((int)column.Name == ConstantPool.ReadInt32(27635))) {
                    if (cell.Item.ItemName.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27639) != 0))).Contains(searchText.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27643) != 0))))) {
                        matches = ((byte)ConstantPool.ReadInt32(27647) != 0);
                    }
                }
                else if (((int)column.Name == ConstantPool.ReadInt32(27651))) {
                    if (cell.Item.ItemFormattedValue.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27655) != 0))).Contains(searchText.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27659) != 0))))) {
                        matches = ((byte)ConstantPool.ReadInt32(27663) != 0);
                    }
                }
                else if (((int)column.Name == ConstantPool.ReadInt32(27667))) {
                    if (cell.Item.ItemMin.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27671) != 0))).Contains(searchText.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27675) != 0))))) {
                        matches = ((byte)ConstantPool.ReadInt32(27679) != 0);
                    }
                }
                else if (((int)column.Name == ConstantPool.ReadInt32(27683))) {
                    if (cell.Item.ItemMax.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27687) != 0))).Contains(searchText.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27691) != 0))))) {
                        matches = ((byte)ConstantPool.ReadInt32(27695) != 0);
                    }
                }
                else if (((int)column.Name == ConstantPool.ReadInt32(27699))) {
                    if (cell.Item.ItemUnit.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27703) != 0))).Contains(searchText.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27707) != 0))))) {
                        matches = ((byte)ConstantPool.ReadInt32(27711) != 0);
                    }
                }
                else if (((int)column.Name == ConstantPool.ReadInt32(27715))) {
                    if (cell.Item.ItemFormattedDefault.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27719) != 0))).Contains(searchText.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27723) != 0))))) {
                        matches = ((byte)ConstantPool.ReadInt32(27727) != 0);
                    }
                }
                else if (((int)column.Name == ConstantPool.ReadInt32(27731))) {
                    // ItemID is turned into text with ToString, so a search for "12" also matches
                    // an ID of 120.
                    if (cell.Item.ItemID.ToString().ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27735) != 0))).Contains(searchText.ToLower(new System.Globalization.CultureInfo(StringPool.ReadString(23085), (ConstantPool.ReadInt32(27739) != 0))))) {
                        matches = ((byte)ConstantPool.ReadInt32(27743) != 0);
                    }
                }
            }
            if ((matches != false)) {
                return (ConstantPool.ReadInt32(27747) != 0);
            }
            return (ConstantPool.ReadInt32(27751) != 0);
        }
    }
}

#pragma warning restore 1591
