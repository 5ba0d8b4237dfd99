/*
 * Shows a parameter's flags as a column of descriptions beside a column of check boxes, rebuilt
 * from the cell's current value. The constructor binds a title label to a property of the cell,
 * builds the rows once and then subscribes to the cell's change notifications. A change to that
 * same property queues a rebuild on the control's dispatcher. A notification that arrives after
 * the control has been detached drops the subscription instead.
 */
namespace App.Drives
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Shapes;

    ///<summary>
    /// Interaktionslogik für CheckboxEditor.xaml
    /// </summary>
    public partial class ItemView : UserControl
    {
        private ParameterCell _baseItem;

        public ItemView(ParameterCell item)
        {
            InitializeComponent();

            _baseItem = item;

            AddItemListener();
        }

        private void AddItemListener()
        {
            Label label = new Label();
            label.SetBinding(ContentControl.ContentProperty, new Binding()
            {
                Source = _baseItem,
                Path = new PropertyPath(StringPool.ReadString(2418), new object[ConstantPool.ReadInt32(9732)])
            });            

            int temp = TitlePanel.Children.Add(label);
            UpdateCheckboxContainer();

            _baseItem.PropertyChanged += _baseItem_PropertyChanged;
        }

        private void _baseItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringPool.ReadString(2418))
            {
                // A null Parent means the control has left its container. Until such a
                // notification arrives, the cell's event keeps a reference to this control.
                if (Parent != null)
                {
                    // BeginInvoke queues the rebuild on the control's own thread, so a
                    // notification raised on another thread never touches the panels directly.
                    Dispatcher.BeginInvoke(new Action(() => OnBaseItemValueChanged()), new object[ConstantPool.ReadInt32(9736)]);
                }
                else
                {
                    // If editor control is detached, remove listener
                    _baseItem.PropertyChanged -= _baseItem_PropertyChanged;
                }
            }
        }

        private void UpdateCheckboxContainer()
        {
            FlagSet box = null;

            string blockText = string.Empty;

            // Both panels are cleared together and then filled in the same order, so the Nth label
            // lines up with the Nth check box.
            LabelPanel.Children.Clear();
            CheckPanel.Children.Clear();

            if (_baseItem.Item.GetFullDataDefinition(ref box))
            {
                // Add check boxes with block descriptions
                foreach (KeyValuePair<int, int> kvp in box.GetBitFlagsAsDict())
                {
                    // The entry's value serves as the bit mask. An entry the flag set does not
                    // mark, or one with no description, gets no row.
                    if (box.GetBitFlagsAsBoolean(kvp.Value))
                    {
                        if (box.GetDescriptionForBlock(kvp.Value, ref blockText))
                        {
                            TextBlock tb = new TextBlock();
                            tb.Text = blockText;
                            tb.FontSize = ConstantPool.ReadDouble(9740);
                            tb.Height = ConstantPool.ReadDouble(9748);
                            
                            int temp = LabelPanel.Children.Add(tb);

                            FlagCheckBox cb = new FlagCheckBox(kvp.Value);

                            int iTemp = ConstantPool.ReadInt32(9756);
                            // TryParse writes 0 on failure, so the pooled start value is always
                            // replaced and an empty or non-numeric value makes every mask test
                            // zero. With a value of "6" and mask 4, the test is 6 & 4 = 4.
                            Int32.TryParse(_baseItem.Item.ItemValue, out iTemp);

                            cb.IsChecked = (((iTemp & kvp.Value) == ConstantPool.ReadInt32(9760)) ? 1 : 0) == ConstantPool.ReadInt32(9764);
                            cb.IsEnabled = ConstantPool.ReadInt32(9768) != 0;
                            cb.Height = ConstantPool.ReadDouble(9772);

                            int temp2 = CheckPanel.Children.Add(cb);
                        }
                    }
                }
            }
        }

        #region EventHandler

        private void OnBaseItemValueChanged()
        {
            UpdateCheckboxContainer();
        }

        #endregion
    }
}
