/*
 * Dialog for choosing which buttons of a toolbar stay visible. The constructor builds one entry
 * per Button whose ToolTip is an XmlNode, with each entry pre-checked when its button is currently
 * visible. Picking a toolbar name in the combo copies that toolbar's entries into the list bound
 * to ContentList. The copies are the same objects, so checking entries in the view edits them
 * directly. OK maps each entry's Selected to its element's Visibility for both toolbars and closes
 * with a true DialogResult. Nothing is applied to the toolbar before OK.
 */
using System;
using System.Windows;
using static DCT.Language;
using RendaNia;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Xml;

namespace DCT
{
    public partial class CustomizeWindow : Window
    {
        /// <summary>
        /// Raises no change notifications, so code that changes Selected refreshes the list view
        /// itself.
        /// </summary>
        public class ToolbarListItem
        {
            public ToolbarListItem(bool selected, string name, FrameworkElement element)
            {
                Selected = selected;
                Name = name;
                this.Element = element;
            }
            public bool Selected { get; set; }
            public string Name { get; set; }
            public FrameworkElement Element { get; private set; }

        }

        #region private members
        private LanguageManager m_languageManager;
        private ObservableCollection<ToolbarListItem> m_listItems;
        private ObservableCollection<ToolbarListItem> m_mainToolBarItems;
        private ObservableCollection<ToolbarListItem> m_operatingToolBarItems; 
        private string m_mainToolbarItemName = string.Empty;
        private string m_operatingToolbarItemName = string.Empty;
        private ToolBar m_MainToolbar;
        #endregion private members

        /// <summary>
        /// Window constructor.
        /// </summary>
        /// <param name="mainToolbar">Main toolbar whose items are customized</param>
        public CustomizeWindow(ToolBar mainToolbar)
        {
            // Must run first, because the following steps use the named controls from the markup.
            InitializeComponent();

            // Has to be stored before CreateItemLists, which reads its Items.
            m_MainToolbar = mainToolbar;

            // Set language manager.
            m_languageManager = App.Language;

            // Set icon.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            Icon = WPFTools.LoadIconFromFile(System.IO.Path.Combine(baseDir, @"Images\customize.png"));

            // Set language.
            SetLanguageBindings();

            m_mainToolBarItems = new ObservableCollection<ToolbarListItem>();
            m_operatingToolBarItems = new ObservableCollection<ToolbarListItem>();
            CreateItemLists();

            // Created before the combo selection below, so a selection change that reaches
            // SelectItems finds the list already in place.
            m_listItems = new ObservableCollection<ToolbarListItem>();
            ContentList.ItemsSource = m_listItems;

            Loaded += new RoutedEventHandler(CustomizeWindow_Loaded);

            // The name comes from SetLanguageBindings above, so that call has to come first.
            // SelectItems later matches this exact string.
            ToolbarCombo.Items.Add(m_mainToolbarItemName);
            ToolbarCombo.SelectedIndex = 0;
        }

        void CustomizeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            App.Help.UpdatePage(DCT.Help.HelpManager.HelpPages.Customize);
        }

        /// <summary>
        /// Sets all used strings.
        /// </summary>
        private void SetLanguageBindings()
        {
            // Get strings
            m_mainToolbarItemName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0027");
            m_operatingToolbarItemName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0028");
            this.Title = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0029");
            ToolbarTextBlock.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0144");
            ContentTextBlock.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0145");
            ((GridView)ContentList.View).Columns[1].Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0119");
            OK_button.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0146");
            Cancel_button.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0147");                
        }

        /// <summary>
        /// Sets all available items.
        /// </summary>
        private void CreateItemLists()
        {
            // Only Button items are offered. Any other toolbar content is left untouched by this
            // dialog.
            foreach (object element in m_MainToolbar.Items)
            {
                if (element is Button)
                {
                    // Assume button.
                    Button b = element as Button;

                    bool selected = false;
                    // A Collapsed or Hidden button starts out unchecked.
                    if (b.Visibility == Visibility.Visible)
                    {
                        selected = true;
                    }

                    // Add the element with info and button reference to the list. Need the reference when the custumization is applied.
                    if(b.ToolTip is XmlNode)
                    {
                        // The tooltip text becomes the displayed name, so buttons whose tooltip is
                        // not an XmlNode do not appear in the list.
                        string name = ((XmlNode)b.ToolTip).InnerText;
                        m_mainToolBarItems.Add(new ToolbarListItem(selected, name, b));
                    }         
                }
            }
        }

        /// <summary>
        /// Selects items based on active toolbar.
        /// </summary>
        /// <param name="toolbar"></param>
        private void SelectItems(string toolbar)
        {
            try
            {
                // Clears only the view's list; the per-toolbar lists keep their entries and
                // selections.
                m_listItems.Clear();

                ObservableCollection<ToolbarListItem> list;
                if (toolbar.Equals(m_mainToolbarItemName))
                {
                    list = m_mainToolBarItems;
                }
                else if (toolbar.Equals(m_operatingToolbarItemName))
                {
                    list = m_operatingToolBarItems;
                }
                else
                {
                    // Wrapped by the catch below into "Failed to select items into the view.
                    // Reason: Unidentified toolbar name detected."
                    throw new Exception("Unidentified toolbar name detected.");
                }

                // Add all items from the selected list.
                foreach (ToolbarListItem item in list)
                {
                    m_listItems.Add(item);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to select items into the view. Reason: " + e.Message);
            }
        }

        /// <summary>
        /// Updates values to the tables based on selections.
        /// </summary>
        private void UpdateValues(ObservableCollection<ToolbarListItem> list)
        {
            try
            {
                foreach (ToolbarListItem item in list)
                {
                    if (item.Selected)
                    {
                        item.Element.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Collapsed rather than Hidden, so an unchecked button takes no space on
                        // the toolbar.
                        item.Element.Visibility = Visibility.Collapsed;
                    }
                }                
            }
            catch (Exception e)
            {
                throw new Exception("Failed to update toolbar item value. Reason: " + e.Message);
            }
        }

        #region events

        private void ToolbarCombo_SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Take care that listbox is up to date with selected index.
                SelectItems(ToolbarCombo.SelectedItem.ToString());
            }
            catch (Exception ex)
            {
                // Rethrowing as a new Exception keeps only the message and drops the original type
                // and stack trace.
                throw new Exception(ex.Message);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Both lists are applied whichever toolbar is shown, so choices made under either
            // combo entry take effect.
            UpdateValues(m_mainToolBarItems);
            UpdateValues(m_operatingToolBarItems);

            DialogResult = true;
            Close();
        }

        private void SelectAllTableColumns(object sender, EventArgs e)
        {
            foreach (ToolbarListItem item in m_listItems)
            {
                item.Selected = true;
            }
            // Needed because ToolbarListItem does not notify the view when Selected changes.
            ContentList.Items.Refresh();
        }

        private void DeselectAllTableColumns(object sender, EventArgs e)
        {
            foreach (ToolbarListItem item in m_listItems)
            {
                item.Selected = false;
            }
            ContentList.Items.Refresh();
        }
        #endregion events
    }
}
