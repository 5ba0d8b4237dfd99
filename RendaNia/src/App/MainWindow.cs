/*
 * Shows a dialog with a list of failure rows bound to ResultsList, an optional message and an OK
 * button. Both constructors create an empty FailureRows collection and bind it before returning,
 * so callers fill FailureRowsData afterwards and the list follows the observable collection.
 * Clicking a column header sorts the list by the matching row property, and OK closes the dialog
 * with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// Interaction logic for JobRestartStartInspectionOpID_UIComponents_Dlg.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private RendaNia.UIComponents.FailureRows _failureRowsCache;

        #region -- public ctors --

        /// <summary>
        /// Keeps the captions defined in the markup.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.FailureRowsData = new RendaNia.UIComponents.FailureRows();
            BindFailureRows();
        }

        public MainWindow(string dlgCaption, string dlgLblText,
            string lvColHeaderCaption1, string lvColHeaderCaption2,string lvColHeaderCaption3,
            string btnCaption)
        {
            InitializeComponent();
            this.Title = dlgCaption;
            if (string.IsNullOrEmpty(dlgLblText) == false)
            {
                this.MessageText.Text = dlgLblText;
            }
            else
            {
                // A null or empty label collapses the text block so it takes no space in the
                // layout.
                this.MessageText.Visibility = Visibility.Collapsed;
            }
            this.IdColumn.Header = lvColHeaderCaption1;
            this.NameColumn.Header = lvColHeaderCaption2;
            this.ResultColumn.Header = lvColHeaderCaption3;
            OkButton.Content = btnCaption;
            this.FailureRowsData = new RendaNia.UIComponents.FailureRows();
            BindFailureRows();
        }

        #endregion

        #region -- private methods --


        private void BindFailureRows()
        {
            // ItemsSource is set only here, so assigning a new collection to FailureRowsData later
            // does not rebind the list.
            this.ResultsList.ItemsSource = this.FailureRowsData;
        }

       

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and returns true
            // to the caller.
            this.DialogResult = new bool?(true);
        }

        /// <summary>
        /// ListView caption header events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listView_Click(object sender, RoutedEventArgs e)
        {

            // Any exception while sorting is swallowed, so a header click never passes an error
            // on.
            try
            {
                GridViewColumnHeader columnHeader = e.OriginalSource as GridViewColumnHeader;
                // Clicks bubble up from inside the list, so any source other than a header, such
                // as a row, is ignored.
                if (columnHeader == null)
                {
                    return;
                }

                string boundProperty = null;

                if (columnHeader.Column == NameColumn)
                {
                    boundProperty = "Name";
                }
                else if (columnHeader.Column == IdColumn)
                {
                    boundProperty = "ID";
                }
                else if (columnHeader.Column == ResultColumn)
                {
                    // The result column sorts by the Failed flag, not by the Result text.
                    boundProperty = "Failed";
                }



                if (boundProperty != null)
                {
                    ListViewSorter.Sort(ResultsList, boundProperty);
                }
            }
            catch (Exception)
            { 

            }
        }
        #endregion

        #region -- public properties --
        public RendaNia.UIComponents.FailureRows FailureRowsData
        {
            get
            {
                return _failureRowsCache;
            }
            set
            {
                this._failureRowsCache = value;
            }
        }

        #endregion
    }
}
