/*
 * A WPF block control that binds one item group with three integer input items (mode, value, bit)
 * and one boolean output item, then places three editors into panels taken from its applied
 * template. Edits raised by those editors come back through ApplyEditorValue, which validates the
 * text, writes it into the matching item and raises ItemChanged. Changes of mode or selection are
 * posted to the Dispatcher, so visibility and canvas highlighting update after the current handler
 * returns. Bind has to run first, after the template is applied: Mode, Locked, CanHandle and the
 * other item-based members dereference fields that only Bind fills.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using DCT;
using GalbeVan;
using CommUtils;

namespace App.Drives
{
    public class ItemEditorControl : InputBlock
    {
        /// <summary>
        /// Backing delegate for ItemChanged. ApplyEditorValue invokes it directly after each item
        /// value it actually changes.
        /// </summary>
        private ItemEditorControl.ItemChangedHandler itemChanged;

        private ItemGroup inputGroup;

        private Item modeItem;

        private Item valueItem;

        private Item bitItem;

        private Item outputItem;

        /// <summary>
        /// While true, SetEditorsEnabled does nothing. This stops IsModeUnused's dispatched enable
        /// calls from re-enabling editors on a locked control.
        /// </summary>
        private bool locked;

        private MultiModeSignalSelector signalSelector;

        private ComboItemBinder modeBinder;

        private ItemEditorPanel bitPanel;

        private List<IItemEditor> editors = new List<IItemEditor>();

        /// <summary>
        /// Starts empty and holds the output item's formatted value once Bind copies it.
        /// </summary>
        private string outputValue = "";

        public ItemEditorControl(byte controlIndex)
        {
            ControlIndex = controlIndex;
        }

        /// <summary>
        /// The add and remove accessors use a compare-exchange loop instead of a lock. Each pass
        /// combines the handler with a snapshot and stores the result only if the field still
        /// equals that snapshot. Otherwise it retries, so concurrent subscriptions are not lost.
        /// </summary>
        public event ItemEditorControl.ItemChangedHandler ItemChanged
        {
            add
            {
                ItemEditorControl.ItemChangedHandler current = this.itemChanged;
                ItemEditorControl.ItemChangedHandler previous;
                do
                {
                    previous = current;
                    ItemEditorControl.ItemChangedHandler combined = (ItemEditorControl.ItemChangedHandler)Delegate.Combine(previous, value);
                    // CompareExchange returns the value it found. If another thread changed the
                    // field in the meantime, current differs from previous and the loop rebuilds
                    // from the newer delegate.
                    current = System.Threading.Interlocked.CompareExchange<ItemEditorControl.ItemChangedHandler>(ref this.itemChanged, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                ItemEditorControl.ItemChangedHandler current = this.itemChanged;
                ItemEditorControl.ItemChangedHandler previous;
                do
                {
                    previous = current;
                    ItemEditorControl.ItemChangedHandler combined = (ItemEditorControl.ItemChangedHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<ItemEditorControl.ItemChangedHandler>(ref this.itemChanged, combined, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// The signal selector goes into bit_control_panel. The mode binder is inserted at index 0
        /// of input_panel and the bit panel at index 2. That second insert needs input_panel to
        /// hold at least one template child besides the mode binder, or Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void BuildEditors(System.Collections.Generic.List<GalbeVan.Item> items)
        {
            StackPanel stackPanel = (StackPanel)this.Template.FindName("bit_control_panel", this);
            this.signalSelector = new MultiModeSignalSelector(this.valueItem, this.modeItem, items);
            this.signalSelector.TextChanged += new IItemEditor.TextChangedHandler(this.OnValueTextChanged);
            this.signalSelector.BoolValueChanged += new IItemEditor.BoolChangedHandler(this.OnBoolValueChanged);
            this.signalSelector.SelectionChanged += new MultiModeSignalSelector.SelectionChangedHandler(this.OnSelectionChanged);
            this.editors.Add(this.signalSelector);
            stackPanel.Children.Add(this.signalSelector.Grid);
            stackPanel = (StackPanel)this.Template.FindName("input_panel", this);
            this.modeBinder = new ComboItemBinder(this.modeItem);
            this.modeBinder.ItemSelected += new IItemEditor.ItemSelectedHandler(this.OnComboItemSelected);
            this.modeBinder.BoolValueChanged += new IItemEditor.BoolChangedHandler(this.OnBoolValueChanged);
            this.modeBinder.ValueChanged += new ComboItemBinder.ValueChangedHandler(this.OnModeValueChanged);
            this.editors.Add(this.modeBinder);
            stackPanel.Children.Insert(0, this.modeBinder.Grid);
            this.bitPanel = new ItemEditorPanel(this.bitItem);
            this.bitPanel.TextChanged += new IItemEditor.TextChangedHandler(this.OnBitTextChanged);
            this.bitPanel.BoolValueChanged += new IItemEditor.BoolChangedHandler(this.OnBoolValueChanged);
            this.editors.Add(this.bitPanel);
            stackPanel.Children.Insert(2, this.bitPanel.Grid);
            // Runs only after both signalSelector and bitPanel exist, because
            // UpdateGroupNameVisibility does nothing while either is null.
            this.UpdateGroupNameVisibility();
            TextBlock textBlock = (TextBlock)this.Template.FindName("txt_GroupName", this);
            if (textBlock != null)
            {
                textBlock.Text = Resources.Strings.CPControlLocal_GroupNameNotBit;
            }

        }

        /// <summary>
        /// Disables only the signal selector and bit panel. The Locked setter handles the mode
        /// binder separately.
        /// </summary>
        private void SetEditorsEnabled(bool enabled)
        {
            if (!this.locked)
            {
                if (this.signalSelector != null)
                {
                    if (this.signalSelector.Grid != null)
                    {
                        this.signalSelector.Grid.IsEnabled = enabled;
                    }
                }

                if (this.bitPanel != null)
                {
                    if (this.bitPanel.Grid != null)
                    {
                        this.bitPanel.Grid.IsEnabled = enabled;
                    }
                }

            }

        }

        /// <summary>
        /// Compares the mode item's raw string with the numeric text of Category.Unused. The enable
        /// or disable call is posted asynchronously, so the editors' state changes after this
        /// returns.
        /// </summary>
        private bool IsModeUnused()
        {
            if (this.modeItem.ItemValue.Equals(Convert.ToInt32(Category.Unused).ToString()))
            {
                this.Dispatcher.BeginInvoke(new ItemEditorControl.SetEnabledHandler(this.SetEditorsEnabled), new object[]
				{
					false
				});
                return true;
            }
            this.Dispatcher.BeginInvoke(new ItemEditorControl.SetEnabledHandler(this.SetEditorsEnabled), new object[]
			{
				true
			});
            return false;
        }

        private void ScheduleCanvasUpdate()
        {
            base.Dispatcher.BeginInvoke(new Action(this.OnCanvasUpdate), new object[0]);
        }

        /// <summary>
        /// Applies only in Local or SelectedMode; any other mode resets the canvas state. Values
        /// from 17 up are shifted down by 17, and a bit position is selected when the remainder is
        /// a multiple of 16. For example, 49 becomes 32, which selects position 2. A value of 17
        /// selects position 0. A value of 50 becomes 33, which is not a multiple of 16, so it
        /// resets. Non-numeric text parses as 0 and also resets.
        /// </summary>
        private void UpdateCanvasSelection()
        {
            if (this.signalSelector.CurrentMode == EditorMode.Local || this.signalSelector.CurrentMode == EditorMode.SelectedMode)
            {
                int signalNumber = 0;
                int.TryParse(this.valueItem.ItemValue, out signalNumber);
                int position = 0;
                if (signalNumber >= 17)
                {
                    signalNumber -= 17;
                    position = signalNumber / 16;
                    if (signalNumber % 16 == 0)
                    {
                        Group.CanvasManager.SelectBitPosition((byte)position, Group.BlockNumber, this.ControlIndex);
                        return;
                    }
                }
            }
            Group.CanvasManager.ResetState(Group.BlockNumber, this.ControlIndex);
        }

        /// <summary>
        /// Local mode shows the group name text and collapses the bit panel; every other mode does
        /// the reverse.
        /// </summary>
        private void UpdateGroupNameVisibility()
        {
            if (this.signalSelector != null)
            {
                if (this.bitPanel != null)
                {
                    if (this.signalSelector.CurrentMode == EditorMode.Local)
                    {

                        ((TextBlock)this.Template.FindName("txt_GroupName", this)).Visibility = Visibility.Visible;
                        this.bitPanel.Grid.Visibility = Visibility.Collapsed;
                        return;
                    }
                    ((TextBlock)this.Template.FindName("txt_GroupName", this)).Visibility = Visibility.Collapsed;
                    this.bitPanel.Grid.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The string comparison skips redundant writes, so ItemChanged fires only when the mode
        /// really changes.
        /// </summary>
        private void SetMode(int value)
        {
            if (!this.modeItem.ItemValue.Equals(value.ToString()))
            {
                this.ApplyEditorValue(this.modeBinder, this.modeItem, value.ToString());
            }
        }

        /// <summary>
        /// Dispatches on the editor type. A ComboItemBinder writes an integer mode. A
        /// MultiModeSignalSelector or ItemEditorPanel writes a validated value. Any other editor
        /// type throws.
        /// </summary>
        private void ApplyEditorValue(IItemEditor editor, Item item, string text)
        {
            if (editor is ComboItemBinder)
            {
                int num = 0;
                // Text that fails to convert leaves num at 0. For example, "abc" stores mode "0".
                try
                {
                    num = Convert.ToInt32(text);
                }
                catch (Exception)
                {
                }
                if (num.ToString() != item.ItemValue)
                {
                    item.ItemValue = Convert.ToString(num);
                    if (this.itemChanged != null)
                    {
                        this.itemChanged(item);
                    }
                }
                // Mode 10 also clears the bit and value items' editable values. Each one raises
                // ItemChanged only if it was not already empty.
                if (num == 10)
                {
                    if (!this.bitItem.ItemEditableValue.Equals(""))
                    {
                        this.bitItem.ItemEditableValue = "";
                        if (this.itemChanged != null)
                        {
                            this.itemChanged(this.bitItem);
                        }
                    }
                    if (!this.valueItem.ItemEditableValue.Equals(""))
                    {
                        this.valueItem.ItemEditableValue = "";
                        if (this.itemChanged != null)
                        {
                            this.itemChanged(this.valueItem);
                        }
                    }
                }
            }
            else
            {
                if (editor is MultiModeSignalSelector || editor is ItemEditorPanel)
                {
                    // Text equal to the current raw value is ignored, so no event fires.
                    if (text.ToString() == item.ItemValue)
                    {
                        return;
                    }
                    IECTypeConverter @typeConverter = new IECTypeConverter();
                    int iecType = 0;
                    // Throws when the item reports no IEC type, or when the converter marks that
                    // type invalid.
                    if (!item.TryGetIecType(ref iecType))
                    {
                        throw new Exception(Resources.Strings.CPControl_IncompatibleType);
                    }
                    if (@typeConverter.IsInvalidType(iecType))
                    {
                        throw new Exception(Resources.Strings.CPControl_InvalidIECType);
                    }
                    // For IEC types 1 through 5 the text is stored as typed, limited to
                    // ItemIECType minus one characters. For example, type 3 accepts at most 2
                    // characters. Longer text is dropped without an event.
                    if (item.ItemIECType > 0 && item.ItemIECType < 6)
                    {
                        int maxLength = item.ItemIECType - 1;
                        if (text.Length > maxLength)
                        {
                            return;
                        }
                        item.ItemEditableValue = text;
                        if (this.itemChanged != null)
                        {
                            this.itemChanged(item);
                        }
                    }
                    else
                    {
                        // Numeric path: the parsed number is scaled by 10^EditableDecimals and
                        // rounded to an integer. The result must convert for the IEC type and lie
                        // within the unformatted min and max. For example, with 2 decimals,
                        // "1.234" becomes 123.4 and then 123. The unscaled number is what gets
                        // stored. Rejected input is dropped without an event.
                        string convertedText = string.Empty;
                        object converted = null;
                        double number = 0.0;
                        double value = 0.0;
                        if (!double.TryParse(text, out number))
                        {
                            return;
                        }
                        value = number * Math.Pow((double)10, item.EditableDecimals);
                        // Math.Round with no mode rounds midpoints to even, so 2.5 becomes 2 and
                        // 3.5 becomes 4.
                        value = Math.Round(value, 0);
                        if (@typeConverter.TryConvert(iecType, value.ToString(), ref converted, out convertedText) && value <= Convert.ToDouble(item.UnformattedItemMax) && value >= Convert.ToDouble(item.UnformattedItemMin))
                        {
                            item.ItemEditableValue = Convert.ToString(number);
                            if (this.itemChanged != null)
                            {
                                this.itemChanged(item);
                            }
                        }
                    }
                    return;
                }
                throw new Exception("Invalid item and editor");
            }

        }

        /// <summary>
        /// Maps numeric text to its display text through the mode item's combo FlagSet. Throws when
        /// the text is not an integer or has no entry.
        /// </summary>
        private string GetComboText(string text)
        {
            FlagSet comboSource = null;
            if (this.modeItem.TryGetComboSource(ref comboSource))
            {
                int num = 0;
                if (int.TryParse(text, out num))
                {
                    string comboText = string.Empty;
                    if (comboSource.TryGetText(num, ref comboText))
                    {
                        return comboText;
                    }
                }
            }
            throw new Exception(Resources.Strings.CPControl_InvalidValue + text);
        }

        /// <summary>
        /// Each editor is detached and the output item handler is removed, so the output item no
        /// longer references this control through that handler.
        /// </summary>
        public override void ReleaseResources()
        {
            if (this.modeBinder != null)
            {
                this.modeBinder.Detach();
            }
            if (this.signalSelector != null)
            {
                this.signalSelector.Detach();
            }
            if (this.bitPanel != null)
            {
                this.bitPanel.Detach();
            }
            if (this.outputItem != null)
            {
                this.outputItem.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnOutputItemPropertyChanged);
            }
        }

        private void SetCategory(Category category)
        {
            this.SetMode((int)category);
        }

        /// <summary>
        /// int.Parse throws FormatException on a non-numeric mode. The Mode property instead falls
        /// back to 0.
        /// </summary>
        private Category GetCategory()
        {
            return (Category)int.Parse(this.modeItem.ItemValue);
        }

        /// <summary>
        /// Children are filtered by item type. There must be exactly three CP_INT_INPUT items,
        /// taken in child order as mode, value and bit, and exactly one CP_BOOL_OUT item. The input
        /// fields are assigned before the output count is checked. The handler is attached before
        /// OutputValue is seeded, and the editors are built last because they need all four items.
        /// </summary>
        public GalbeVan.Item Bind(ItemGroup group, List<GalbeVan.Item> items)
        {
            this.inputGroup = group;
            List<Element> children = group.Children;
            var inputMatch = new Predicate<Element>(IsInputItem);
            IList<Element> list = children.FindAll(inputMatch);
            List<Element> children2 = group.Children;
            var outputMatch = new Predicate<GalbeVan.Element>(IsOutputItem);
            IList<Element> list2 = children2.FindAll(outputMatch);
            if (list.Count != 3)
            {
                throw new Exception("Invalid input group for this control!");
            }
            this.modeItem = (Item)list[0];
            this.valueItem = (Item)list[1];
            this.bitItem = (Item)list[2];
            if (list2.Count != 1)
            {
                throw new Exception("Invalid output items for this control!");
            }
            this.outputItem = (Item)list2[0];
            this.outputItem.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnOutputItemPropertyChanged);
            this.OutputValue = this.outputItem.ItemFormattedValue;
            this.BuildEditors(items);
            return this.outputItem;
        }

        /// <summary>
        /// Only a change of ItemFormattedValue is copied; other property notifications are ignored.
        /// </summary>
        void OnOutputItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ItemFormattedValue")
            {
                this.OutputValue = this.outputItem.ItemFormattedValue;
            }
        }

        private void SetUnused()
        {
            this.SetMode((int)Category.Unused);
        }

        private void OnBoolValueChanged(object sender, bool value)
        {
        }

        /// <summary>
        /// Values that are not CPComboItem are ignored.
        /// </summary>
        private void OnComboItemSelected(object sender, object value)
        {
            if (value is CPComboItem)
            {
                CPComboItem cPComboItem = (CPComboItem)value;
                this.SetMode(cPComboItem.Value);
            }
        }

        /// <summary>
        /// The selector re-reads the mode first. The visibility update and the canvas update are
        /// then both posted to the Dispatcher, so they run after this handler.
        /// </summary>
        private void OnModeValueChanged(object sender)
        {
            if (this.signalSelector != null)
            {
                this.signalSelector.RefreshMode();
                this.Dispatcher.BeginInvoke(new ItemEditorControl.RefreshHandler(this.UpdateGroupNameVisibility), new object[0]);
            }
            this.ScheduleCanvasUpdate();
        }

        private void OnSelectionChanged(object sender)
        {
            this.ScheduleCanvasUpdate();
        }

        private void OnValueTextChanged(object sender, string value)
        {
            this.ApplyEditorValue(this.signalSelector, this.valueItem, value);
        }

        private void OnBitTextChanged(object sender, string value)
        {
            this.ApplyEditorValue(this.bitPanel, this.bitItem, value);
        }

        /// <summary>
        /// Non-numeric mode text yields 0, which is cast to EditorMode.
        /// </summary>
        public EditorMode Mode
        {
            get
            {
                int position = 0;
                int.TryParse(this.modeItem.ItemValue, out position);
                return (EditorMode)position;
            }
        }

        public void RefreshValue()
        {
            this.ScheduleCanvasUpdate();
        }

        public string ActualValue
        {
            get
            {
                return this.valueItem.ItemValue;
            }
        }

        /// <summary>
        /// Reading this property also posts an enable or disable of the editors, as a side effect
        /// of IsModeUnused.
        /// </summary>
        public bool ModeNotUsed
        {
            get
            {
                return this.IsModeUnused();
            }
        }

        public GalbeVan.Item OutputItem
        {
            get
            {
                return this.outputItem;
            }
        }

        public ItemGroup InputGroup
        {
            get
            {
                return this.inputGroup;
            }
        }

        public GalbeVan.Item BitItem
        {
            get
            {
                return this.bitItem;
            }
        }

        public GalbeVan.Item ValueItem
        {
            get
            {
                return this.valueItem;
            }
        }

        /// <summary>
        /// Locking disables the editors before setting the flag, and unlocking clears the flag
        /// before enabling them. Both orders matter because SetEditorsEnabled is a no-op while
        /// locked. The mode binder is toggled directly because SetEditorsEnabled does not touch it.
        /// </summary>
        public bool Locked
        {
            get
            {
                return this.locked;
            }
            set
            {
                if (value)
                {
                    ((System.Windows.Controls.Border)this.Template.FindName("control_background", this)).Opacity = 0.350f;
                    this.SetEditorsEnabled(false);
                    this.locked = value;
                    this.modeBinder.Grid.IsEnabled = false;
                    return;
                }
                ((System.Windows.Controls.Border)this.Template.FindName("control_background", this)).Opacity = 1.000f;
                this.locked = value;
                this.SetEditorsEnabled(true);
                this.modeBinder.Grid.IsEnabled = true;
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the text is unchanged.
        /// </summary>
        public string OutputValue
        {
            private set
            {
                this.outputValue = value;
                this.RaisePropertyChanged<string>(() => this.OutputValue);
            }
            get
            {
                return this.outputValue;
            }
        }

        /// <summary>
        /// Unless the mode is Unused, this switches to SelectedMode. It then feeds the source's
        /// OutputID through the signal selector path, so the same validation and ItemChanged rules
        /// apply. A source that is not a ValueLinkControl makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void ApplyInputState(BlockControlBase source)
        {
            if (this.GetCategory() != Category.Unused)
            {
                this.SetCategory(Category.SelectedMode);
            }
            this.OnValueTextChanged(this, ((ValueLinkControl)source).OutputID);
        }

        /// <summary>
        /// Goes through SetMode, so ItemChanged fires only if the mode was not already Unused.
        /// </summary>
        public override void ResetState()
        {
            this.SetUnused();
        }

        /// <summary>
        /// Returns true only in Local or SelectedMode, and only when the value item's raw string
        /// exactly equals the source's OutputID.
        /// </summary>
        public override bool CanHandle(BlockControlBase source)
        {
            if (this.Mode == EditorMode.Local || this.Mode == EditorMode.SelectedMode)
            {
                if (this.valueItem.ItemValue == ((ValueLinkControl)source).OutputID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Target of ScheduleCanvasUpdate's dispatcher post.
        /// </summary>
        private void OnCanvasUpdate()
        {
            this.UpdateCanvasSelection();
        }

        /// <summary>
        /// Non-Item elements never match; Items match only with type CP_INT_INPUT. IsOutputItem
        /// below applies the same rule for CP_BOOL_OUT.
        /// </summary>
        private static bool IsInputItem(Element element)
        {
            if (element is GalbeVan.Item)
            {
                return ((GalbeVan.Item)element).Type == eItemType.CP_INT_INPUT;
            }
            return false;
        }

        private static bool IsOutputItem(Element element)
        {
            if (element is GalbeVan.Item)
            {
                return ((GalbeVan.Item)element).Type == eItemType.CP_BOOL_OUT;
            }
            return false;
        }

        public delegate void ItemChangedHandler(GalbeVan.Item item);

        /// <summary>
        /// Used to post SetEditorsEnabled through Dispatcher.BeginInvoke. Its single argument is
        /// the enabled flag.
        /// </summary>
        private delegate void SetEnabledHandler(bool visible);

        /// <summary>
        /// Used to post UpdateGroupNameVisibility through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void RefreshHandler();
    }
}
