using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommUtils;
using DCT.LLP.Functionality.SubControls;
using RendaNia.UIComponents;
using GalbeVan;
using RendaNia.CustomEvents;
using InputMode = App.Drives.EditorMode;

// The Template.rt that connected with this class are persistent, from that reason all changes performed with this class
// need to be aligned with the Template.rt and vice versa.

namespace DCT.LLP.Functionality.Blocks
{
    /// <summary>
    /// Signal block whose value item ID is routed into an input; its Use-bit checkbox and the
    /// input's mode are kept in sync in both directions.
    /// </summary>
    public class LLPSignalBlock : RendaNia.Diagramming.BasicShape
    {
        #region Properties

        public Item ValueItem { get; set; }

        public LLPCurrentValueBlock LLPCurrentValueBlock
        {
            get
            {
                return m_currentValueBlock;
            }
            set
            {
                m_currentValueBlock = value;

                // Sets the back-reference as well; assigning null would throw.
                m_currentValueBlock.LLPSignalBlock = this;
            }
        }

        /// <summary>
        /// Gets or sets the value within Signal ID that should be sent to Input-module.
        /// </summary>
        public string ModeItemValue { get; set; }

        /// <summary>
        /// Gets or sets the value within Output Bit that is currently
        /// chosen within the Bit SubControl.
        /// </summary>
        public string BitItemValue { get; set; }        

        #endregion

        #region LoadValueDelegate Event definition

        public delegate void LoadValueDelegate(GalbeVan.Item item);
        public event LoadValueDelegate LoadValueEvent;
        
        #endregion

        private LLPCurrentValueBlock m_currentValueBlock;
        private BitSubControl m_bitSubControl;
        private CheckBox m_bitCheckBox;
        private GalbeVan.Item m_bitItem;

        #region Constructor

        public LLPSignalBlock() : base()
        {
            // Empty constructor
        }

        #endregion

        #region Initialize SubControls

        private void InitSubControls()
        {
            StackPanel thirdHorizontalStackPanel = (StackPanel)Template.FindName("ThirdStackPanel", this);

            // Remove old bit subcontrol in template, if it exists.
            if (thirdHorizontalStackPanel.Children.Count == 2)
            {
                thirdHorizontalStackPanel.Children.Remove(thirdHorizontalStackPanel.Children[1]);
            }

            if (m_bitItem != null)
            {
                // Add a new bit subcontrol with new Convpair table for current input block
                m_bitSubControl = new BitSubControl(m_bitItem);
                BitItemValue = m_bitItem.ItemValue;
                m_bitSubControl.SaveValue += new MultiControlGrid.SaveValueEventHandler(m_bitSubControl_SaveValue);
                m_bitSubControl.Editing += new MultiControlGrid.EditingEventHandler(m_subControl_Editing);
                this.SubControls.Add(m_bitSubControl);

                thirdHorizontalStackPanel.Children.Insert(1, m_bitSubControl.Grid);
            }
        }

        #endregion

        #region Save signal value and emit LoadValueEvent
        
        /// <summary>
        /// Saves a new value to the bitItem, but checking that the value is not the same as the one allready set, and that it is within
        /// the rules of convpairtable. Then invokes an event notifying that a new value has been set.
        /// </summary>
        /// <param name="itemValue">The value that should be saved in the bitItem.</param>
        private void SaveBitValue(string itemValue)
        {
            if (m_bitItem == null)
            {
                return;
            }

            if (itemValue == m_bitItem.ItemValue)
            {
                return;
            }

            IECTypeConverter converter = new IECTypeConverter();
            int iecType = 0;

            if (m_bitItem.GetValueIECType(ref iecType))
            {
                // save items with special or custom type
                if (converter.IsSpecialType(iecType))
                {
                    throw new Exception("Can not edit special types in textbox!");
                }
                else if (m_bitItem.ItemIECType > 800 && m_bitItem.ItemIECType < 900)
                {
                    int maxLength = m_bitItem.ItemIECType - 800;

                    if (itemValue.Length <= maxLength)
                    {
                        m_bitItem.ItemEditableValue = itemValue;

                        if (LoadValueEvent != null)
                        {
                            LoadValueEvent(m_bitItem);
                        }
                    }
                }
                // save non-special items
                else
                {
                    string errorText = string.Empty;
                    object newValue = null;
                    double itemValueDouble = 0;
                    double doubleSavableValue = 0;

                    if (!double.TryParse(itemValue, out itemValueDouble))
                    {
                        return;
                    }

                    doubleSavableValue = itemValueDouble * Math.Pow(10, m_bitItem.EditableDecimals);

                    doubleSavableValue = Math.Round(doubleSavableValue, 0);

                    // validate the new text value and set the value to the item 
                    if (converter.ValidateValue(iecType, doubleSavableValue.ToString(), ref newValue, out errorText) &&
                       (itemValueDouble <= Convert.ToDouble(m_bitItem.ItemMax)) && (itemValueDouble >= Convert.ToDouble(m_bitItem.ItemMin)))
                    {
                        m_bitItem.ItemEditableValue = Convert.ToString(itemValueDouble);

                        if (LoadValueEvent != null)
                        {
                            LoadValueEvent(m_bitItem);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Item IEC type not found.");
            }
        }

        #endregion

        #region Init this instance

        /// <summary>
        /// Needs exactly one parameter item and one value item; otherwise the checkbox is never found
        /// and later checkbox code would fail on a null reference.
        /// </summary>
        public void Init(ItemGroup itemGroup)
        {
            IList<Element> itemsOfTypeConvPair = itemGroup.Children.FindAll
                (e => e is GalbeVan.Item && ((GalbeVan.Item)e).IsParameter());

            // If we found exactly one CommPair
            if (itemsOfTypeConvPair.Count == 1)
            {
                IList<Element> itemsOfTypeOutput = itemGroup.Children.FindAll
                    (e => e is GalbeVan.Item && ((GalbeVan.Item)e).IsValue());

                // If we found exactly one Output
                if (itemsOfTypeOutput.Count == 1)
                {
                    // then assign and update
                    this.ValueItem = (GalbeVan.Item)itemsOfTypeOutput[0];
                    TextBlock signalTextBlock = (TextBlock)Template.FindName("SignalNameTextBlock", this);
                    signalTextBlock.Text = ValueItem.ItemName;

                    TextBlock signalIDTextBlock = (TextBlock)Template.FindName("ActualIDTextBlock", this);
                    signalIDTextBlock.Text = ValueItem.ItemID.ToString();
                    
                    m_bitCheckBox = (CheckBox)Template.FindName("UseBitCheckBox", this);
                    m_bitCheckBox.Checked += new RoutedEventHandler(UseBitCheckBox_Checked);
                    m_bitCheckBox.Unchecked += new RoutedEventHandler(UseBitCheckBox_Unchecked);

                    // Initialize ModeItemValue to contain ID = 1, while LLPInput initializes.
                    ModeItemValue = ((int)InputMode.ID).ToString();                    
                }
            }
        }

        #region Checkbox event handling

        /// <summary>
        /// This event handles when the checkbox is checked, and sets the ModeItemValue to match the Bit assignment.
        /// </summary>
        /// <param name="sender">The sender for this event</param>
        /// <param name="e">The eventargs that the event could contain (not used here).</param>
        private void UseBitCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ModeItemValue = ((int)InputMode.IDAndBit).ToString();

            if (m_currentValueBlock != null)
            {
                if (m_currentValueBlock.LLPInputLineBlock != null)
                {
                    if (m_currentValueBlock.LLPInputLineBlock.LLPInputBlock != null)
                    {
                        m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.SetModeValue(InputMode.IDAndBit);

                        // Re-saves the last bit chosen so that switching to bit mode also writes
                        // the bit to the input.
                        SaveBitValue(BitItemValue);
                    }
                }
            }
        }

        /// <summary>
        /// This event handles when the checkbox is unchecked, and sets the ModeItemValue to match the non Bit assignment.
        /// </summary>
        /// <param name="sender">The sender for this event</param>
        /// <param name="e">The eventargs that the event could contain (not used here).</param>
        private void UseBitCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ModeItemValue = ((int)InputMode.ID).ToString();

            if (m_currentValueBlock != null)
            {
                if (m_currentValueBlock.LLPInputLineBlock != null)
                {
                    if (m_currentValueBlock.LLPInputLineBlock.LLPInputBlock != null)
                    {
                        m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.SetModeValue(InputMode.ID);
                    }
                }
            }
        }

        #endregion

        private void m_subControl_Editing(object sender, bool editing)
        {
            FireEditingEvent(sender, editing);
        }

        /// <summary>
        /// Checked when the Bit subcontrol has a value saved within.
        /// </summary>
        /// <param name="sender">The sender in this case.</param>
        /// <param name="value">The value saved within the subcontrol.</param>
        private void m_bitSubControl_SaveValue(object sender, string value)
        {
            BitItemValue = value;            

            SaveBitValue(value);
        }

        /// <summary>
        /// Sets the connected Input block to a bit mode, depending on whether
        /// or not a bit has been chosen in the subcontrol.
        /// </summary>
        /// <param name="routed">Is this signalblock connected to an input block.</param>
        public void SetRouted(bool routed)
        {
            if (routed && m_currentValueBlock.LLPInputLineBlock != null && m_currentValueBlock.LLPInputLineBlock.LLPInputBlock != null &&
                m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.BitItem != null)
            {
                m_bitItem = m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.BitItem;

                m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.ModeChanged += new LLPInputBlock.ModeChangedEventHandler(LLPInputBlock_ModeChanged);
            }
            else
            {
                if (m_currentValueBlock.LLPInputLineBlock != null && m_currentValueBlock.LLPInputLineBlock.LLPInputBlock != null)
                {
                    m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.ModeChanged -= new LLPInputBlock.ModeChangedEventHandler(LLPInputBlock_ModeChanged);
                }
                m_bitItem = null;
            }

            InitSubControls();
        }

        private void LLPInputBlock_ModeChanged(object sender)
        {
            // Signal that this signalblock is connected to an incorrect inputblock, set that inputblock to show it is illegal 
            // for this signal to be connected to the current assigned signal.
            if (RoutedIncorrectly())
            {                
                // Lets the input announce its mode again so listeners can mark the wrong routing.
                m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.CheckMode();
            }

            // This input block is connected to the current signalblock, let it anounce its mode
            if (m_currentValueBlock.LLPInputLineBlock != null)
            {
                // Set mode within Bit subcontrol, but DON'T trigger event
                if (m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.Mode == InputMode.IDAndBit)
                {
                    // Handlers are detached around the change so that mirroring the input's mode
                    // does not write the mode back to it in a loop.
                    if (m_bitCheckBox.IsChecked.Value == false)
                    {
                        m_bitCheckBox.Checked -= UseBitCheckBox_Checked;
                        m_bitCheckBox.IsChecked = true;
                        m_bitCheckBox.Checked += UseBitCheckBox_Checked;                        
                        ModeItemValue = ((int)InputMode.IDAndBit).ToString();
                    }
                }

                if (m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.Mode == InputMode.ID)
                {
                    if (m_bitCheckBox.IsChecked.Value == true)
                    {
                        m_bitCheckBox.Unchecked -= UseBitCheckBox_Unchecked;
                        m_bitCheckBox.IsChecked = false;
                        m_bitCheckBox.Unchecked += UseBitCheckBox_Unchecked;                        
                        ModeItemValue = ((int)InputMode.ID).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Ticks the box without running the handler, for use during initialization when the mode
        /// is already stored.
        /// </summary>
        public void CheckBitCheckBox()
        {
            m_bitCheckBox.Checked -= UseBitCheckBox_Checked;
            m_bitCheckBox.IsChecked = true;
            m_bitCheckBox.Checked += UseBitCheckBox_Checked;            
        }
        
        /// <summary>
        /// Checks if this signal is connected to the correct inputblock.
        /// </summary>
        /// <returns>true if the connected input block holds another signal than this one, else false.</returns>
        public bool RoutedIncorrectly()
        {
            if (m_currentValueBlock.LLPInputLineBlock != null)
            {
                if (m_currentValueBlock.LLPInputLineBlock.LLPInputBlock.ValueItem.ItemValue != ValueItem.ItemID.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

    }
}
