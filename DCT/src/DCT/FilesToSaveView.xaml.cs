using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DCT
{
    /// <summary>
    /// Interaction logic for FilesToSaveView.xaml
    /// </summary>
    public partial class FilesToSaveView : Window
    {
        #region Member Variables

        private List<string> m_items;
        private bool m_doNotSaveItems;

        #endregion

        #region Constructors 

        /// <summary>
        /// Cancel has no handler: IsCancel closes the dialog with DialogResult false and leaves
        /// DoNotSaveItems false, which aborts the save.
        /// </summary>
        public FilesToSaveView()
        {
            this.InitializeComponent();

            m_items = new List<string>();

            // Labels are set once here, so a change to App.Language while the dialog is open is
            // not reflected in its texts.
            SetLanguageData(App.Language);
        }

        #endregion


        private void SetLanguageData(LanguageManager languageManager)
        {
            this.Title = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0273");
            SaveChangesTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0274");
            YesButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0275");
            NoButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0276");
            CancelButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0147");
        }

        #region Methods

        #region Public Methods

        public void AddItem(string itemName)
        {
            try
            {
                m_items.Add(itemName);
            }
            catch (Exception e)
            {
                // Only the message is kept; the original exception and its stack trace are not
                // passed on.
                throw new Exception("Failed to add item. " + e.Message);
            }
        }

        #endregion

        #endregion
       

        #region Events

        #region Event Handlers

        /// <summary>
        /// The list is read only on load, so items must be added or UnsavedItems replaced before
        /// ShowDialog; later additions are not displayed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (string itemName in m_items)
            {
                this.ItemsTextBox.Text += itemName;
                this.ItemsTextBox.Text += System.Environment.NewLine;
            }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult on a modal window already closes it; the Close call after
                // it keeps the intent explicit.
                DialogResult = true;

                this.Close();

            }
            catch (Exception x)
            {
                throw new Exception(x.Message);
            }
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This flag separates No from Cancel: both leave DialogResult false, but only No
                // sets it, so callers must read DoNotSaveItems to tell whether to continue without
                // these items.
                m_doNotSaveItems = true;

                DialogResult = false;

                this.Close();

            }
            catch (Exception x)
            {
                throw new Exception(x.Message);
            }
        }
        #endregion

        #endregion


        #region Properties

        /// <summary>
        /// Gets a value indicating whether [do not save items].
        /// If true, some items may not be saved, but the items that should be saved will be saved.
        /// If false, then the save procedure will be aborted and no items will be saved in this
        /// save episode.
        /// </summary>
        /// <value><c>true</c> if [do not save items]; otherwise, <c>false</c>.</value>
        public bool DoNotSaveItems
        {
            get { return m_doNotSaveItems; }
        }

        /// <summary>
        /// Gets or sets the unsaved items.
        /// </summary>
        /// <value>The unsaved items.</value>
        public List<string> UnsavedItems
        {
            get { return m_items; }
            // Replacing the list drops items added earlier through AddItem.
            set { m_items = value; }
        }

        #endregion
    }
}
