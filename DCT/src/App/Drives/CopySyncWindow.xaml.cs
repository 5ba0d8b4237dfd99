using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Drives
{
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
    {
        /// <summary>
        /// Builds the whole view in code rather than from markup. A DockPanel holds the toolbar
        /// docked at the top, and the content grid, added last, fills the remaining space. The
        /// order of the Items.Add calls sets the left-to-right order of the toolbar controls. The
        /// grid's middle column is Auto-sized and holds a 5-pixel splitter, so dragging it resizes
        /// the tree column on the left against the list column on the right.
        /// </summary>
        private void InitializeComponent()
        {
            MainDockPanel = new DockPanel();

            MainToolBar = new ToolBar();
            DockPanel.SetDock(MainToolBar, Dock.Top);
            MainDockPanel.Children.Add(MainToolBar);

            ParametersButton = new Button();
            ToolBarButton2 = new Button();
            ShowParametersToggle = new ToggleButton();
            ShowValuesToggle = new ToggleButton();
            FilterToggle = new ToggleButton();
            GroupToggle = new ToggleButton();
            SortToggle = new ToggleButton();
            ExpandToggle = new ToggleButton();
            CollapseToggle = new ToggleButton();
            ActionButton1 = new Button();
            ActionButton2 = new Button();
            ActionButton3 = new Button();
            ActionButton4 = new Button();
            ActionButton5 = new Button();
            ActionButton6 = new Button();
            ActionButton7 = new Button();
            ActionButton8 = new Button();
            ActionButton9 = new Button();
            ActionButton10 = new Button();
            ActionButton11 = new Button();
            SearchTextBox = new TextBox();
            ActionButton12 = new Button();
            PreviewImage = new Image();

            MainToolBar.Items.Add(ParametersButton);
            MainToolBar.Items.Add(ToolBarButton2);
            MainToolBar.Items.Add(ShowParametersToggle);
            MainToolBar.Items.Add(ShowValuesToggle);
            MainToolBar.Items.Add(FilterToggle);
            MainToolBar.Items.Add(GroupToggle);
            MainToolBar.Items.Add(SortToggle);
            MainToolBar.Items.Add(ExpandToggle);
            MainToolBar.Items.Add(CollapseToggle);
            MainToolBar.Items.Add(ActionButton1);
            MainToolBar.Items.Add(ActionButton2);
            MainToolBar.Items.Add(ActionButton3);
            MainToolBar.Items.Add(ActionButton4);
            MainToolBar.Items.Add(ActionButton5);
            MainToolBar.Items.Add(ActionButton6);
            MainToolBar.Items.Add(ActionButton7);
            MainToolBar.Items.Add(ActionButton8);
            MainToolBar.Items.Add(ActionButton9);
            MainToolBar.Items.Add(ActionButton10);
            MainToolBar.Items.Add(ActionButton11);
            MainToolBar.Items.Add(SearchTextBox);
            MainToolBar.Items.Add(ActionButton12);
            MainToolBar.Items.Add(PreviewImage);

            ContentGrid = new Grid();
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition());
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition());

            itemTree = new TreeView();
            itemTree.SelectedItemChanged += treeParam_SelectedItemChanged;
            Grid.SetColumn(itemTree, 0);
            ContentGrid.Children.Add(itemTree);

            ContentSplitter = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetColumn(ContentSplitter, 1);
            ContentGrid.Children.Add(ContentSplitter);

            ItemList = new ListView();
            ItemList.KeyDown += listParam_KeyDown;
            ItemList.PreviewMouseLeftButtonDown += listParam_PreviewMouseLeftButtonDown;
            ItemList.MouseLeftButtonUp += listParam_MouseLeftButtonUp;
            ItemList.MouseMove += listParam_MouseMove;
            ItemList.DragOver += listParam_DragOver;
            ItemList.SelectionChanged += listParam_SelectionChanged;
            ItemList.ContextMenuOpening += listParam_ContextMenuOpening;
            ItemGridView = new GridView();
            ItemList.View = ItemGridView;
            Grid.SetColumn(ItemList, 2);
            ContentGrid.Children.Add(ItemList);

            MainDockPanel.Children.Add(ContentGrid);
            Content = MainDockPanel;
        }

        /// <summary>
        /// Each Execute method below forwards to a single helper, and its CanExecute partner
        /// returns that helper's availability check. None of these methods reads the parameter
        /// argument.
        /// </summary>
        private void ExecuteUploadTree(object parameter)
        {
            UpdateStateFromRoot();
        }

        private bool CanExecuteUploadTree(object parameter)
        {
            return CanSynchronize();
        }

        private void ExecuteReloadSelectedGroup(object parameter)
        {
            ApplyCommunicationState();
        }

        private bool CanExecuteReloadSelectedGroup(object parameter)
        {
            return CanDownload();
        }

        private void ExecuteDownloadAll(object parameter)
        {
            ShowDownloadDialog();
        }

        private bool CanExecuteDownloadAll(object parameter)
        {
            return EvaluateDeleteEnabled();
        }

        private void ExecuteDownloadSelected(object parameter)
        {
            LoadItemsSafely();
        }

        private bool CanExecuteDownloadSelected(object parameter)
        {
            return EvaluateCopyEnabled();
        }

        private void ExecuteUploadAll(object parameter)
        {
            ResetState();
        }

        private bool CanExecuteUploadAll(object parameter)
        {
            return EvaluateListSelection();
        }

        private void ExecuteUploadSelected(object parameter)
        {
            SetStateNone();
        }

        private bool CanExecuteUploadSelected(object parameter)
        {
            return EvaluateSelectionEnabled();
        }

        private void ExecuteUploadValues(object parameter)
        {
            StartValueUpload();
        }

        private bool CanExecuteUploadValues(object parameter)
        {
            return EvaluateRenameEnabled();
        }

        /// <summary>
        /// Both flags come from pooled integers, each counting as true when the stored value is
        /// nonzero, so which display mode is applied is set by the pool, not by this code.
        /// </summary>
        private void ExecuteShowParamValue(object parameter)
        {
            ApplyDisplayOptions(ConstantPool.ReadInt32(29051) != 0, ConstantPool.ReadInt32(29055) != 0);
        }

        /// <summary>
        /// Tests the current display state against two pooled flags, in the same way
        /// ExecuteShowParamValue builds its arguments.
        /// </summary>
        private bool CanExecuteShowParamValue(object parameter)
        {
            return IsDisplayStateMatch(ConstantPool.ReadInt32(29059) != 0, ConstantPool.ReadInt32(29063) != 0);
        }

        private void ExecuteShowParam(object parameter)
        {
            ApplyDisplayOptions(ConstantPool.ReadInt32(29067) != 0, ConstantPool.ReadInt32(29071) != 0);
        }

        private bool CanExecuteShowParam(object parameter)
        {
            return IsDisplayStateMatch(ConstantPool.ReadInt32(29075) != 0, ConstantPool.ReadInt32(29079) != 0);
        }

        private void ExecuteShowValue(object parameter)
        {
            ApplyDisplayOptions(ConstantPool.ReadInt32(29083) != 0, ConstantPool.ReadInt32(29087) != 0);
        }

        private bool CanExecuteShowValue(object parameter)
        {
            return IsDisplayStateMatch(ConstantPool.ReadInt32(29091) != 0, ConstantPool.ReadInt32(29095) != 0);
        }

        private void ExecuteGoOnline(object parameter)
        {
            ConfirmOnlineSwitch();
        }

        private bool CanExecuteGoOnline(object parameter)
        {
            return IsDriveAvailable();
        }

        private void ExecuteGoOffline(object parameter)
        {
            OnWindowLoaded();
        }

        private bool CanExecuteGoOffline(object parameter)
        {
            return IsDriveOnline();
        }

        private void ExecuteSyncTime(object parameter)
        {
            ConfirmAndResetDrive();
        }

        private bool CanExecuteSyncTime(object parameter)
        {
            return IsDriveReady();
        }

        private void CaptureSelection()
        {
            CaptureSelectedItems();
        }

        /// <summary>
        /// Precondition: cell and cell.Item must be non-null, since both are dereferenced without a
        /// check.
        /// </summary>
        private static bool IsWritableCell(ParameterCell cell)
        {
            return cell.Item.IsWritable();
        }

        private static GalbeVan.Item GetCellItem(ParameterCell cell)
        {
            return cell.Item;
        }

        /// <summary>
        /// The type test becomes 1 or 0 and is compared with a pooled integer. If that integer is
        /// 1, the method is true for EmptyParameterCell. If it is 0, it is true for every other
        /// cell. Any other value makes the method always return false.
        /// </summary>
        private static bool CompareEmptyCell(ParameterCell cell)
        {
            return (cell is EmptyParameterCell ? 1 : 0) == ConstantPool.ReadInt32(29099);
        }

        /// <summary>
        /// A null cell is not dereferenced; the pooled flag decides the result instead.
        /// </summary>
        private static bool CheckCellItem(ParameterCell cell)
        {
            if (cell != null)
            {
                // True when whether Item is null (as 1 or 0) equals the pooled integer.
                return (cell.Item == null ? 1 : 0) == ConstantPool.ReadInt32(29103);
            }
            return ConstantPool.ReadInt32(29107) != 0;
        }

        private static bool IsWritableParameterCell(ParameterCell cell)
        {
            return cell.Item.IsWritable();
        }

        /// <summary>
        /// Anything that is not a GroupNode, null included, returns the pooled flag rather than a
        /// selection state.
        /// </summary>
        private static bool IsSelectedGroup(object item)
        {
            if (item is GroupNode)
            {
                return ((GroupNode)item).IsSelected;
            }
            return ConstantPool.ReadInt32(29111) != 0;
        }

        /// <summary>
        /// Bundles an item with its DownloadBuffer and a by-ID flag. All three properties stay
        /// settable after construction.
        /// </summary>
        private class ItemState
        {
            public ItemState(GalbeVan.Item item, DownloadBuffer itemsList, bool dlById)
            {
                Item = item;
                ItemsList = itemsList;
                DLByID = dlById;
            }

            public GalbeVan.Item Item { get; set; }

            public DownloadBuffer ItemsList { get; set; }

            public bool DLByID { get; set; }
        }

        public partial class DateTimeRecord
        {
            /// <summary>
            /// Starts out filled from the local clock through SetCurrentTime.
            /// </summary>
            public DateTimeRecord()
            {
                SetCurrentTime();
            }

            /// <summary>
            /// Decodes eight 16-bit fields from a byte array, each built from one low byte and one
            /// shifted high byte. The byte positions and shift amounts come from the pool. The
            /// array must cover every index read, or an IndexOutOfRangeException is thrown.
            /// </summary>
            public DateTimeRecord(byte[] data)
            {
                Second = ReadShort(data, 29319, 29323, 29327);
                Minute = ReadShort(data, 29331, 29335, 29339);
                Hour = ReadShort(data, 29343, 29347, 29351);
                Day = ReadShort(data, 29355, 29359, 29363);
                Month = ReadShort(data, 29367, 29371, 29375);
                Year = ReadShort(data, 29379, 29383, 29387);
                WeekDay = ReadShort(data, 29391, 29395, 29399);
                DayLightSaving = ReadShort(data, 29403, 29407, 29411);
            }

            /// <summary>
            /// Worked example with made-up inputs: a low byte of 10, a high byte of 2 and a shift
            /// of 8 give 10 + 512 = 522. The shifted value is first cast to short and then the sum
            /// is cast again, so results above 32767 wrap to negative numbers, because default
            /// unchecked arithmetic truncates.
            /// </summary>
            private static short ReadShort(byte[] data, int lowCode, int highCode, int shiftCode)
            {
                short low = data[ConstantPool.ReadInt32(lowCode)];
                return (short)(low + (short)(data[ConstantPool.ReadInt32(highCode)] << ConstantPool.ReadInt32(shiftCode)));
            }

            public short Second { get; set; }

            public short Minute { get; set; }

            public short Hour { get; set; }

            public short Day { get; set; }

            public short Month { get; set; }

            public short Year { get; set; }

            public short WeekDay { get; set; }

            public short DayLightSaving { get; set; }

            /// <summary>
            /// Uses local time from DateTime.Now. Every component fits in a short; for example,
            /// Year 2024 stays 2024.
            /// </summary>
            public void SetCurrentTime()
            {
                DateTime now = DateTime.Now;
                Second = (short)now.Second;
                Minute = (short)now.Minute;
                Hour = (short)now.Hour;
                Day = (short)now.Day;
                Month = (short)now.Month;
                Year = (short)now.Year;
                // DayOfWeek counts Sunday as 0 through Saturday as 6. That value goes through byte
                // and is then widened back to short.
                WeekDay = (byte)(int)now.DayOfWeek;
                // The daylight-saving field is taken from the pool, not from the clock, so it does
                // not follow the actual local time.
                DayLightSaving = (short)ConstantPool.ReadInt32(29215);
            }
        }
    }
}
