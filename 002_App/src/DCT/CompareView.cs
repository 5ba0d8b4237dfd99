using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GalbeVan;
using RendaNia.UIComponents;

namespace DCT
{
    /// <summary>
    /// A drive's view that compares its parameters with those of another open drive: a row per
    /// parameter with the value in each drive, optionally only the rows that differ.
    /// </summary>
    public class CompareView : LiveUserControlBase
    {
        private Drive m_drive;
        private Drive m_compareTo;
        private ComboBox m_drivesCombo = new ComboBox();
        private CheckBox m_differencesOnly = new CheckBox();
        private ListView m_list = new ListView();
        private ObservableCollection<CompareRow> m_rows = new ObservableCollection<CompareRow>();

        public CompareView(Drive drive, Drive compareTo)
            : base(drive)
        {
            m_drive = drive;
            m_compareTo = compareTo;

            StackPanel toolbar = new StackPanel();
            toolbar.Orientation = Orientation.Horizontal;
            m_drivesCombo.MinWidth = 150;
            m_drivesCombo.Margin = new Thickness(3);
            m_drivesCombo.SelectionChanged += new SelectionChangedEventHandler(drivesCombo_SelectionChanged);
            m_differencesOnly.Margin = new Thickness(3);
            m_differencesOnly.VerticalAlignment = VerticalAlignment.Center;
            m_differencesOnly.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_compare_0015");
            m_differencesOnly.Checked += (s, e) => RefreshFilter();
            m_differencesOnly.Unchecked += (s, e) => RefreshFilter();
            toolbar.Children.Add(m_drivesCombo);
            toolbar.Children.Add(m_differencesOnly);

            GridView gridView = new GridView();
            gridView.Columns.Add(NewColumn(App.Language.GetValueFromLanguageFileByID("lang_text_dct_parameter_0052"), "Name"));
            gridView.Columns.Add(NewColumn(m_drive.DriveName, "OldValue"));
            gridView.Columns.Add(NewColumn(string.Empty, "NewValue"));
            gridView.Columns.Add(NewColumn(App.Language.GetValueFromLanguageFileByID("lang_text_dct_compare_0015"), "StateText"));
            m_list.View = gridView;
            m_list.ItemsSource = m_rows;

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            panel.Children.Add(toolbar);
            panel.Children.Add(m_list);
            Content = panel;

            FillDrives();
        }

        private static GridViewColumn NewColumn(string header, string path)
        {
            GridViewColumn column = new GridViewColumn();
            column.Header = header;
            column.DisplayMemberBinding = new Binding(path);
            return column;
        }

        /// <summary>
        /// The other open drives; the one given to the constructor is selected, else the first.
        /// </summary>
        private void FillDrives()
        {
            m_drivesCombo.Items.Clear();

            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                foreach (Drive drive in mainWindow.DriveManager.Drives)
                {
                    if (drive != m_drive)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = drive.DriveName;
                        item.Tag = drive;
                        m_drivesCombo.Items.Add(item);
                        if (drive == m_compareTo || (m_compareTo == null && m_drivesCombo.Items.Count == 1))
                        {
                            m_drivesCombo.SelectedItem = item;
                        }
                    }
                }
            }

            if (m_drivesCombo.SelectedItem == null)
            {
                Compare();
            }
        }

        private void drivesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = m_drivesCombo.SelectedItem as ComboBoxItem;
            m_compareTo = item == null ? null : item.Tag as Drive;
            Compare();
        }

        /// <summary>
        /// Fills the rows again from both drives' values as they are now.
        /// </summary>
        public void Compare()
        {
            m_rows.Clear();

            if (m_compareTo != null)
            {
                foreach (CompareRow row in ParameterComparison.Compare(m_drive, m_compareTo,
                    App.Language.GetValueFromLanguageFileByID("lang_text_dct_compare_0013"),
                    App.Language.GetValueFromLanguageFileByID("lang_text_dct_compare_0012"),
                    string.Empty))
                {
                    m_rows.Add(row);
                }
            }

            GridView gridView = (GridView)m_list.View;
            gridView.Columns[2].Header = m_compareTo == null ? string.Empty : m_compareTo.DriveName;
            RefreshFilter();
        }

        private void RefreshFilter()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(m_rows);
            if (m_differencesOnly.IsChecked == true)
            {
                view.Filter = o => ((CompareRow)o).Differences;
            }
            else
            {
                view.Filter = null;
            }
        }

        #region LiveUserControlBase implementation

        public override bool IsClosingViewOK()
        {
            return true;
        }

        public override void CloseView()
        {
        }

        public override void ViewActivated()
        {
            if (this.IsAttached)
            {
                App.Help.UpdatePage(DCT.Help.HelpManager.HelpPages.Compare);
            }
        }

        /// <summary>
        /// The rows shown, a line each, the columns separated by tabs.
        /// </summary>
        public override void CopyViewToClipboard()
        {
            StringBuilder text = new StringBuilder();
            foreach (object o in CollectionViewSource.GetDefaultView(m_rows))
            {
                CompareRow row = (CompareRow)o;
                text.AppendLine(row.Name + "\t" + row.OldValue + "\t" + row.NewValue);
            }
            Clipboard.SetText(text.ToString());
        }

        public override bool CopyViewToClipboard_CanExecute()
        {
            return m_rows.Count > 0;
        }

        #endregion
    }
}
