/*
 * Keeps three editors for one value in a single WPF Grid: a bold read-only TextBlock, a TextBox
 * and a ComboBox, with only one shown at a time. CurrentControl holds which one shows, and its
 * setter raises change notifications. Style DataTriggers bound back to this object turn those
 * notifications into Visible or Collapsed. A click on the text block calls the subclass's
 * ChangeToEditingControl to open an editor, normally through ChangeControl. Return, a combo
 * selection or lost focus switch back to the text block, and all of these except Escape and the
 * text box's lost focus raise SaveValue with GetTextForSave. Subclasses supply the shown, edited
 * and saved text through the virtual getters.
 */
namespace RendaNia.UIComponents
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Documents;
    using System.ComponentModel;

    public abstract class MultiControlGrid : INotifyPropertyChanged
    {
        /// <summary>
        /// The upper-case members are aliases with the same values as TextBox and ComboBox, so
        /// either spelling selects the same editor.
        /// </summary>
        public enum SubControls { TextBlock, TextBox, ComboBox, TEXT_BOX = TextBox, TEXTBOX = TextBox, COMBOBOX = ComboBox };

        /// <summary>
        /// Set to true while the controls are built or swapped; the handlers check it and ignore
        /// the focus, key and selection events that the swap itself causes.
        /// </summary>
        [NonSerialized]
        protected bool m_initializing = false;

        /// <summary>
        /// Minimum width in device-independent units given to the text box and combo box.
        /// </summary>
        private readonly int SUB_CONTROL_MIN_WIDTH = 50;

        /// <summary>
        /// Backing fields for the public events below; the class raises the events through these
        /// fields, which stay null until a handler is added.
        /// </summary>
        private event SaveValueEventHandler m_SaveValue;
        private event EditingEventHandler m_Editing;
        private event PropertyChangedEventHandler m_PropertyChanged;

        public event SaveValueEventHandler SaveValue
        {
            add { m_SaveValue += value; }
            remove { m_SaveValue -= value; }
        }
        public event EditingEventHandler Editing
        {
            add { m_Editing += value; }
            remove { m_Editing -= value; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { m_PropertyChanged += value; }
            remove { m_PropertyChanged -= value; }
        }

        /// <summary>
        /// Receives the text from GetTextForSave when an edit is committed.
        /// </summary>
        public delegate void SaveValueEventHandler(object sender, string value);
        /// <summary>
        /// Receives true when an editor opens and false when the text block is shown again.
        /// </summary>
        public delegate void EditingEventHandler(object sender, bool editing);

        /// <summary>
        /// All three sub-controls are added to this grid with no row or column settings, so they
        /// share one cell and only their visibility decides which is seen.
        /// </summary>
        protected Grid m_grid;

        protected TextBlock m_textBlock;
        protected TextBox m_textBox;
        protected ComboBox m_comboBox;
        protected bool m_editingAllowed = true;

        private SubControls m_currentControl;

        /// <summary>
        /// Default font size for the text block, used by the parameterless constructor.
        /// </summary>
        protected double m_textBlockFontSize = 9;

        public MultiControlGrid()
        {
            Initialize();
        }

        public MultiControlGrid(double textBlockFontSize)
        {
            // Must be assigned before Initialize, because InitTextBlock reads it when it builds
            // the text block.
            m_textBlockFontSize = textBlockFontSize;
            Initialize();
        }

        private void Initialize()
        {
            // The grid is made first because each Init method adds its control to it; setting
            // CurrentControl last raises the visibility notifications, so only the text block
            // starts visible.
            m_initializing = true;
            InitGrid();
            InitTextBlock();
            InitTextBox();
            InitComboBox();
            CurrentControl = SubControls.TextBlock;
            m_initializing = false;
        }

        private void InitGrid()
        {
            m_grid = new Grid();
        }

        private void InitTextBlock()
        {
            Binding bind;

            // Two DataTriggers on this style watch TextBlockVisible on this object and switch the
            // block between Visible and Collapsed; one binding object serves both triggers.
            Style textBlockStyle = new Style();

            bind = new Binding();
            bind.Source = this;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bind.Path = new PropertyPath("TextBlockVisible");

            DataTrigger tbVisTrigger = new DataTrigger();
            tbVisTrigger.Binding = bind;
            tbVisTrigger.Value = true;

            tbVisTrigger.Setters.Add(new Setter(TextBlock.VisibilityProperty, Visibility.Visible));
            textBlockStyle.Triggers.Add(tbVisTrigger);

            DataTrigger tbVisFalseTrigger = new DataTrigger();
            tbVisFalseTrigger.Binding = bind;
            tbVisFalseTrigger.Value = false;

            tbVisFalseTrigger.Setters.Add(new Setter(TextBlock.VisibilityProperty, Visibility.Collapsed));
            textBlockStyle.Triggers.Add(tbVisFalseTrigger);

            m_textBlock = new TextBlock();
            m_textBlock.TextAlignment = TextAlignment.Center;
            m_textBlock.FontSize = m_textBlockFontSize;
            m_textBlock.Style = textBlockStyle;
            m_textBlock.FontWeight = FontWeights.Bold;
            // A click on the block is what opens an editor; see m_textBlock_MouseDown.
            m_textBlock.MouseDown +=new MouseButtonEventHandler(m_textBlock_MouseDown);

            bind = new Binding();
            bind.Source = m_textBlock.Parent;
            bind.Path = new PropertyPath("ActualWidth");
            m_textBlock.SetBinding(FrameworkElement.WidthProperty, bind);
            m_grid.Children.Add(m_textBlock);

            // The text comes from TextBlockText and is read again each time OnPropertyChanged
            // raises that name, as UpdateTextBlockText does.
            bind = new Binding();
            bind.Source = this;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bind.Path = new PropertyPath("TextBlockText");
            m_textBlock.SetBinding(TextBlock.TextProperty, bind);
        }

        /// <summary>
        /// Same visibility pattern as InitTextBlock, keyed on TextBoxVisible; Return, Escape and
        /// lost focus are handled further down.
        /// </summary>
        private void InitTextBox()
        {
            Binding bind;

            Style textBoxStyle = new Style();

            bind = new Binding();
            bind.Source = this;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bind.Path = new PropertyPath("TextBoxVisible");

            DataTrigger tbtVisTrigger = new DataTrigger();
            tbtVisTrigger.Binding = bind;
            tbtVisTrigger.Value = true;

            tbtVisTrigger.Setters.Add(new Setter(TextBox.VisibilityProperty, Visibility.Visible));
            textBoxStyle.Triggers.Add(tbtVisTrigger);

            DataTrigger tbtVisFalseTrigger = new DataTrigger();
            tbtVisFalseTrigger.Binding = bind;
            tbtVisFalseTrigger.Value = false;

            tbtVisFalseTrigger.Setters.Add(new Setter(TextBox.VisibilityProperty, Visibility.Collapsed));
            textBoxStyle.Triggers.Add(tbtVisFalseTrigger);

            m_textBox = new TextBox();
            m_textBox.MinWidth = SUB_CONTROL_MIN_WIDTH;
            m_textBox.Style = textBoxStyle;
            m_textBox.KeyDown +=new KeyEventHandler(m_textBox_KeyDown);
            m_textBox.LostFocus +=new RoutedEventHandler(m_textBox_LostFocus);
            m_grid.Children.Add(m_textBox);
        }

        /// <summary>
        /// Same pattern keyed on ComboBoxVisible; TextBox.VisibilityProperty is the UIElement
        /// property every element shares, so those setters apply to the combo box as well.
        /// </summary>
        private void InitComboBox()
        {
            Binding bind;

            Style comboBoxStyle = new Style();

            bind = new Binding();
            bind.Source = this;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bind.Path = new PropertyPath("ComboBoxVisible");

            DataTrigger cbtVisTrigger = new DataTrigger();
            cbtVisTrigger.Binding = bind;
            cbtVisTrigger.Value = true;

            cbtVisTrigger.Setters.Add(new Setter(TextBox.VisibilityProperty, Visibility.Visible));
            comboBoxStyle.Triggers.Add(cbtVisTrigger);

            DataTrigger cbtVisFalseTrigger = new DataTrigger();
            cbtVisFalseTrigger.Binding = bind;
            cbtVisFalseTrigger.Value = false;

            cbtVisFalseTrigger.Setters.Add(new Setter(TextBox.VisibilityProperty, Visibility.Collapsed));
            comboBoxStyle.Triggers.Add(cbtVisFalseTrigger);

            m_comboBox = new ComboBox();
            m_comboBox.MinWidth = SUB_CONTROL_MIN_WIDTH;
            m_comboBox.Style = comboBoxStyle;
            m_comboBox.KeyDown +=new KeyEventHandler(m_comboBox_KeyDown);
            m_comboBox.SelectionChanged +=new SelectionChangedEventHandler(m_comboBox_SelectionChanged);
            m_comboBox.LostFocus +=new RoutedEventHandler(m_comboBox_LostFocus);
            m_grid.Children.Add(m_comboBox);
        }

        /// <summary>
        /// Switches the visible editor and prepares it; m_initializing stays true throughout, so
        /// the SelectionChanged and LostFocus events fired by setting SelectedItem or collapsing
        /// the focused editor are ignored rather than saving or switching again.
        /// </summary>
        protected void ChangeControl(SubControls control)
        {
            m_initializing = true;

            CurrentControl = control;

            switch (control)
            {
                case SubControls.TextBlock:
                    UpdateTextBlockText();
                    // Editing is raised with false here and with true when either editor opens.
                    ChangeEditingMode(false);
                    break;
                case SubControls.TextBox:
                    // The box is filled from GetTextForBoxText, fully selected and focused, so
                    // typing replaces the old value.
                    m_textBox.Text = GetTextForBoxText();
                    m_textBox.SelectAll();
                    m_textBox.Focus();
                    ChangeEditingMode(true);
                    break;
                case SubControls.ComboBox:
                    // GetCBI returns null by default, which leaves no item selected; the drop-down
                    // is opened right away.
                    m_comboBox.SelectedItem = GetCBI();
                    m_comboBox.IsDropDownOpen = true;
                    ChangeEditingMode(true);
                    break;
                default:
                    break;
            }

            m_initializing = false;
        }

        private void ChangeEditingMode(bool editing)
        {
            if (m_Editing != null)
            {
                m_Editing(this, editing);
            }
        }

        /// <summary>
        /// Raises SaveValue only when a handler is attached; without an override of GetTextForSave
        /// the empty string is sent.
        /// </summary>
        protected void Save()
        {
            if (m_SaveValue != null)
            {
                m_SaveValue(this, GetTextForSave());
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = m_PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region abstract methods

        /// <summary>
        /// Called from m_textBlock_MouseDown to open an editor; ChangeControl with TextBox or
        /// ComboBox is the protected way to do that.
        /// </summary>
        public abstract void ChangeToEditingControl();

        #endregion

        #region virtual methods

        /// <summary>
        /// Raising TextBlockText makes the text block's binding read TextBlockText again, which
        /// calls GetTextForBlockText; ChangeControl calls this every time it returns to the text
        /// block.
        /// </summary>
        public virtual void UpdateTextBlockText()
        {
            OnPropertyChanged("TextBlockText");
        }

        /// <summary>
        /// Item to select when the combo box opens; the default null leaves nothing selected.
        /// </summary>
        public virtual ComboBoxItem GetCBI()
        {
            return null;
        }

        public virtual string GetTextForBlockText()
        {
            return string.Empty;
        }

        /// <summary>
        /// Read-only property the text block binds to, giving the binding a path to the virtual
        /// GetTextForBlockText.
        /// </summary>
        public string TextBlockText
        {
            get
            {
                return GetTextForBlockText();
            }
        }

        public virtual string GetTextForBoxText()
        {
            return string.Empty;
        }

        public virtual string GetTextForSave()
        {
            return string.Empty;
        }

        #endregion

        #region event handlers

        private void m_textBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The click is marked handled in every case, so parent elements never see it, even
            // when editing is refused.
            e.Handled = true;

            // Editing is refused while a swap is running, when EditingAllowed was set to false,
            // when the block is disabled, or when it shows null or empty text.
            if (m_initializing || !m_editingAllowed || !m_textBlock.IsEnabled || string.IsNullOrEmpty(m_textBlock.Text))
            {
                return;
            }

            ChangeToEditingControl();
        }

        /// <summary>
        /// Leaving the text box returns to the text block without saving, so the typed value is
        /// dropped; when the text block is disabled or empty, the box stays open.
        /// </summary>
        private void m_textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (m_initializing || !m_textBlock.IsEnabled || string.IsNullOrEmpty(m_textBlock.Text))
            {
                e.Handled = true;
                return;
            }

            ChangeControl(SubControls.TextBlock);
        }

        private void m_textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // ChangeControl collapses the box while it has focus, and this check makes the key and
            // focus events raised during that swap no-ops.
            if (m_initializing) { e.Handled = true; return; }

            switch (e.Key)
            {
                case Key.Escape:
                    ChangeControl(SubControls.TextBlock);
                    e.Handled = true;
                    break;
                // Switching back first is safe for the save, because ChangeControl only writes
                // m_textBox.Text when opening the box, so the typed text is still there when
                // GetTextForSave runs.
                case Key.Return:
                    ChangeControl(SubControls.TextBlock);
                    Save();
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        private void m_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_initializing) { e.Handled = true; return; }
            // A selection set in code while the combo box is not the open editor saves nothing.
            if (CurrentControl != SubControls.ComboBox) { return; }
            // A user pick closes the editor and saves; afterwards CurrentControl is TextBlock, so
            // a later LostFocus from the combo box saves nothing a second time.
            ChangeControl(SubControls.TextBlock);
            Save();
        }

        /// <summary>
        /// Escape closes without saving; Return saves before switching back, the reverse of the
        /// text box order, and neither key is marked handled here.
        /// </summary>
        private void m_comboBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    ChangeControl(SubControls.TextBlock);
                    break;
                case Key.Return:
                    Save();
                    ChangeControl(SubControls.TextBlock);
                    break;
                default:
                    break;
            }
        }

        private void m_comboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (m_initializing) { e.Handled = true; return; }
            // Focus moving into the drop-down, or leaving after the editor already closed, saves
            // nothing.
            if (CurrentControl != SubControls.ComboBox || m_comboBox.IsKeyboardFocusWithin) { return; }
            // Clicking away from an open combo box commits the current selection, just as Return
            // does.
            ChangeControl(SubControls.TextBlock);
            Save();
        }

        #endregion

        #region Properties

        public SubControls CurrentControl
        {
            get
            {
                return m_currentControl;
            }
            set
            {
                // Raising all three visibility names makes the DataTriggers recompute, so the
                // control matching the new value becomes Visible and the other two Collapsed.
                m_currentControl = value;
                OnPropertyChanged("TextBlockVisible");
                OnPropertyChanged("TextBoxVisible");
                OnPropertyChanged("ComboBoxVisible");
            }
        }

        /// <summary>
        /// Hosts add this grid to their own layout to show the control.
        /// </summary>
        public Grid Grid
        {
            get
            {
                return m_grid;
            }
        }

        /// <summary>
        /// Read by the text block's style triggers; it and the two properties below each compare
        /// the same field, so at most one of them is true.
        /// </summary>
        public bool TextBlockVisible
        {
            get
            {
                if (m_currentControl == SubControls.TextBlock)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool TextBoxVisible
        {
            get
            {
                if (m_currentControl == SubControls.TextBox)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ComboBoxVisible
        {
            get
            {
                if (m_currentControl == SubControls.ComboBox)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Write-only and checked only by the text block click handler, so setting it to false does
        /// not close an editor that is already open.
        /// </summary>
        public bool EditingAllowed
        {
            set
            {
                m_editingAllowed = value;
            }
        }

        #endregion
    }
}
