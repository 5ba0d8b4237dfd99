/*
 * A Grid cell for a parameter list row that shows an item's formatted value as text. A click swaps
 * in an editor chosen by ComponentType: a text box, a combo box built from the item's CPTable, or
 * a button; special types open a modal editor instead. ChangeControl is the one place that clears
 * the grid and builds the new child, then sizes it against the shared column width through static
 * events. Handlers that commit a value write to the bound ItemListObject, raise LoadValueEvent and
 * FocusUIEvent with the item's drive, and switch back to text. The m_escPressed and
 * m_comboHasFocus flags let those handlers work with the cell's LostFocus so that Escape cancels
 * and an open drop-down stays open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using CommUtils;
using GalbeVan;
using RendaNia;
using RendaNia.EventReporting;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace DCT
{
    [Serializable]
    public class MultiComponentCell : Grid
    {
        /// <summary>
        /// True while the combo drop-down is open. While it is set, cell_LostFocus leaves the combo
        /// in place.
        /// </summary>
        bool m_comboHasFocus = false;
        /// <summary>
        /// Guards AddValueChangedEvent so the PropertyChanged handler is attached at most once per
        /// cell.
        /// </summary>
        bool m_valueChangedEventAdded = false;
        /// <summary>
        /// Set by Escape in the combo or text box. The next LostFocus handler that sees it clears
        /// it and skips its own commit or switch.
        /// </summary>
        bool m_escPressed = false;

        /// <summary>
        /// These events are static, so one subscriber serves every cell. Handlers receive the
        /// item's drive or a width, not the cell.
        /// </summary>
        public static event FocusUIDelegate FocusUIEvent;
        public static event LoadValueDelegate LoadValueEvent;
        public static event GetColumnWidthDelegate GetColumnWidthEvent;
        public static event UpdateColumnWidthDelegate UpdateColumnWidthEvent;
        public static event UserEditingValueDelegate UserEditingValueEvent;

        public enum CellComponentsTypes
        {
            Invalid,
            Text,
            Edit,
            Combo,
            Button
        };

        /// <summary>
        /// The bound ItemListObject. ChangeControl and the handlers read it and its Item without
        /// null checks, except text_MouseUp, which checks Item.
        /// </summary>
        public static readonly DependencyProperty ItemListObjectProperty = DependencyProperty.Register("ItemListObject", typeof(ItemListObject), typeof(MultiComponentCell));

        /// <summary>
        /// Any change of ComponentType resets the cell to text through OnControlChangedCallback;
        /// the type only decides which editor a later click opens.
        /// </summary>
        public static readonly DependencyProperty ComponentTypeProperty =
                 DependencyProperty.Register("ComponentType", typeof(CellComponentsTypes), typeof(MultiComponentCell),
                new FrameworkPropertyMetadata(CellComponentsTypes.Invalid, new PropertyChangedCallback(OnControlChangedCallback)));

        /// <summary>
        /// Used to reject special types and to validate typed numbers against the item's IEC type.
        /// </summary>
        private CommUtils.IECTypeConverter m_converter = new CommUtils.IECTypeConverter();

        public MultiComponentCell()
        {
            // LostFocus is a routed event, so this handler also runs when a child editor loses
            // focus.
            LostFocus += new RoutedEventHandler(cell_LostFocus);
            MouseMove += new System.Windows.Input.MouseEventHandler(MultiComponentCell_MouseMove);
        }

        private void MultiComponentCell_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Marks every mouse move as handled so that ancestors do not also process it.
            e.Handled = true;
        }

        /// <summary>
        /// Fits the new child to the shared column. Measure and Arrange run first so that
        /// ActualWidth is valid on an element that has not yet been laid out.
        /// </summary>
        private void UpdateWidths(ref UIElement element)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));

            double current_width = 0;
            // The room kept between the control and the column edge.
            double margin = 40;
            if (element is System.Windows.Controls.TextBlock)
                current_width = (element as System.Windows.Controls.TextBlock).ActualWidth;
            else if (element is System.Windows.Controls.TextBox)
                current_width = (element as System.Windows.Controls.TextBox).ActualWidth;
            else if (element is System.Windows.Controls.ComboBox)
                current_width = (element as System.Windows.Controls.ComboBox).ActualWidth;
            else if (element is System.Windows.Controls.Button)
                current_width = (element as System.Windows.Controls.Button).ActualWidth;
            else throw new Exception("Unknown UIElement.");

            // Asks the owner for the column width; when no handler answers it is NaN, both tests
            // below fail, and nothing changes.
            double max_width = GetColumnWidth();
            double next_max_width = current_width + margin;

            // If the column is too narrow, it is widened to the control width plus 40. For
            // example, a 130 column and a 100 control give 130 <= 140, so the column becomes 140.
            if (max_width <= next_max_width)
            {
                UpdateColumnWidth(next_max_width);
            }
            else if (max_width - margin > current_width && current_width < max_width - margin - 15)
            {
                if(element is System.Windows.Controls.TextBlock)
                    (element as System.Windows.Controls.TextBlock).Width = max_width - margin;
                else if (element is System.Windows.Controls.TextBox)
                    (element as System.Windows.Controls.TextBox).Width = max_width - margin;
                else if (element is System.Windows.Controls.ComboBox)
                    (element as System.Windows.Controls.ComboBox).Width = max_width - margin;
                else if (element is System.Windows.Controls.Button)
                    (element as System.Windows.Controls.Button).Width = max_width - margin;
            }
        }

        private double GetColumnWidth()
        {
            double width = double.NaN;
            if (GetColumnWidthEvent != null) GetColumnWidthEvent(out width);
            return width;
        }

        private void UpdateColumnWidth(double width)
        {
            if (UpdateColumnWidthEvent != null) UpdateColumnWidthEvent(width);
        }

        private delegate void UpdateGridDelegate();

        /// <summary>
        /// Only a cell that is showing text is rebuilt, so a property change does not replace an
        /// open editor.
        /// </summary>
        private void UpdateGrid()
        {
            if (Children.Count > 0)
            {
                if (Children[0] is System.Windows.Controls.TextBlock)
                {
                    ChangeControl(CellComponentsTypes.Text);
                }
            }
        }

        public ItemListObject parentItemListObject
        {
            get { return (ItemListObject)GetValue(ItemListObjectProperty); }
            set { SetValue(ItemListObjectProperty, value); }
        }

        public CellComponentsTypes ComponentType
        {
            get { return (CellComponentsTypes)GetValue(ComponentTypeProperty); }
            set { SetValue(ComponentTypeProperty, value); }
        }

        private void ChangeControl(CellComponentsTypes newControl)
        {
            // Locked items may only be shown as text unless RUN-state loading is enabled; an
            // editor request for them is ignored and the current child stays.
            if (parentItemListObject.Item.Locked && newControl != CellComponentsTypes.Text && !App.Options.ParameterAndValueOptions.RUNStateLoadingEnabled)
                return;

            // Subscribes once to the bound object's PropertyChanged so that later value changes
            // refresh the text.
            AddValueChangedEvent();

            HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // Every branch starts from an empty grid and adds one child at Children[0], which
            // GetCurrentControl and Edit rely on.
            Children.Clear();

            if (newControl == CellComponentsTypes.Text)
            {
                System.Windows.Controls.TextBlock text = new System.Windows.Controls.TextBlock();
                
                text.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                text.Text = parentItemListObject.Item.ItemFormattedValue;
                // Clicking the text is what opens the editor, through text_MouseUp.
                text.MouseUp += new System.Windows.Input.MouseButtonEventHandler(text_MouseUp);
              
                Children.Add(text);

                text.Focus();
            }
            else if (newControl == CellComponentsTypes.Edit)
            {
                // Each editor branch announces through UserEditingValueEvent that editing has
                // started before it builds its control.
                if (UserEditingValueEvent != null) UserEditingValueEvent(parentItemListObject.Item.Drive);

                System.Windows.Controls.TextBox edit = new System.Windows.Controls.TextBox();
                
                edit.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                edit.Text = parentItemListObject.Item.ItemEditableValue;

                // LostFocus commits the typed value through LoadEditValueToDrive; KeyDown handles
                // Escape, PreviewKeyDown handles the arrow keys, and drops are blocked.
                edit.LostFocus += new RoutedEventHandler(edit_LostFocus);
                edit.KeyDown += new System.Windows.Input.KeyEventHandler(edit_KeyDown);
                edit.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(edit_PreviewKeyDown);
                edit.PreviewDrop += new DragEventHandler(edit_PreviewDrop);
                
                Children.Add(edit);
                // Selects all the text so that typing replaces the old value.
                edit.SelectAll();
                edit.Focus();
                
            }
            else if (newControl == CellComponentsTypes.Button)
            {
                if (UserEditingValueEvent != null) UserEditingValueEvent(parentItemListObject.Item.Drive);

                System.Windows.Controls.Button editButton = new System.Windows.Controls.Button();
                
                editButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                editButton.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_parameter_0051");
         
                // Shares edit_LostFocus, where LoadEditValueToDrive returns at once for a button.
                editButton.LostFocus += new RoutedEventHandler(edit_LostFocus);
                editButton.Click += new RoutedEventHandler(button_Click);
                
                Children.Add(editButton);
                editButton.Focus();
            }
            else if (newControl == CellComponentsTypes.Combo)
            {
                if (UserEditingValueEvent != null) UserEditingValueEvent(parentItemListObject.Item.Drive);
                
                int iteratorValue;
                int currentItem;
                string currentText, itemText;
                ComboBoxItem newBoxItem;

                System.Windows.Controls.ComboBox combo = new System.Windows.Controls.ComboBox();
                
                combo.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                combo.Items.Clear();

                // Without a CPTable the combo opens with no entries.
                if (parentItemListObject.CPTable != null)
                {
                    // Adds one entry for each integer from Min to Max that has text in CPTable and
                    // is visible. For example, Min 0 and Max 3 with no text for 2 give three
                    // entries.
                    for (iteratorValue = Convert.ToInt32(parentItemListObject.Min); iteratorValue <= Convert.ToInt32(parentItemListObject.Max); iteratorValue++)
                    {
                        currentText = string.Empty;

                        if (parentItemListObject.CPTable.GetText(iteratorValue, ref currentText) && parentItemListObject.CPTable.IsVisible(iteratorValue))
                        {
                            newBoxItem = new ComboBoxItem();
                            newBoxItem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                            newBoxItem.VerticalContentAlignment = VerticalAlignment.Center;
                            newBoxItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            newBoxItem.VerticalAlignment = VerticalAlignment.Center;
                            
                            newBoxItem.Name = "AddedBoxItem" + iteratorValue.ToString();
                            newBoxItem.Content = currentText.ToString();
                            
                            combo.Items.Add(newBoxItem);

                            itemText = string.Empty;
                            currentItem = 0;
                                                    
                            // Preselects the entry whose text equals the text of the current
                            // value. A current value that is not an integer leaves nothing
                            // selected.
                            if (Int32.TryParse(parentItemListObject.UnformattedValue, out currentItem))
                            {
                                if (parentItemListObject.CPTable.GetText(currentItem, ref itemText) && currentText == itemText)
                                    combo.SelectedItem = newBoxItem;
                            }
                        }
                    }
                }
                
                // The handlers are attached only after filling, so the preselection does not
                // trigger combo_SelectionChanged.
                combo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(combo_SelectionChanged);
                combo.KeyDown += new System.Windows.Input.KeyEventHandler(combo_KeyDown);
                combo.DropDownOpened += new EventHandler(combo_DropDownOpened);
                combo.DropDownClosed += new EventHandler(combo_DropDownClosed);

                Children.Add(combo);
                // Opening the drop-down raises DropDownOpened, which sets m_comboHasFocus.
                combo.IsDropDownOpen = true;
                combo.Focus();
            }

            // Sizes whichever child was just added.
            UIElement element = GetCurrentControl();
            UpdateWidths(ref element);
        }

        /// <summary>
        /// Runs the item's button action, then returns to text without raising LoadValueEvent.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            parentItemListObject.Item.ButtonPressed();
            ChangeControl(CellComponentsTypes.Text);
            if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
        }

        private UIElement GetCurrentControl()
        {
            if (Children.Count > 0) return Children[0];
            return null;
        }

        /// <summary>
        /// Also opens the editor for any key when the current child is not a text box; when a text
        /// box is open, only Return passes.
        /// </summary>
        public void Edit(KeyEventArgs e)
        {
            //This function is for listening to e.Key == ENTER or F2 on the listview items
            if ((Children.Count > 0 && !(Children[0] is System.Windows.Controls.TextBox)) || e.Key == Key.Return)
                text_MouseUp(null, null);
        }

        /// <summary>
        /// PropertyChanged may arrive off the UI thread, so UpdateGrid is queued on the dispatcher
        /// when direct access is not allowed.
        /// </summary>
        private void parentItemListObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                UpdateGrid();
            }
            else
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateGridDelegate(UpdateGrid));
            }
        }

        private void combo_KeyDown(object o, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string cpTableText = string.Empty;
                int currentItem = 0;

                // Return is ignored while the current value does not parse as an integer.
                if (!Int32.TryParse(parentItemListObject.UnformattedValue, out currentItem))
                    return;

                if (parentItemListObject.CPTable != null)
                    parentItemListObject.CPTable.GetText(currentItem, ref cpTableText);

                // With nothing selected, or an entry with no content, the combo stays open.
                if ((o as ComboBox).SelectedIndex == -1)
                    return;

                if (((ComboBoxItem)(o as ComboBox).Items[(o as ComboBox).SelectedIndex]).Content == null)
                    return;

                string boxAssigned = (string)((ComboBoxItem)(o as ComboBox).Items[(o as ComboBox).SelectedIndex]).Content;
                int boxValue = 0;

                // Maps the entry's text back to its numeric value through CPTable.
                parentItemListObject.CPTable.GetValue(boxAssigned, ref boxValue);
                // The value is stored before the switch to text; LoadValueEvent and then
                // FocusUIEvent follow.
                parentItemListObject.Value = Convert.ToString(boxValue);
                ChangeControl(CellComponentsTypes.Text);
                if (LoadValueEvent != null) LoadValueEvent(parentItemListObject.Item.Drive);
                if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
            }
            if (e.Key == Key.Escape)
            {
                // Cancels: the flag makes cell_LostFocus skip its own switch when focus leaves.
                m_escPressed = true;
                ChangeControl(CellComponentsTypes.Text);
                if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
            }
        }

        private void combo_DropDownOpened(object sender, EventArgs e)
        {
            m_comboHasFocus = true;
        }

        private void combo_DropDownClosed(object sender, EventArgs e)
        {
            m_comboHasFocus = false;
        }

        private void combo_SelectionChanged(object o, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing the selection (index -1) does nothing.
            if ((o as ComboBox).SelectedIndex != -1)
            {
                string cpTableText = string.Empty;
                int currentItem = 0;
               
                if (!Int32.TryParse(parentItemListObject.UnformattedValue, out currentItem))
                    return;
                
                parentItemListObject.CPTable.GetText(currentItem, ref cpTableText);

                string boxAssigned = (string)((ComboBoxItem)(o as ComboBox).Items[(o as ComboBox).SelectedIndex]).Content;

                // Picking the entry that already matches the current value does nothing and keeps
                // the combo open.
                if (cpTableText != boxAssigned)
                {
                    int boxValue = 0;

                    parentItemListObject.CPTable.GetValue(boxAssigned, ref boxValue);
                    
                    // The mapped value is stored only when it lies within Min..Max inclusive, but
                    // the cell returns to text either way.
                    if (boxValue <= Convert.ToInt32(parentItemListObject.Max) && boxValue >= Convert.ToInt32(parentItemListObject.Min))
                        parentItemListObject.Value = Convert.ToString(boxValue);

                    ChangeControl(CellComponentsTypes.Text);
                    if (LoadValueEvent != null) LoadValueEvent(parentItemListObject.Item.Drive);
                    if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
                }
            }
        }

        private void cell_LostFocus(object o, System.Windows.RoutedEventArgs e)
        {
            if (!m_comboHasFocus) //Active combobox has priority. Child wins.
            {
                // An Escape that was just handled uses up the flag here, and the current control
                // is kept.
                if (m_escPressed)
                {
                    m_escPressed = false;
                    return;
                }

                // Any other loss of focus ends editing without storing a value here; the combo and
                // text box commit in their own handlers.
                ChangeControl(CellComponentsTypes.Text);
                if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
            }
        }
        
        /// <summary>
        /// A TextBox subclass whose key overrides only call the base handlers.
        /// </summary>
        private class ExBox : System.Windows.Controls.TextBox
        {
            protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
            {
                base.OnPreviewKeyDown(e);
            }

            protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
            {
                base.OnKeyDown(e);
            }
        }

        private void edit_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Up or Down ends editing: the cell returns to text and focus goes back through
            // FocusUIEvent.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                ChangeControl(CellComponentsTypes.Text);
                if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
            }
        }
        
        private void edit_KeyDown(object o, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                m_escPressed = true;
                ChangeControl(CellComponentsTypes.Text);
                if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
            }
        }

        private void edit_LostFocus(object o, System.Windows.RoutedEventArgs e)
        {
            // After Escape, the typed value is discarded.
            if (m_escPressed)
            {
                m_escPressed = false;
                return;
            }
                       
            LoadEditValueToDrive(o);
        }

        private void edit_PreviewDrop(object sender, DragEventArgs e)
        {
            // Blocks drag-and-drop into the text box, so values arrive only by typing.
            e.Handled = true;
        }

        /// <summary>
        /// Validates the edited text and writes it to the item. Any exception is logged with the
        /// module, table and row. Afterwards the cell returns to text, except on the early returns.
        /// </summary>
        private void LoadEditValueToDrive(object o)
        {
            try
            {
                // A button carries no text; returning here also skips the switch back to text.
                if (o is System.Windows.Controls.Button)
                    return;

                int iecType = 0;

                if (parentItemListObject.Item.GetValueIECType(ref iecType))
                {
                    // Special types are edited in the modal editor in text_MouseUp, so reaching
                    // this point with one is logged.
                    if (m_converter.IsSpecialType(iecType))
                        throw new Exception("Can not edit special types in textbox!");

                    // IEC types between 800 and 900 are length-limited text, with a limit of the
                    // type minus 800; for example, 832 allows 32 characters. Longer text is not
                    // stored.
                    if (parentItemListObject.Item.ItemIECType > 800 && parentItemListObject.Item.ItemIECType < 900)
                    {
                        int maxlen = parentItemListObject.Item.ItemIECType - 800;

                        if ((o as System.Windows.Controls.TextBox).Text.Length <= maxlen)
                        {
                            parentItemListObject.Item.ItemEditableValue = (o as System.Windows.Controls.TextBox).Text;
                            
                            if (LoadValueEvent != null) LoadValueEvent(parentItemListObject.Item.Drive);
                        }
                    }
                    else
                    {
                        string errorText = string.Empty;
                        object convertedValue = null;

                        double enteredValue = 0;
                        double newValue = 0;

                        // Input that is not a number returns without logging and without switching
                        // back to text.
                        if (!Double.TryParse((o as System.Windows.Controls.TextBox).Text, out enteredValue))
                            return;

                        //Convert entered value to the form used in the drive
                        newValue = enteredValue * Math.Pow(10, parentItemListObject.Item.EditableDecimals);
                        
                        //Round the value
                        newValue = Math.Round(newValue, 0);

                        // For example, 1.25 with 2 editable decimals becomes 125, and the
                        // converter checks that scaled value against the IEC type; the item later
                        // receives the unscaled 1.25.
                        if (m_converter.ValidateValue(iecType, newValue.ToString(), ref convertedValue, out errorText))
                        {
                            //Ignore min and max limits. 
                            bool value_valid = false;
                            
                            // Min and Max are skipped only for an offline drive when the option
                            // allows it; otherwise the unscaled entry must lie within Min..Max
                            // inclusive.
                            if (App.Options.ParameterAndValueOptions.IgnoreMinMaxLimits && !parentItemListObject.Item.Drive.IsOnline)
                                value_valid = true;
                            else if (enteredValue <= Convert.ToDouble(parentItemListObject.Max) && enteredValue >= Convert.ToDouble(parentItemListObject.Min))
                                value_valid = true;

                            if (value_valid)
                            {
                                parentItemListObject.Item.ItemEditableValue = Convert.ToString(enteredValue);
                                if (LoadValueEvent != null) LoadValueEvent(parentItemListObject.Item.Drive);
                            }
                        }
                    }
                }
                else
                    throw new Exception("Item IEC type not found.");
            }
            catch (Exception ex)
            {
                // The log entry joins the MCC1 definition text with the module, table and row so
                // that the parameter can be located.
                EventStorage.AddEvent(new DCTEvent(
                    EventDefinitionManager.GetDefinitionText("MCC1") +
                    " (M=" + parentItemListObject.Item.Module + ", T=" + parentItemListObject.Item.Table + ", R=" + parentItemListObject.Item.Row + ")" +
                    EventDefinitionManager.FormatException(ex.Message), parentItemListObject.Item.Drive.DriveName, DCTEvent.EventType.SYSTEM));
            }

            // Reached after a commit, after a rejected value, or after a logged exception.
            ChangeControl(CellComponentsTypes.Text);
            if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
        }

        private void text_MouseUp(object oo, System.Windows.Input.MouseEventArgs ee)
        {
            if (parentItemListObject.Item == null)
                return;

            // Items that are not parameters do not open an editor.
            if (parentItemListObject.Item.IsParameter())
            {
                if (parentItemListObject.Item.ISSpecialType)
                {
                    try
                    {
                        object originalObject = null;
                        originalObject = parentItemListObject.Item.ItemValueAsArrayForSpecialType;

                        // The editor works on a copy, so the original bytes stay available for the
                        // comparison afterwards.
                        byte[] tempArray = new byte[(originalObject as byte[]).Length];
                        System.Array.Copy(originalObject as byte[], tempArray, tempArray.Length);

                        System.Windows.Window mainWindow = Application.Current.MainWindow;
                       
                        if (UserEditingValueEvent != null) UserEditingValueEvent(parentItemListObject.Item.Drive);
                        global::App.Drives.ValueEditorWindow sTypeEditor = new global::App.Drives.ValueEditorWindow(ref tempArray, parentItemListObject.Item.ItemIECType, parentItemListObject.Item.SpecialFormat, parentItemListObject.Item.Drive, parentItemListObject.Item);
                        sTypeEditor.ShowInTaskbar = true;
                        // The window is modal, so the comparison below runs only after it closes.
                        sTypeEditor.ShowDialog();

                        //if arrays are not same
                        bool changed = false;

                        // Any differing byte counts as a change; an unchanged array writes nothing
                        // and skips LoadValueEvent.
                        for (int i = 0; i < tempArray.Length; i++)
                        {
                            if (tempArray[i] != (originalObject as byte[])[i])
                            {
                                changed = true;
                                break;
                            }
                        }

                        if (changed)
                        {
                            //new Value
                            parentItemListObject.ValueAsArray = tempArray;
                            if (LoadValueEvent != null) LoadValueEvent(parentItemListObject.Item.Drive);
                        }

                        if (FocusUIEvent != null) FocusUIEvent(parentItemListObject.Item.Drive);
                    }
                    catch (Exception ex)
                    {
                        // Failures, such as a value that is not a byte array, are logged, and the
                        // cell keeps its current control.
                        EventStorage.AddEvent(new DCTEvent(
                            EventDefinitionManager.GetDefinitionText("MCC2") +
                            EventDefinitionManager.FormatException(ex.Message), parentItemListObject.Item.Drive.DriveName, DCTEvent.EventType.ERROR));
                    }

                    return;
                }

                // Ordinary parameters open the editor chosen by ComponentType.
                ChangeControl(this.ComponentType);
            }
        }

        private void AddValueChangedEvent()
        {
            if (!m_valueChangedEventAdded)
            {
                parentItemListObject.PropertyChanged += new PropertyChangedEventHandler(parentItemListObject_PropertyChanged);
                m_valueChangedEventAdded = true;
            }
        }

        private static void OnControlChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiComponentCell multiComponentCell = d as MultiComponentCell;
            multiComponentCell.ChangeControl(CellComponentsTypes.Text);
        }
    }
}
