/*
 * Edits a parameter's flags as a list box of check-box rows followed by an OK button. The
 * constructor copies the cell's item value into Value and builds the rows from the flag set. Each
 * row pairs a FlagCheckBox carrying its mask with the description text. Pressing OK raises
 * SaveRequested, selection changes move the default-button role on and off the OK button, and the
 * lost-focus handler may mark the event handled while the pointer or keyboard focus is still
 * inside.
 */
namespace App.Drives
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// ListBox editor control
    /// </summary>
    public partial class CheckboxItemEditor : ListBox
    {
        public delegate void SaveRequestHandler(object sender, bool saveValue);
        private SaveRequestHandler _saveRequested;
        private ParameterCell _baseItem;
        private string _value;
        private Button _okButton;

        /// <summary>
        /// Explicit accessors keep handlers in the private delegate, which SaveData invokes
        /// directly.
        /// </summary>
        public event SaveRequestHandler SaveRequested
        {
            add { _saveRequested += value; }
            remove { _saveRequested -= value; }
        }

        public CheckboxItemEditor(ParameterCell item)
        {
            _baseItem = item;
            // Value is read only once here, so later changes to the cell are not reflected in the
            // check boxes.
            Value = _baseItem.Item.ItemValue;

            AddCheckBoxes();
        }

        public string Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        private void AddCheckBoxes()
        {
            FlagSet box = null;

            if (_baseItem.Item.GetFullDataDefinition(ref box))
            {
                string blockText = string.Empty;

                foreach (KeyValuePair<int, int> kvp in box.GetBitFlagsAsDict())
                {
                    if (box.GetBitFlagsAsBoolean(kvp.Value))
                    {
                        if (box.GetDescriptionForBlock(kvp.Value, ref blockText))
                        {
                            StackPanel panel = new StackPanel();
                            panel.Orientation = Orientation.Horizontal;
                            // Mouse-up anywhere on the row, not only on the check box itself,
                            // reaches stack_MouseUp.
                            panel.MouseUp += stack_MouseUp;

                            FlagCheckBox checkbox = new FlagCheckBox(kvp.Value);
                            checkbox.Margin = new Thickness(ConstantPool.ReadDouble(9800), ConstantPool.ReadDouble(9808), ConstantPool.ReadDouble(9816), ConstantPool.ReadDouble(9824));
                            // An empty or non-numeric value reads as zero, as with the TryParse used
                            // in the read-only view.
                            int flags;
                            Int32.TryParse(Value, out flags);
                            checkbox.IsChecked = (((flags & kvp.Value) == ConstantPool.ReadInt32(9832)) ? 1 : 0) == ConstantPool.ReadInt32(9836);
                            checkbox.Height = ConstantPool.ReadDouble(9840);
                            // The change handlers are attached after IsChecked is set, so building
                            // the row does not raise them.
                            checkbox.Checked += CB_CheckedChanged;
                            checkbox.Unchecked += CB_CheckedChanged;

                            int temp = panel.Children.Add(checkbox);

                            TextBlock textBlock = new TextBlock();
                            textBlock.Text = blockText;
                            textBlock.FontSize = ConstantPool.ReadDouble(9848);
                            textBlock.Height = ConstantPool.ReadDouble(9856);

                            int temp2 = panel.Children.Add(textBlock);

                            int temp1 = Items.Add(panel);
                        }
                    }
                }

                // The button is created only when a flag definition was found, and it is added as
                // the last item after all rows.
                this._okButton = new Button();
                this._okButton.Content = AppSettings.MessageCatalog.Translate(StringPool.ReadString(5750));
                this._okButton.Width = ConstantPool.ReadDouble(9864);
                this._okButton.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                this._okButton.FontSize = ConstantPool.ReadDouble(9876);
                this._okButton.Click += btn_Click;

                int temp3 = Items.Add(this._okButton);
            }

            // The handlers below are attached after the initial selection is set, so this
            // assignment does not run the selection handler.
            this.SelectedIndex = ConstantPool.ReadInt32(9884);
            this.KeyDown += CheckboxItemEditor_KeyDown;
            this.LostFocus += new RoutedEventHandler(CheckboxItemEditor_LostFocus);
            this.SelectionChanged += new SelectionChangedEventHandler(CheckboxItemEditor_SelectionChanged);
        }

        private void CheckboxItemEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The OK button is the only Button in Items, so this test tells selecting it apart
            // from selecting a check-box row.
            if (this.SelectedItem is Button)
            {
                this._okButton.IsDefault = ConstantPool.ReadInt32(9904) != 0;
            }
            else
            {
                this._okButton.IsDefault = ConstantPool.ReadInt32(9908) != 0;
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        private void SaveData()
        {
            // With no subscriber, pressing OK has no effect.
            if (_saveRequested != null)
            {
                _saveRequested(this, ConstantPool.ReadInt32(9912) != 0);
            }
        }

        private void CheckboxItemEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus moving between the editor's own rows and button leaves the mouse over it or
            // focus within it, and only then is Handled changed.
            if (this.IsMouseOver || this.IsKeyboardFocusWithin)
            {
                e.Handled = ConstantPool.ReadInt32(9916) != 0;
            }
        }
    }   
}
