/*
 * Builds and runs a drive's parameter table. It recreates the grid columns from the configured
 * visible-column options, writes widths the user has resized back to those options, and flattens
 * nested item groups into item lists. It also handles drag and drop inside the list: a left-button
 * press arms a drag, a mouse move over a selected row starts it, and a drop either imports a
 * stream or reorders the dragged items in the drive's root group. The selection, commit and reset
 * handlers act only when the event's drive is this window's drive, and they share the view-mode
 * and pending-reset flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalbeVan;

namespace App.Drives
{
    public partial class MainWindow4
    {
        private void RebuildColumns(ListView lstView)
        {
            // Locks on the view instance so that two rebuilds of the same view cannot interleave.
            // Clearing first leaves exactly the options that NextVisibleColumn yields, in the
            // order it yields them.
            lock (lstView.View)
            {
                GridView gridview = (GridView)lstView.View;
                gridview.Columns.Clear();

                DCT.Settings.ColumnOption op = null;
                // NextVisibleColumn works as an iterator: each true return hands back the next
                // option through op, and false ends the loop.
                while (AppSettings.AppConfig.ParameterAndValueOptions.NextVisibleColumn(out op))
                {
                    AutoResizeColumn gvc1 = new AutoResizeColumn();
                    // The column name is the option name's text, and ApplyColumnWidth later uses
                    // it to find the matching option.
                    gvc1.Name = op.Name.ToString();
                    // Known column names get a localized header; any other name, such as Unit,
                    // falls through to its raw text.
                    if (op.Name == RendaNia.ColumnName.Value)
                        gvc1.Header = localizer.LookupText("Value");
                    else if (op.Name == RendaNia.ColumnName.Min)
                        gvc1.Header = localizer.LookupText("Min");
                    else if (op.Name == RendaNia.ColumnName.Max)
                        gvc1.Header = localizer.LookupText("Max");
                    else if (op.Name == RendaNia.ColumnName.Factor)
                        gvc1.Header = localizer.LookupText("Factor");
                    else if (op.Name == RendaNia.ColumnName.DeWeiIndex)
                        gvc1.Header = localizer.LookupText("DeWeiIndex");
                    else if (op.Name == RendaNia.ColumnName.StarPoint)
                        gvc1.Header = localizer.LookupText("StarPoint");
                    else if (op.Name == RendaNia.ColumnName.Default)
                        gvc1.Header = localizer.LookupText("Default");
                    else if (op.Name == RendaNia.ColumnName.FactoryDefault)
                        gvc1.Header = localizer.LookupText("FactoryDefault");
                    else if (op.Name == RendaNia.ColumnName.PreInitialValue)
                        gvc1.Header = localizer.LookupText("PreInitialValue");
                    else if (op.Name == RendaNia.ColumnName.InitialValue)
                        gvc1.Header = localizer.LookupText("InitialValue");
                    else
                        gvc1.Header = op.Name.ToString();

                    // A NaN width means automatic sizing, which the branches below test for.
                    gvc1.Width = op.Width;

                    // The Value column gets a cell template instead of DisplayMemberBinding,
                    // because WPF ignores CellTemplate on a column that has DisplayMemberBinding
                    // set.
                    if (op.Name == RendaNia.ColumnName.Value)
                    {
                        // Bind the numeric Width, the format text, and the read-only flag
                        FrameworkElementFactory fef = new FrameworkElementFactory(typeof(DriveCommands));

                        // The Width binding uses the column itself as its source, so the cell
                        // control follows the column as it is resized. The other two bindings have
                        // no source and resolve against the row's data context.
                        fef.SetBinding(WidthProperty, new System.Windows.Data.Binding("Width") { Source = gvc1 });
                        fef.SetBinding(DriveCommands.FormatTextProperty, new System.Windows.Data.Binding("FormatText"));
                        fef.SetBinding(DriveCommands.IsColumnReadOnlyProperty, new System.Windows.Data.Binding("IsColumnReadOnly"));

                        DataTemplate dt = new DataTemplate();
                        dt.VisualTree = fef;

                        gvc1.CellTemplate = dt;
                    }
                    else if (op.Name == RendaNia.ColumnName.Factor
                        || op.Name == RendaNia.ColumnName.Min
                        || op.Name == RendaNia.ColumnName.Max
                        || op.Name == RendaNia.ColumnName.DeWeiIndex
                        || op.Name == RendaNia.ColumnName.StarPoint
                        || op.Name == RendaNia.ColumnName.Unit
                        || op.Name == RendaNia.ColumnName.PreInitialValue
                        || op.Name == RendaNia.ColumnName.InitialValue)
                    {
                        gvc1.DisplayMemberBinding = new System.Windows.Data.Binding(op.Name.ToString());
            
                        // Only a column with an explicit width, for example 80, is set to
                        // auto-resize when the items change; a NaN width turns that off.
                        if (double.IsNaN(gvc1.Width))
                            gvc1.ShouldAutoResizeOnCollectionChange = false;
                        else
                            gvc1.ShouldAutoResizeOnCollectionChange = true;
                    }
                    else
                    {
                        gvc1.DisplayMemberBinding = new System.Windows.Data.Binding(op.Name.ToString());
                        // Any remaining column, such as the name column, never auto-resizes on
                        // collection changes.
                        gvc1.ShouldAutoResizeOnCollectionChange = false;                       
                    }
                    gridview.Columns.Add(gvc1);
                }
            }
        }


        /// <summary>
        /// Walks the tree depth first, so items of a nested group are appended before that group's
        /// later siblings, and every call shares the same list through ref. Visible items are
        /// always added. Hidden items are added only when isHideInvisible is true, so true collects
        /// every item and false only the visible ones.
        /// </summary>
        private void CollectItems(ItemGroup groupToCheck, ref List<Item> itemList, bool isHideInvisible)
        {
            foreach (Element m in groupToCheck.Children)
            {
                if (m is ItemGroup)
                {
                    CollectItems((ItemGroup)m, ref itemList, isHideInvisible);
                }
                if (m is Item)
                    if (m.Visible)
                    {
                        itemList.Add((Item)m);
                        // The continue stops a visible item from reaching the second check and
                        // being added twice.
                        continue;
                    }

                if (m is Item)
                    if (isHideInvisible == true)
                        itemList.Add((Item)m);
            }
        }


        /// <summary>
        /// Same depth-first walk, but it keeps only writable items. Among those, a hidden item is
        /// still collected if it reports a change.
        /// </summary>
        private void CollectVisibleItems(ItemGroup groupToCheck, ref List<Item> itemList)
        {
            foreach (Element m in groupToCheck.Children)
            {
                if (m is ItemGroup)
                {
                    CollectVisibleItems((ItemGroup)m, ref itemList);
                }
                if (m is Item)
                    if (((Item)m).IsWritable())
                    {
                        if (m.Visible || m.IsChanged())
                            itemList.Add((Item)m);
                    }
            }
        }


        /// <summary>
        /// Does nothing when the column is not present. Otherwise it copies the user-resized width
        /// into the first option whose name text equals the column name, so the next rebuild
        /// restores it.
        /// </summary>
        private void ApplyColumnWidth(AutoResizeColumn s)
        {
            if (this.ColumnExists(s))
                foreach (DCT.Settings.ColumnOption op in AppSettings.AppConfig.ParameterAndValueOptions.TableColumns)
                {
                    if (op.Name.ToString() == s.Name)
                    {
                        op.Width = s.Width;
                        break;
                    }
                }
        }


        /// <summary>
        /// Builds a new list on each read, keeping only ParameterCell rows that are not
        /// EmptyParameterCell placeholders. It returns null when the list or its items are missing,
        /// and an empty list when no row qualifies.
        /// </summary>
        public IList<ParameterCell> ListViewItems
        {
            get
            {
                if (this.ItemList == null || this.ItemList.Items == null)
                    return null;
            
                List<ParameterCell> items = new List<ParameterCell>();

                for (int i = 0; i < this.ItemList.Items.Count; i += 1)
                {
                    ParameterCell item = this.ItemList.Items[i] as ParameterCell;
                    if (item != null)
                    {
                        if (!(item is EmptyParameterCell))
                        {
                            items.Add(item);
                        }
                    }
                }

                return items;
            }
        }


        private IList<ParameterCell> SelectedListViewItems
        {
            get
            {
                if (ItemList != null)
                {
                    if (ItemList.SelectedItems != null)
                    {
                        // Uses the same filter as ListViewItems. ToList takes a snapshot, so later
                        // selection changes do not alter the returned list.
                        return ItemList.SelectedItems.OfType<ParameterCell>().Where(m => !(m is EmptyParameterCell)).ToList();
                    }
                }

                return null;
            }
        }


        //From here all is settings for draging options...
        private void listParam_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Arms a drag. listParam_MouseMove starts one only while this flag is set, and
            // button-up or any move attempt clears it.
            this.isDragArmed = true;
            //check for ctr or shift to multiselect 
            if ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) > 0 || (Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) > 0)
            {
                // With left Ctrl or left Shift held, the event stays unhandled so the ListView can
                // apply its own multi-select.
                e.Handled = false;
            }
        }


        private void listParam_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.isDragArmed = false;
        }


        private void listParam_PreviewDrop(object sender, DragEventArgs e)
        {
            // A stream payload comes from the export drag in non-list display modes, or from
            // outside. Stream is tried first, then MemoryStream.
            Stream droppedStream = e.Data.GetData(typeof(Stream)) as Stream;
            if (droppedStream == null)
                droppedStream = e.Data.GetData(typeof(MemoryStream)) as Stream;

            if (droppedStream != null)
                ImportFromStream(droppedStream);

            // Get the item to be moved from dragdrop
            List<ParameterCell> listParamPreviewItem = e.Data.GetData(typeof(List<ParameterCell>)) as List<ParameterCell>;

            if (listParamPreviewItem != null)
            {
                // Retrieve index of the item at the mouse position
                int index = this.FindItemIndex(new ElementPointProvider(e.GetPosition));
                // A drop that lands on no row returns before e.Handled is set, so nothing is
                // moved.
                if (index == -1)
                    return;

                // Items are reordered only when the first dragged cell belongs to this list, which
                // means the drag started here.
                if (this.ItemList.Items.Contains(listParamPreviewItem[0]))
                {
                    foreach (ParameterCell item in listParamPreviewItem)
                    {
                        // Each item is removed and then inserted at the running index, so the
                        // dragged items stay in their relative order. The index is clamped because
                        // removal can shrink the list: with 5 children, a drop at 5 and a dragged
                        // item from position 0 leave 4 children, so the insert goes at 4, the end.
                        bool rslt = drive.RootGroup.Children.Remove(item.Item);
                        if (index > drive.RootGroup.Children.Count)
                            index = drive.RootGroup.Children.Count;

                        drive.RootGroup.Children.Insert(index, item.Item);
                        index++;
                    }
                }


                // After the reorder, the first tree entry is cast to FilterState and told to
                // update its UI elements; any other type there makes the cast throw.
                if (itemTree.Items.Count > 0)
                {
                    ((FilterState)itemTree.Items[0]).UpdateUIElementsControlls();
                }

                // Select the items
                foreach (ParameterCell item1 in ListViewItems.Where(item1 => listParamPreviewItem.Contains(item1)))
                {
                    this.ItemList.SelectedItem = item1;
                }
            }

            e.Handled = true;
        }


        // Method to start a DragDrop
        private void listParam_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Moves are ignored unless a left-button press armed the drag.
                if (!this.isDragArmed)
                    return;

                // Get the drag start location
                int index = this.FindItemIndex(new ElementPointProvider(e.GetPosition));
                if (index == -1)
                    return;

                // Get the item being dragged
                IList<ParameterCell> items = this.SelectedListViewItems;
                if ((items == null) || (items.Count == 0))
                    return;
                ParameterCell draggedItem = (ItemList.Items[index]) as ParameterCell;

                // Check if the dragged item is an item inside the source listView as opposed
                // to some data row. This allows transfer of arbitrary data and not only *the* item
                // in the list
                if (draggedItem == null || !items.Contains(draggedItem))
                {
                    return;
                }

                // In list view mode the payload is the selected-cell list, which DragOver and
                // PreviewDrop treat as a move. In other modes it is an exported stream, which
                // PreviewDrop imports. DoDragDrop blocks until the drop finishes, so the using
                // block disposes the stream only after that.
                if (this.displayMode == DisplayMode.ParameterAndValueListView)
                {
                    // Initialize the drag & drop operation
                    try
                    {
                        DragDrop.DoDragDrop(this, items, DragDropEffects.Move);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Initialize the drag & drop operation
                    try
                    {
                        using (Stream sourceStream = ExportSelectedItems())
                        {
                            DragDrop.DoDragDrop(this, sourceStream, DragDropEffects.Move);
                        }
                    }
                    catch
                    {
                    }
                }

                e.Handled = true;
                this.isDragArmed = false;
            }
            catch (Exception ex)
            {
                // Failures outside DoDragDrop are logged against this drive's name.
                ErrorLog.Log(new LogEntry(TextHelper.PrefixText("Failed moving parameter!") + TextHelper.FormatMessage(ex.Message), drive.DriveName, LogEntry.LogSeverity.Error));
            }
            finally
            {
                // Disarms on every path, including the early returns, so one press starts at most
                // one drag.
                this.isDragArmed = false;
            }
        }

        private void listParam_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                // Link is the default. A cell list shows Move and a string shows Link; other data
                // keeps Link but leaves the event unhandled.
                e.Effects = DragDropEffects.Link;
                object _DraggableItem = e.Data.GetData(typeof(List<ParameterCell>)) ?? e.Data.GetData(typeof(string));

                if (_DraggableItem is List<ParameterCell>)
                {
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;
                }
                else if (_DraggableItem is string)
                {
                    e.Effects = DragDropEffects.Link;
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }


        private void m_commTimeoutTimer_Tick(Object sender, EventArgs e)
        {
            // Each tick adds one to the counter, and nothing here resets it.
            this.commTimeoutTicks += 1;
        }


        private void OnDriveSelected(Drive targetDrive)
        {
            if (this.drive != targetDrive)
                return;

            // Focuses the list, then the container of the selected row. ContainerFromItem gives
            // null when nothing is selected or the row has no generated container. The Focus
            // results are not used.
            bool componentFocused = this.ItemList.Focus();


            ListViewItem lviComp = this.ItemList.ItemContainerGenerator.ContainerFromItem(this.ItemList.SelectedItem) as ListViewItem;

            if (lviComp != null)
            {
                bool componentLVIFocussed = lviComp.Focus();
            }


            // A pending reset is consumed once: the flag is cleared and the view returns to View
            // mode.
            if (this.isPendingReset == false)
                return;

            this.isPendingReset = false;

            this.currentViewMode = ViewMode.View;
        }


        private void OnDriveCommitted(Drive targetDrive)
        {
            if (targetDrive != this.drive)
                return;

            // Commits only when exactly one item is selected. Its previous value, if any, is
            // pushed onto the change history before the upload.
            if (this.GetSelectedItems().Count != 1)
                return;

            if (this.GetSelectedItems()[0].PreviousValue != null)
            {
                changeHistory.Push(new ValueChange(this.GetSelectedItems()[0], this.GetSelectedItems()[0].PreviousValue));
            }

            UploadSelectedItems(this.GetSelectedItems());

            // Afterwards, focus moves to the window itself.
            FocusManager.SetFocusedElement(this, this);
        }


        /// <summary>
        /// Reads the rendered width of the column named Value, leaving NaN when there is none.
        /// Every column must be an AutoResizeColumn, as RebuildColumns creates, or the foreach cast
        /// throws.
        /// </summary>
        private void GetNameColumnWidth(out double result)
        {
            result = double.NaN;

            foreach (AutoResizeColumn column in ((GridView)ItemList.View).Columns)
            {
                if (column.Name.Equals("Value"))
                {
                    result = column.ActualWidth;
                    break;
                }
            }
        }


        private void SetNameColumnWidth(double width)
        {

            foreach (AutoResizeColumn column in ((GridView)ItemList.View).Columns)
            {
                if (column.Name.Equals("Value"))
                {
                    // This only widens the column: at width 100, a value of 80 leaves it unchanged
                    // and 120 sets it to 120. A column at NaN takes any value.
                    if (width > column.Width || double.IsNaN(column.Width))
                        column.Width = width;

                    break;
                }
            }
        }


        private void ResetFocusState(Drive targetDrive)
        {
            if (this.drive != targetDrive)
                return;

            // Acts only in Edit mode. It clears the pending-reset flag, so OnDriveSelected does
            // not switch the mode again.
            if (this.currentViewMode == ViewMode.Edit)
            {
                this.isPendingReset = false;
                this.currentViewMode = ViewMode.View;
            }
        }
    }
}
