/*
 * A window for editing one parameter value that lives in a byte buffer owned by the caller. The
 * constructor keeps a copy of that buffer and reads the format for the given index. It then builds
 * one row per root element: a min block, a max block, a name block, and either a text box or a
 * SourceComboBox. Every edit runs through ProcessBoxChanges, which checks the range, converts the
 * text to IEC bytes, writes them straight into the caller's buffer and then refreshes the preview.
 * Cancel copies the saved bytes back, and OK just closes. The four stack panels are filled in
 * lockstep, so a control's index in valueStackPanel also finds its min and max blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.IO;

using CommUtils;
using GalbeVan;
using DCT;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for ParameterEditor.xaml
    /// </summary>
    public partial class ValueEditorWindow : Window
    {

        // box/resize constants
        // ----------------------------
        private const string m_EditBoxName = "Editbox";
        /// <summary>
        /// Each control name is one of these prefixes followed by the element number.
        /// ProcessBoxChanges strips the prefix to get the number back, so "Editbox3" gives element
        /// 3.
        /// </summary>
        private const string m_ComboBoxName = "ComboBox";
        private const string m_MinBlockName = "Minbox";
        private const string m_MaxBlockName = "Maxbox";
        private const string m_NotAvailableText = "N/A";

        /// <summary>
        /// This height applies to the min, max and name blocks. The value controls set their height
        /// of 22 directly.
        /// </summary>
        private const int m_blockHeigth = 22;

        /// <summary>
        /// These are the routed commands for the OK and Cancel buttons. The Execute and CanExecute
        /// handlers further down decide what they do and when they are enabled.
        /// </summary>
        public static RoutedUICommand OKButtonCmd = new RoutedUICommand();
        public static RoutedUICommand CancelButtonCmd = new RoutedUICommand();

        /// <summary>
        /// This field holds the caller's array itself, not a copy. Every successful write in
        /// ProcessBoxChanges changes the caller's data at once, before OK is pressed.
        /// </summary>
        private Byte[] m_ziel;

        /// <summary>
        /// This is a copy of the buffer taken in the constructor. CancelButtonCmdExecute copies it
        /// back into m_ziel to undo all edits.
        /// </summary>
        private byte[] m_ChecksumTab;

        /// <summary>
        /// The index passed to the constructor. It selects the format information used for the
        /// header preview and for the member layout.
        /// </summary>
        private int m_offset;

        private IECTypeConverter m_converter = new IECTypeConverter();
        private SpecialDataTypeFormatManager m_FormatManager = null;
        private SpecialDataTypeFormatInfo m_format;
        private Drive m_NumberBoxSource;
        private Item m_Item;

        private string pTextElementName = "";

        /// <summary>
        /// Maps each element number to its last accepted text. InitializeBlocks fills it for text
        /// boxes and ProcessBoxChanges replaces the entry after each successful conversion.
        /// </summary>
        private Hashtable m_CurrentBufferValueDict = new Hashtable();
        /// <summary>
        /// Holds one ValidatedValue per text box, added by BindingSyntax. IsValueValid walks this
        /// list to enable or disable OK.
        /// </summary>
        private IList<ValidatedValue> validationRules = new List<ValidatedValue>();

        // ----------------------------

        public ValueEditorWindow(ref byte[] ziel, int index, string textId, Drive drive, Item item)
        {
            // InitializeComponent must run first, because LoadFormat and InitializeBlocks use the
            // buttons, labels and stack panels it creates.
            InitializeComponent();

            LoadFormat();

            // The snapshot must be taken before any edit can write to the buffer. It is the only
            // state Cancel can restore.
            m_ChecksumTab = new byte[ziel.Length];
            m_ziel = ziel;//reference to target buffer
            Array.Copy(m_ziel, m_ChecksumTab, m_ziel.Length);
            m_ziel = ziel;
            m_offset = index;
            m_FormatManager = drive.SDTFormatManager;
            m_NumberBoxSource = drive;
            pTextElementName = textId;
            // InitializeBlocks reads the member layout and the IsTable flag from this format
            // object.
            m_format = m_FormatManager.GetSpecialDataTypeFormatInformation(index);
            m_Item = item;

            // The header and the blocks depend on m_ziel, m_offset, m_FormatManager,
            // pTextElementName, m_format and m_Item, so these calls must come after all the
            // assignments above.
            InitializeHeader();
            InitializeBlocks();
        }

        #region Properties
        //--------------------------------------

        private bool IsValueValid
        {
            // Returns false at the first rule whose HasError is false, and true when every rule
            // reports true. It also returns true when the list is empty, for example when every
            // row is a combo box. OKButtonCmdCanExecute uses this result.
            get
            {
                foreach (ValidatedValue rule in validationRules)
                {
                    if (!rule.HasError)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        //--------------------------------------
        #endregion

        #region Methods
        //--------------------------------------
        private void LoadFormat()
        {
            try
            {
                // Loads the icon from Icon.ico in the application's base directory.
                this.Icon = RendaNia.WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Icon.ico"));

                // Applies the window texts from the language currently set on the application.
                this.SetLanguageDictionary(global::DCT.App.Language);
     
            }
            catch (Exception ex)
            {
                // Any failure here is rethrown with only the inner message kept, and the
                // constructor fails with it.
                throw new Exception("Loading Parameter Format Failed! " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the texts of the window from the specified localization
        /// </summary>
        /// <param name="localizer">The localization that provides the texts of the window</param>
        private void SetLanguageDictionary(LanguageManager localizer)
        {
            try
            {
                //Set title to the language selected
                this.Title = localizer.GetValueFromLanguageFileByID("S_PE_Title");

                //Change the word on the button the language selected
                this.okButton.Content = localizer.GetValueFromLanguageFileByID("lang_text_dct_0146");
                this.cancelButton.Content = localizer.GetValueFromLanguageFileByID("lang_text_dct_0147");

                //Change the word on the column header labels
                nameLabel.Text = localizer.GetValueFromLanguageFileByID("S_PE_Heading_1");
                minLabel.Text = localizer.GetValueFromLanguageFileByID("S_Min");
                maxLabel.Text = localizer.GetValueFromLanguageFileByID("S_Max");
                unitLabel.Text = localizer.GetValueFromLanguageFileByID("S_Value");
            }
            catch (Exception ex)
            {
                // LoadFormat wraps this exception again, so the final message carries both
                // prefixes.
                throw new Exception("Loading Language Failed in the Parameter Editor: " + ex.Message);
            }
        }
        private void InitializeHeader()
        {
            // Formats the whole value from the current buffer contents. It runs once at startup
            // and again after every edit attempt, so the preview always shows what is stored in
            // m_ziel.
            string text = m_FormatManager.GetSpecialDataTypeFormatInformation(m_offset).GetFormattedValue(m_ziel, pTextElementName);
            valuePreviewText.Text = text;
            // Asks WPF to query every command's CanExecute again, so the OK button's state follows
            // the latest validation result.
            CommandManager.InvalidateRequerySuggested();
        }

        private void InitializeBlocks()
        {
            try
            {
                // get ordered list of root elements (base types)
                FormatRuleManager eim = null;
                // When a text element name was given, the rule manager is built from it; otherwise
                // it is built from the format string. Either way it supplies the element numbers
                // and the per-element rules.
                if (String.Empty != pTextElementName)
                    eim = new FormatRuleManager(m_FormatManager, pTextElementName);
                else
                    eim = new FormatRuleManager(m_FormatManager, m_format.FormatString);
                // Each entry is an element number counting from 1, and each one becomes one row in
                // all four stack panels.
                List<int> elements = eim.GetMElementSelectorValues();

                TextBlock Minbox;
                TextBlock Maxbox;
                int descriptorIndex;

                // for each root element, configure a value control for use in the ParameterEditor
                foreach (int byteoffset in elements)
                {
                    // create block elements for min and max value
                    if (!m_format.IsTable())
                    {
                        // For a structured value, min and max start as N/A. They are replaced by
                        // the same member decoded from the item's min and max arrays when those
                        // arrays exist.
                        Minbox = new TextBlock();
                        Minbox.Name = m_MinBlockName + byteoffset.ToString();
                        Minbox.Text = m_NotAvailableText;
                        Minbox.Height = m_blockHeigth;
                        Minbox.Margin = new Thickness(5, 5, 5, 5);
                        Maxbox = new TextBlock();
                        Maxbox.Name = m_MaxBlockName + byteoffset.ToString();
                        Maxbox.Text = m_NotAvailableText;
                        Maxbox.Height = m_blockHeigth;
                        Maxbox.Margin = new Thickness(5, 5, 5, 5);

                        // we have min/max values from Layer3.Item (meta data info)
                        if (m_Item != null)
                        {
                            Byte[] temparray = null;
                            if (m_Item.ItemMinAsArray != null)
                            {
                                temparray = m_Item.ItemMinAsArray;
                            }

                            Byte[] memarray = null;
                            if (m_Item.ItemMaxAsArray != null)
                            {
                                memarray = m_Item.ItemMaxAsArray;
                            }

                            if (temparray != null)
                            {
                                // Decodes the member at this element from the min array with the
                                // same format that is used for the current value.
                                Minbox.Text = m_format.GetMemberValueAsString(temparray, pTextElementName, byteoffset);
                            }

                            if (memarray != null)
                            {
                                Maxbox.Text = m_format.GetMemberValueAsString(memarray, pTextElementName, byteoffset);
                            }
                        }

                        // Root element indexes count from 1 while Members counts from 0. For
                        // example, element 3 uses Members[2].
                        descriptorIndex = byteoffset - 1;
                    }
                    // we have not calculated the number of min/max elements
                    else
                    {
                        // For a table, the item's ItemMin and ItemMax strings apply to every
                        // element alike. descriptorIndex is 0 because all table elements share the
                        // type in Members[0].
                        Minbox = new TextBlock();
                        Minbox.Name = m_MinBlockName + byteoffset.ToString();
                        Minbox.Text = m_NotAvailableText;
                        Minbox.Height = m_blockHeigth;
                        Minbox.Margin = new Thickness(5, 5, 5, 5);
                        Maxbox = new TextBlock();
                        Maxbox.Name = m_MaxBlockName + byteoffset.ToString();
                        Maxbox.Text = m_NotAvailableText;
                        Maxbox.Height = m_blockHeigth;
                        Maxbox.Margin = new Thickness(5, 5, 5, 5);
                        if (m_Item != null)
                        {
                            Minbox.Text = m_Item.ItemMin;
                            Maxbox.Text = m_Item.ItemMax;
                        }

                        descriptorIndex = 0;
                    }                     

                    // Adding the min and max blocks in the same order as the value controls keeps
                    // row indexes aligned. ProcessBoxChanges depends on this.
                    minStackPanel.Children.Add(Minbox);
                    maxStackPanel.Children.Add(Maxbox);

                    // create another block element to show (optional) Id
                    TextBlock CurrentId = new TextBlock();
                    // The row label is the member's name; an empty name is shown as N/A.
                    CurrentId.Text = m_format.Members[descriptorIndex].MemberName;
                    if (CurrentId.Text == "")
                    {
                        CurrentId.Text = m_NotAvailableText;
                    }
                    CurrentId.Height = m_blockHeigth;
                    CurrentId.Margin = new Thickness(5, 5, 5, 5);
                    int comboindex = unitStackPanel.Children.Add(CurrentId);

                    // create Value control
                    FormatRule options = eim.GetRule(byteoffset);

                    // When the rule has a conversion pair table, the row gets a combo box of
                    // allowed values; otherwise it gets a free text box.
                    if (options.GetConvPairtable != null)
                    {

                        SourceComboBox dummy = new SourceComboBox(options.GetConvPairtable);
                        // The combo box is filled before the SelectionChanged handler is attached.
                        // Selection events raised while the items are added therefore never reach
                        // ProcessBoxChanges.
                        InitializeComboBoxValues(byteoffset, options.GetConvPairtable, ref dummy, Minbox.Text, Maxbox.Text);
                        dummy.Name = m_ComboBoxName + byteoffset.ToString();

                        dummy.SelectionChanged += new SelectionChangedEventHandler(ValueBox_SelectionChanged);

                        dummy.Height = 22;
                        dummy.Margin = new Thickness(5, 5, 5, 5);
                        int i = valueStackPanel.Children.Add(dummy);
                    }
                    else
                    {
                        TextBox dummy = new TextBox();
                        // The text box's Text is bound to a new ValidatedValue that holds the
                        // current member value and the parsed limits. BindingSyntax also adds that
                        // rule to validationRules.
                        this.BindingSyntax<TextBox>(dummy, TextBox.TextProperty, m_format.GetMemberValueAsString(m_ziel, pTextElementName, byteoffset),
                            Minbox.Text, Maxbox.Text);
                        // Records the starting text. Hashtable.Add throws if an element number
                        // repeats, and that error is rewrapped by the catch below.
                        m_CurrentBufferValueDict.Add(byteoffset, dummy.Text);

                        dummy.Name = m_EditBoxName + byteoffset.ToString();

                        // Both handlers call ProcessBoxChanges, so the buffer is updated on every
                        // key release as well as when the box loses focus.
                        dummy.LostFocus += new RoutedEventHandler(this.ValueBox_LostFocus);
                        dummy.KeyUp += new KeyEventHandler(this.ValueBox_KeyUp);


                        dummy.Height = 22;
                        dummy.Margin = new Thickness(5, 5, 5, 5);
                        int i = valueStackPanel.Children.Add(dummy);
                    }
                }

                // Puts keyboard focus on the first value control, if there is one.
                if (valueStackPanel.Children.Count > 0)
                {
                    ((Control)valueStackPanel.Children[0]).Focus();
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the inner message, which makes the constructor fail.
                throw new Exception("Exception at Function InitializeBlocks: " + ex.Message);
            }
            
        }

        /// <summary>
        /// test, is val between min and max?
        /// </summary>
        /// <param name="val">value to check</param>
        /// <param name="y">min</param>
        /// <param name="x">max</param>
        /// <returns>true if min <= val <= max</returns>
        private bool CheckRange(double val, double y, double x)
        {
            // Both bounds are inclusive: with min 0 and max 5, a value of 5 passes and 5.1 fails.
            // A NaN value always fails.
            if (val >= y && val <= x)
                return true;
            return false;
        }

        /// <summary>
        /// Adds one CpComboBoxItem for each visible value in the pair table. Only if both limit
        /// texts parse as numbers, values outside [min, max] are left out. For example, with min
        /// "10", max "20" and values 5, 15 and 25, only 15 is added; with "N/A" as a limit, every
        /// visible value is added.
        /// </summary>
        private void InitializeComboBoxValues(int index, ConvPairTable info, ref SourceComboBox combo, string minBoxValue, string maxBoxValue)
        {
            try
            {
                double tempMinNumber = 0;
                double tempMaxNumber = 0;
                bool ShowComboRangeLimited = false;

                if (Double.TryParse(minBoxValue, out tempMinNumber))
                    if (Double.TryParse(maxBoxValue, out tempMaxNumber))
                        ShowComboRangeLimited = true;

                List<int> ByteOffsetArray = info.GetValues();

                for (int i = 0; i < ByteOffsetArray.Count; i++)
                {
                    if (info.IsVisible(ByteOffsetArray[i]))
                    {

                        // An item starts selected when its decimal text equals the member's
                        // current value as read from the buffer.
                        string currentValueString = m_format.GetMemberValueAsString(m_ziel, pTextElementName, index);
                        if (ShowComboRangeLimited)
                        {
                            // we want a range limited lists here ... do not show ALL available values, but only those greater and lower than a treshhold

                            if (CheckRange(Convert.ToDouble(ByteOffsetArray[i]), tempMinNumber, tempMaxNumber))
                            {
                                bool valueState = false;

                                // this value is the currently active element, select it
                                if (ByteOffsetArray[i].ToString().Equals(currentValueString))
                                    valueState = true;

                                string comboComment = string.Empty;
                                // The display text comes from GetText through its ref parameter.
                                bool dummy = info.GetText(ByteOffsetArray[i], ref comboComment);

                                CPComboItem itemTemp = new CPComboItem(comboComment, ByteOffsetArray[i], valueState);
                                // Content is bound to the item's name. IsSelected is bound
                                // two-way, so the user's selection is written back into the
                                // CPComboItem.
                                Binding itembind1 = new Binding(CPComboItem.m_strName);
                                Binding itembind2 = new Binding(CPComboItem.m_strSelect);
                                itembind1.Source = itemTemp;
                                itembind2.Source = itemTemp;
                                itembind2.Mode = BindingMode.TwoWay;

                                // The CpComboBoxItem keeps a reference to its CPComboItem.
                                // ProcessBoxChanges reads the numeric value from SelectedItem
                                // through it.
                                ComboBoxItem newComboBoxItem = new CpComboBoxItem(itemTemp);


                                BindingExpressionBase bindingExpressionTemp = newComboBoxItem.SetBinding(ComboBoxItem.ContentProperty, itembind1);
                                BindingExpressionBase bindingExpressionTemp1 = newComboBoxItem.SetBinding(ComboBoxItem.IsSelectedProperty, itembind2);

                                int result = combo.Items.Add(newComboBoxItem);
                            }
                        }
                        else
                        {
                            // we are showing all available ComboBox values

                            bool valueState = false;

                            // this value is the currently active element, select it
                            if (ByteOffsetArray[i].ToString().Equals(currentValueString))
                                valueState = true;

                            string comboComment = string.Empty;
                            bool dummy = info.GetText(ByteOffsetArray[i], ref comboComment);

                            CPComboItem itemTemp = new CPComboItem(comboComment, ByteOffsetArray[i], valueState);
                            Binding itembind1 = new Binding(CPComboItem.m_strName);
                            Binding itembind2 = new Binding(CPComboItem.m_strSelect);
                            itembind1.Source = itemTemp;
                            itembind2.Source = itemTemp;
                            itembind2.Mode = BindingMode.TwoWay;

                            ComboBoxItem newComboBoxItem = new CpComboBoxItem(itemTemp);


                            BindingExpressionBase bindingExpressionTemp = newComboBoxItem.SetBinding(ComboBoxItem.ContentProperty, itembind1);
                            BindingExpressionBase bindingExpressionTemp1 = newComboBoxItem.SetBinding(ComboBoxItem.IsSelectedProperty, itembind2);

                            int result = combo.Items.Add(newComboBoxItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception at InitializeComboBox: " + ex.Message);
            }
        }

        /// <summary>
        /// All three control events lead to the same update path.
        /// </summary>
        private void ValueBox_KeyUp(object sender, KeyEventArgs e)
        {
            this.ProcessBoxChanges(sender);
        }
        private void ValueBox_LostFocus(object sender, RoutedEventArgs e)
        {

            this.ProcessBoxChanges(sender);
        }
        private void ValueBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            this.ProcessBoxChanges(sender);
        }

        /// <summary>
        /// Inserts a validation rule from a Binding expression.    
        /// </summary>
        /// <param name="elem">The WPF Control that is used to show the values</param>
        /// <param name="prop">The Property to use in the WPF Control</param>
        /// <param name="data">The data that is shown in the Wpf Control</param>
        /// <param name="TextBlockMin">The minimum value it can be used</param>
        /// <param name="TextBlockMax">The maximum value it can be used</param>
        private void BindingSyntax<T>(T elem, DependencyProperty prop, string data, string TextBlockMin, string TextBlockMax) where T : Control
        {
            // Limits that do not parse, such as N/A, are passed as null, so ValidatedValue
            // receives no bound on that side.
            double tempMinNumber = 0;
            double? nullableMin = null;
            if (Double.TryParse(TextBlockMin, out tempMinNumber))
                nullableMin = tempMinNumber;

            double tempMaxNumber = 0;
            double? nullableMax = null;
            if (Double.TryParse(TextBlockMax, out tempMaxNumber))
                nullableMax = tempMaxNumber;

            Binding binding = new Binding();

            // The PropertyChanged trigger writes every keystroke into ValidatedValue.Value.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            ValidatedValue aRule = new ValidatedValue(data, nullableMin, nullableMax);

            binding.Source = aRule;
            binding.Path = new PropertyPath("Value");
            // ValidatesOnDataErrors makes the binding ask the IDataErrorInfo indexer after each
            // update. NotifyOnValidationError raises the Validation.Error event when that indexer
            // reports a message.
            binding.ValidatesOnDataErrors = true;
            binding.NotifyOnValidationError = true;

            BindingExpressionBase bindingExpressionTemp = elem.SetBinding(prop, binding);

            validationRules.Add(aRule);

        }


        /// <summary>
        /// Gets the element number from the control's name and reads the new text or the selected
        /// item's value. It finds the limits through the control's index in valueStackPanel. Then
        /// it range-checks the value, converts it to the IEC type and copies the bytes into m_ziel.
        /// Any exception along the way, whether from the range check, a failed conversion or
        /// non-numeric text, ends this call's write without notice. The header is rebuilt either
        /// way.
        /// </summary>
        private void ProcessBoxChanges(object sender)
        {
            int Element = 0;
            int iecType = 0;

            string TempBoxValue = String.Empty;
            string TextBlockOldMin = String.Empty;
            string TextBlockOldMax = String.Empty;

            try
            {
                if (sender is TextBox)
                {
                    // Removes the prefix from the name, so "Editbox7" gives element 7.
                    Element = Convert.ToInt32(((TextBox)sender).Name.Replace(m_EditBoxName, ""));
                    TempBoxValue = ((TextBox)sender).Text.ToString();
                    // The min and max blocks are found at the same index the sender has in
                    // valueStackPanel.
                    TextBlockOldMin = ((TextBlock)minStackPanel.Children[valueStackPanel.Children.IndexOf((TextBox)sender)]).Text;
                    TextBlockOldMax = ((TextBlock)maxStackPanel.Children[valueStackPanel.Children.IndexOf((TextBox)sender)]).Text;
                }
                else if (sender is SourceComboBox)
                {
                    Element = Convert.ToInt32(((ComboBox)sender).Name.Replace(m_ComboBoxName, ""));
                    // SelectedItem is the CpComboBoxItem built in InitializeComboBoxValues, and
                    // its CPComboItem carries the numeric value.
                    CPComboItem temporaryItem = ((CpComboBoxItem)((ComboBox)sender).SelectedItem).ComboItem;
                    TempBoxValue = temporaryItem.Value.ToString();
                    TextBlockOldMin = ((TextBlock)minStackPanel.Children[valueStackPanel.Children.IndexOf((ComboBox)sender)]).Text;
                    TextBlockOldMax = ((TextBlock)maxStackPanel.Children[valueStackPanel.Children.IndexOf((ComboBox)sender)]).Text;
                }

                if (TempBoxValue == "") TempBoxValue = m_emptyString;
                // The check runs only when neither limit reads N/A. For example, with min 0 and
                // max 100, a value of 150 throws, and the buffer keeps its previous bytes.
                if (TextBlockOldMin != m_NotAvailableText && TextBlockOldMax != m_NotAvailableText)
                {
                    if (!CheckRange(Convert.ToDouble(TempBoxValue), Convert.ToDouble(TextBlockOldMin),
                        Convert.ToDouble(TextBlockOldMax)))
                    {
                        throw new Exception("Value out of Range!");
                    }
                }

                if (!m_format.IsTable())
                {
                    // calculate Offset by reading in real data                
                    TypeMemberInfo descriptor = m_format.Members[Element - 1];
                    // Element numbers count from 1, as in InitializeBlocks, so element 3 uses
                    // Members[2] and its IEC type.
                    iecType = descriptor.Type;

                    Byte[] destinationArray = null;
                    Boolean typeConverterisOk = m_converter.ConvertStringToType(TempBoxValue, iecType, ref destinationArray);

                    if (!typeConverterisOk)
                    {
                        throw new Exception("Value conversion failed!");
                    }

                    // The old entry is removed first because Hashtable.Add throws when the key
                    // already exists.
                    m_CurrentBufferValueDict.Remove(Element);
                    m_CurrentBufferValueDict.Add(Element, TempBoxValue);

                    Byte[] ConversionBuffer = destinationArray;

                    // The member's own Offset places the bytes. The IEC type size decides how many
                    // bytes are copied from the conversion result.
                    Int32 realoffset = m_format.Members[Element - 1].Offset;
                    Int32 realsize = m_converter.GetSizeInfoOfIECType(iecType);

                    Array.Copy(ConversionBuffer, 0, m_ziel, realoffset, realsize);
                }
                else
                {
                    // calculate offset by costly manual calculation
                    TypeMemberInfo descriptor = m_format.Members[0];
                    iecType = descriptor.Type;

                    // Every table element has the same type, so the offset is size times (element
                    // minus 1). With a 4-byte type, element 3 starts at byte 8.
                    int TypeSize = m_converter.GetSizeInfoOfIECType(iecType) * (Element - 1);
                    byte[] destinationArray = null;
                    Boolean typeConverterisOk = m_converter.ConvertStringToType(TempBoxValue, iecType, ref destinationArray);

                    if (!typeConverterisOk)
                    {
                        throw new Exception("Value conversion failed!");
                    }

                    // apply changes to Temporary Buffer [Editbox]
                    m_CurrentBufferValueDict.Remove(Element);
                    m_CurrentBufferValueDict.Add(Element, TempBoxValue);

                    // since we have no calculated type information, calculate everything by hand
                    Array.Copy(destinationArray, 0, m_ziel, TypeSize, m_converter.GetSizeInfoOfIECType(iecType));
                }

            }
            catch (Exception)
            {
            }

            // The header is rebuilt even after a failed edit. This also re-queries the commands so
            // the OK state is current.
            InitializeHeader();
        }



        /// <summary>
        /// Click on OK button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButtonCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // OK only closes the window, because the edits were already written into the caller's
            // buffer.
            Close();
        }

        /// <summary>
        /// function determines if buttons should be enabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButtonCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The OK button is enabled only while IsValueValid returns true.
            e.CanExecute = IsValueValid;
        }

        /// <summary>
        /// Click on cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButtonCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Restores the whole buffer from the snapshot taken in the constructor. This undoes
            // every write made by ProcessBoxChanges before the window closes.
            Array.Copy(m_ChecksumTab, m_ziel, m_ziel.Length);
            Close();
        }


        /// <summary>
        /// function determines if buttons should be enabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButtonCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cancel is always available.
            e.CanExecute = true;
        }
        #endregion

        #region Validation
        //--------------------------------------

        /// <summary>
        /// Value of an edit box together with its optional limits
        /// </summary>
        public partial class ValidatedValue : IDataErrorInfo
        {
            /// <summary>
            /// A null min or max means the matching limit text did not parse as a number.
            /// </summary>
            private double? m_min;
            private double? m_max;
            private string m_valuePropertyName;
            private string m_value;

            public ValidatedValue(string value, double? min, double? max)
            {
                m_min = min;
                m_max = max;
                Value = value;
                // The property name is taken from the expression, so HasError queries the indexer
                // with the name of Value.
                m_valuePropertyName = ObservableBase.GetPropertyName<string>(() => Value);
            }

            /// <summary>
            /// The setter raises no change notification, so changes made to Value in code after
            /// binding are not pushed to the text box.
            /// </summary>
            public string Value
            {
                get
                {
                    return m_value;
                }
                set
                {
                    m_value = value;
                }
            }

            /// <summary>
            /// Always null, so no object-level error is reported; only the per-property indexer
            /// takes part.
            /// </summary>
            public string Error
            {
                get
                {
                    return null;
                }
            }

            public override string ToString()
            {
                string text = Value;
                if (text == null)
                {
                    text = Value.ToString();
                }
                return text;
            }

            /// <summary>
            /// Returns true when the indexer gives null for the Value property and false when it
            /// gives a message. IsValueValid enables OK only when every rule returns true here.
            /// </summary>
            public bool HasError
            {
                get
                {
                    if (this[m_valuePropertyName] != null)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        //--------------------------------------
        #endregion
    }
}
