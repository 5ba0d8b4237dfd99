/*
 * A modal dialog that shows the names of unsaved items and records whether the user chose to save,
 * discard or cancel. Callers fill the list through AddUnsavedItem or the UnsavedItems setter
 * before the window loads, because Window_Loaded copies it into itemsBox. The Yes and No handlers
 * set DialogResult, and DoNotSaveItems tells an explicit No apart from other ways of closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for UnsavedChangesWindow.xaml
    /// </summary>
    public partial class UnsavedChangesWindow : Window
    {
        private List<string> _unsavedItems;
        private bool _doNotSaveItems;

        public UnsavedChangesWindow()
        {
            this.InitializeComponent();
            _unsavedItems = new List<string>();

            // Captions are looked up once here, so later changes to the catalog do not reach an
            // open window.
            WindowName(AppSettings.MessageCatalog);
        }

        /// <summary>
        /// This method sets the window title, the message and the button captions to their translations.
        /// </summary>
        /// <param name="mngr"></param>
        private void WindowName(LocalizationManager mngr)
        {
            this.Title = mngr.LookupText(TranslationKeys.WinName);
             this.messageBlock.Text = mngr.LookupText(TranslationKeys.ToolBarLabel);
            this.yesButton.Content = mngr.LookupText(TranslationKeys.YesButton);
            this.noButton.Content = mngr.LookupText(TranslationKeys.NoButton);
            this.cancelButton.Content = mngr.LookupText(TranslationKeys.CancelButton);
        }

        public void AddUnsavedItem(string str)
        {
            try
            {
                // Duplicates are kept, and each entry becomes its own line in the dialog.
                _unsavedItems.Add(str);
            }
            catch(Exception ex)
            {
                throw new Exception("UnsavedItemsWin, populateUnsavedItems. " + ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (string item in _unsavedItems)
            {
                // Each item is followed by a newline, so items "a" and "b" give "a", newline, "b",
                // newline, with a trailing newline.
                itemsBox.Text += item;
                itemsBox.Text += System.Environment.NewLine;
            }
        }


        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A cancel or a window close also leaves DialogResult false, so only this flag
                // marks an explicit No.
                _doNotSaveItems = true;
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public bool DoNotSaveItems 
        { 
            get
            {
                return _doNotSaveItems;
            } 
        }

        public List<string> UnsavedItems 
        { 
            get
            {
                return _unsavedItems;
            }
            set
            {
                // A list set after the window has loaded is not shown, and setting null makes
                // Window_Loaded throw.
                _unsavedItems = value;
            }
        }
    }
}
