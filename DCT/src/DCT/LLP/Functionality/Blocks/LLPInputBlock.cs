using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CommUtils;
using RendaNia.Diagramming.Connectors;
using RendaNia.UIComponents;
using GalbeVan;
using DCT.LLP.Functionality.SubControls;
using RendaNia.CustomEvents;
using InputMode = App.Drives.EditorMode;

// The Template.rt that connected with this class are persistent, from that reason all changes performed with this class
// need to be aligned with the Template.rt and vice versa.

namespace DCT.LLP.Functionality.Blocks
{
    /// <summary>
    /// Input block with Signal, Mode and Bit selectors; it writes edits into the device items of
    /// its input group and announces them through LoadValueEvent and ModeChanged.
    /// </summary>
    public class LLPInputBlock : RendaNia.Diagramming.BasicShape
    {
        #region ModeChanged Event definition

        public delegate void ModeChangedEventHandler(object sender);
        public event ModeChangedEventHandler ModeChanged;
        
        #endregion

        #region LoadValueDelegate Event definition

        public delegate void LoadValueDelegate(GalbeVan.Item item);
        public event LoadValueDelegate LoadValueEvent;
        
        #endregion

        private RendaNia.Diagramming.Connectors.ShapeConnectorBase m_connection;
        private GalbeVan.ItemGroup m_inputGroup;
        private GalbeVan.Item m_modeItem;
        private GalbeVan.Item m_valueItem;
        private GalbeVan.Item m_bitItem;
        private GalbeVan.Item m_outputItem;
        private bool m_locked;        
        private SignalSubControl m_signalSubControl;
        private ModeSubControl m_modeSubControl;
        private BitSubControl m_bitSubControl;        
                
        #region Constructor

        public LLPInputBlock()
        {
            // Empty constructor
        }

        #endregion

        #region Initialize SubControls

        /// <summary>
        /// Panel indexes 1 and 3 depend on the template's own children in SecondStackPanel, so
        /// template changes must keep those positions valid.
        /// </summary>
        private void InitSubControls(List<Item> signalItems)
        {
            StackPanel firstHorizontalPanel = (StackPanel)Template.FindName("FirstStackPanel", this);           

            #region SignalSubControl

            m_signalSubControl = new SignalSubControl(m_valueItem, m_modeItem, signalItems);
            m_signalSubControl.SaveValue += new MultiControlGrid.SaveValueEventHandler(m_signalSubControl_SaveValue);
            m_signalSubControl.Editing += new MultiControlGrid.EditingEventHandler(m_subControl_Editing);            
            m_signalSubControl.ModeChanged += new SignalSubControl.ModeChangedEventHandler(m_signalSubControl_ModeChanged);
            this.SubControls.Add(m_signalSubControl);

            firstHorizontalPanel.Children.Add(m_signalSubControl.Grid);

            #endregion

            // The variable is reused for the second panel; Mode and Bit subcontrols go there,
            // Signal stays in the first.
            firstHorizontalPanel = (StackPanel)Template.FindName("SecondStackPanel", this);

            #region ModeSubControl

            m_modeSubControl = new ModeSubControl(m_modeItem);
            m_modeSubControl.SaveValue += new MultiControlGrid.SaveValueEventHandler(m_modeSubControl_SaveValue);
            m_modeSubControl.Editing += new MultiControlGrid.EditingEventHandler(m_subControl_Editing);
            m_modeSubControl.ModeChanged += new ModeSubControl.ModeChangedEventHandler(m_modeSubControl_ModeChanged);
            this.SubControls.Add(m_modeSubControl);

            firstHorizontalPanel.Children.Insert(1, m_modeSubControl.Grid);
            
            #endregion

            #region BitSubControl

            m_bitSubControl = new BitSubControl(m_bitItem);
            m_bitSubControl.SaveValue += new MultiControlGrid.SaveValueEventHandler(m_bitSubControl_SaveValue);
            m_bitSubControl.Editing += new MultiControlGrid.EditingEventHandler(m_subControl_Editing);
            this.SubControls.Add(m_bitSubControl);

            firstHorizontalPanel.Children.Insert(3, m_bitSubControl.Grid);

            // Check for visibility match with Mode state
            UpdateBitVisibility();

            #endregion
        }

        #endregion

        #region Enable/Disable controls based on current mode

        /// <summary>
        /// Method is activated by appointed delegate.
        /// </summary>
        /// <param name="enable">true to enable, false to disable.</param>
        private void EnableControls(bool enable)
        {
            // While locked the Signal and Bit grids stay disabled regardless of mode, so only the
            // unlock path can enable them again.
            if (!m_locked)
            {
                if (m_signalSubControl != null)
                {
                    if (m_signalSubControl.Grid != null)
                    {
                        m_signalSubControl.Grid.IsEnabled = enable;
                    }
                }

                if (m_bitSubControl != null)
                {
                    if (m_bitSubControl.Grid != null)
                    {
                        m_bitSubControl.Grid.IsEnabled = enable;
                    }
                }                                
            }
        }        

        /// <summary>
        /// Compares the Mode value with the Mode value that indicates that 
        /// current block is not used.
        /// </summary>
        /// <returns>true if block is not used, false if it is used.</returns>
        private bool IsModeNotUsed()
        {
            // Mode value "0" marks the block as not used; the string comparison means a stored
            // "00" would count as used.
            if (m_modeItem.ItemValue.Equals(0.ToString()))
            {
                // Enabling is queued on the dispatcher, so this getter returns before the controls
                // actually change state.
                this.Dispatcher.BeginInvoke(new EnableControlsDelegate(EnableControls), false);
                return true;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new EnableControlsDelegate(EnableControls), true);
                return false;
            }
        }

        private delegate void EnableControlsDelegate(bool visible);

        #region Handling visibility of Bit SubControl

        /// <summary>
        /// Will update the visibility of the Bit SubControl depending on the value of the SubControls.
        /// </summary>
        private void UpdateBitVisibility()
        {
            if (m_signalSubControl != null && m_bitSubControl != null)
            {
                if (m_signalSubControl.CurrentMode == InputMode.IDAndBit)
                {
                    // Update the box and the bit subcontrol to show.
                    TextBlock bitNameTextBlock = (TextBlock)Template.FindName("BitTextBlock", this);
                    bitNameTextBlock.Visibility = Visibility.Visible;
                    m_bitSubControl.Grid.Visibility = Visibility.Visible;
                }
                else
                {
                    // Update the box and the bit subcontrol to hide.
                    TextBlock bitNameTextBlock = (TextBlock)Template.FindName("BitTextBlock", this);
                    bitNameTextBlock.Visibility = Visibility.Collapsed;
                    m_bitSubControl.Grid.Visibility = Visibility.Collapsed;
                }
            }
        }

        private delegate void UpdateBitVisibilityDelegate();

        #endregion

        #endregion

        #region Properties

        public InputMode Mode
        {
            get
            {
                int value = 0;
                // An unparsable mode value falls back to 0, the not-used mode.
                int.TryParse(m_modeItem.ItemValue, out value);

                return (InputMode)value;
            }            
        }

        public void CheckMode()
        {
            if (ModeChanged != null)
            {
                ModeChanged(this);
            }
        }
        
        public string ActualValue
        {
            get
            {
                return m_valueItem.ItemValue;
            }
        }        

        public ShapeConnectorBase Connection
        {
            get
            {
                return m_connection;
            }
            set
            {
                m_connection = value;
            }
        }

        /// <summary>
        /// Setter only from outside; Locked reads it, so it must be assigned before Locked is set.
        /// </summary>
        public ShapeConnectorBase InputBlockConnectionLine { private get; set; }

        public bool ModeNotUsed
        {
            get
            {
                return IsModeNotUsed();
            }
        }

        public LLPCurrentValueBlock ValueBlock { get; set; }

        public GalbeVan.Item OutputItem
        {
            get
            {
                return m_outputItem;
            }
        }

        public GalbeVan.ItemGroup InputGroup
        {
            get
            {
                return m_inputGroup;
            }
        }

        public GalbeVan.Item BitItem
        {
            get
            {
                return m_bitItem;
            }
        }

        public GalbeVan.Item ValueItem
        {
            get
            {
                return m_valueItem;
            }
        }

        /// <summary>
        /// Locking dims the block, hides its connection line and value text, and disables all three
        /// selectors; ValueBlock and InputBlockConnectionLine must be non-null before setting it.
        /// </summary>
        public bool Locked
        {
            get
            {
                return m_locked;
            }
            set
            {
                if (value)
                {
                    Border border = ((Border)Template.FindName("border", this));
                    border.Opacity = 0.5;

                    InputBlockConnectionLine.Opacity = 0;

                    // Text
                    Grid grid = ((Grid)ValueBlock.Template.FindName("MainGrid", ValueBlock));
                    grid.Opacity = 0;

                    EnableControls(false);

                    // m_locked is set after EnableControls(false) here and before
                    // EnableControls(true) on unlock, so that both calls pass the lock check and
                    // actually run.
                    m_locked = value;
                    m_modeSubControl.Grid.IsEnabled = false;
                }
                else
                {
                    Border border = ((Border)Template.FindName("border", this));
                    border.Opacity = 1;
                                        
                    InputBlockConnectionLine.Opacity = 1;

                    // Text
                    Grid grid = ((Grid)ValueBlock.Template.FindName("MainGrid", ValueBlock));
                    grid.Opacity = 1;
                    
                    m_locked = value;
                    EnableControls(true);
                    m_modeSubControl.Grid.IsEnabled = true;
                }
            }
        }
        
        #endregion       

        #region Convert the text representation of a mode in input module to input signal value

        /// <summary>
        /// Save the value within the m_modeItem, if the value is new. Then dispatch that a new LoadValue has occured.
        /// </summary>
        /// <param name="value">the value to be saved within the m_modeItem.</param>
        private void SaveModeValue(string value)
        {
            // Check if any new value has in fact been chosen.
            if (!m_modeItem.ItemFormattedValue.Equals(value))
            {
                SaveItemValue(m_modeSubControl, m_modeItem, value);
            }

            // Invoke the event anyways, since the ui might have to be updated.
            if (ModeChanged != null)
            {
                ModeChanged(this);
            }
        }

        /// <summary>
        /// Saves a value in the item. This method handles the difference between a sub control using a convpair table
        /// with strings and a sub control using IEC type conversion to save a value.
        /// </summary>
        /// <param name="sender">The sub control doing the save</param>
        /// <param name="targetItem">The item needing a new value.</param>
        /// <param name="itemValue">The value that is being saved in the item.</param>
        private void SaveItemValue(MultiControlGrid sender, Item targetItem, string itemValue)
        {
            if (sender is ModeSubControl)
            {                
                int value = 0;
                ConvPairTable convPairTable = null;

                if (targetItem.GetConvPairTable(ref convPairTable))
                {
                    convPairTable.GetValue(itemValue, ref value);

                    // don't repeat the same value                
                    if (value.ToString() != targetItem.ItemValue)
                    {
                        targetItem.ItemValue = Convert.ToString(value);

                        if (LoadValueEvent != null)
                        {
                            LoadValueEvent(targetItem);
                        }
                    }
                }                
            }
            else if (sender is SignalSubControl || sender is BitSubControl)
            {
                if (itemValue.ToString() == targetItem.ItemValue)
                {
                    return;
                }

                IECTypeConverter converter = new IECTypeConverter();
                int iecType = 0;
                
                if (targetItem.GetValueIECType(ref iecType))
                {
                    // save items with special or custom type
                    if (converter.IsSpecialType(iecType))
                    {
                        throw new Exception("Can not edit special types in textbox!");
                    } 
                    else if (targetItem.ItemIECType > 800 && targetItem.ItemIECType < 900)
                    {
                        int maxLength = targetItem.ItemIECType - 800;

                        if (itemValue.Length <= maxLength)
                        {
                            targetItem.ItemEditableValue = itemValue;

                            if (LoadValueEvent != null)
                            {
                                LoadValueEvent(targetItem);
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

                        // The range check uses the unscaled number; only validation sees the
                        // scaled integer. With 2 editable decimals, 1.234 becomes 123.4, rounded
                        // to 123.
                        doubleSavableValue = itemValueDouble * Math.Pow(10, targetItem.EditableDecimals);

                        doubleSavableValue = Math.Round(doubleSavableValue, 0);

                        // validate the new text value and set the value to the item 
                        if (converter.ValidateValue(iecType, doubleSavableValue.ToString(), ref newValue, out errorText) &&
                           (itemValueDouble <= Convert.ToDouble(targetItem.ItemMax)) && (itemValueDouble >= Convert.ToDouble(targetItem.ItemMin)))
                        {
                            targetItem.ItemEditableValue = Convert.ToString(itemValueDouble);

                            if (LoadValueEvent != null)
                            {
                                LoadValueEvent(targetItem);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Item IEC type not found.");
                }
            }
            else
            {
                throw new Exception("Sender not recognized.");
            }
            
            return;
        }

        /// <summary>
        /// Convert the text representation of a mode in input module to input signal value
        /// </summary>
        /// <param name="itemValue">value of item</param>
        /// <returns>text belonging to input value</returns>
        private string GetModeText(string itemValue)
        {
            ConvPairTable convPairTable = null;

            if (m_modeItem.GetConvPairTable(ref convPairTable))
            {
                int itemIntValue = 0;

                if (int.TryParse(itemValue, out itemIntValue))
                {
                    string value = string.Empty;

                    if (convPairTable.GetText(itemIntValue, ref value))
                    {
                        return value;
                    }
                }
            }

            // Thrown when there is no table, the text is not an integer, or the code has no text.
            throw new Exception("Could not find Mode text for Mode value " + itemValue);
        }
        
        /// <summary>
        /// Sets the mode of the item to the value connected to the submitted InputMode.
        /// </summary>
        /// <param name="mode">One of the possible mode the block should be set to.</param>
        public void SetModeValue(InputMode mode)
        {
            // The mode enum is turned into its display text because SaveModeValue expects the text
            // shown in the Mode selector.
            SaveModeValue(GetModeText(((int)mode).ToString()));
        }

        #endregion

        #region Init methods

        public GalbeVan.Item Init(GalbeVan.ItemGroup group, List<Item> signalItems)
        {
            m_inputGroup = group;

            IList<Element> itemsOfTypeConvPair = group.Children.FindAll
                (e => e is GalbeVan.Item && ((GalbeVan.Item)e).IsParameter());

            IList<Element> itemsOfTypeOutput = group.Children.FindAll
                (e => e is GalbeVan.Item && ((GalbeVan.Item)e).IsValue());

            if (itemsOfTypeConvPair.Count != 3)
            {
                throw new Exception("Invalid amount of LLP Input Signal parameters."); 
            }

            m_modeItem = (GalbeVan.Item)itemsOfTypeConvPair[0];
            m_valueItem = (GalbeVan.Item)itemsOfTypeConvPair[1];
            m_bitItem = (GalbeVan.Item)itemsOfTypeConvPair[2];

            if (itemsOfTypeOutput.Count != 1)
            {
                throw new Exception("Invalid amount of LLP Input Signal values.");
            }

            m_outputItem = (GalbeVan.Item)itemsOfTypeOutput[0];

            InitSubControls(signalItems);

            return m_outputItem;
        }
        
        /// <summary>
        /// Sets the value and mode saved within the Input-block to the value and mode of the Signal-block.
        /// </summary>
        /// <param name="signalBlock">The connected signal-block.</param>
        /// <param name="initializing">If true it will also check for bit output within the signal given.</param>
        public void SetLLPSignalToInput(LLPSignalBlock signalBlock, bool initializing)
        {
            // save new value if it is new
            if (m_valueItem.ItemValue != signalBlock.ValueItem.ItemID.ToString())
            {
                SaveItemValue(m_signalSubControl, m_valueItem, signalBlock.ValueItem.ItemID.ToString());
            }

            if (initializing)
            {                
                // On initialization the stored input mode is copied to the signal, so the saved
                // state wins over the signal's default ID mode.
                signalBlock.ModeItemValue = m_modeItem.ItemValue;

                if (signalBlock.ModeItemValue == ((int)InputMode.IDAndBit).ToString())
                {
                    signalBlock.CheckBitCheckBox();
                }
            }

            // Save along with saving the new value
            SaveModeValue(GetModeText(signalBlock.ModeItemValue));
        }        

        /// <summary>
        /// This method sets the not used mode to block.
        /// </summary>
        public void SetNotUsed()
        {
            SaveModeValue(GetModeText(0.ToString()));
        }

        #endregion

        #region Subcontrol events

        private void m_subControl_Editing(object sender, bool editing)
        {
            FireEditingEvent(sender, editing);
        }
        
        /// <summary>
        /// Checked when the Mode subcontrol has a value saved within. Will then update the LLPSignalBlock (if one exists).
        /// </summary>
        /// <param name="sender">The sender in this case.</param>
        /// <param name="value">The value saved within the subcontrol.</param>
        private void m_modeSubControl_SaveValue(object sender, string value)
        {
            SaveModeValue(value);
        }

        /// <summary>
        /// Checked when the Mode subcontrol has changed the mode within it. Will then update the LLPSignalBlock (if one exists).
        /// </summary>
        /// <param name="sender">The sender in this case.</param>
        private void m_modeSubControl_ModeChanged(object sender)
        {
            if (m_signalSubControl != null)
            {
                m_signalSubControl.UpdateTextBlockText();

                // Queued so the bit visibility reads the signal subcontrol's mode after its text
                // has been updated.
                this.Dispatcher.BeginInvoke(new UpdateBitVisibilityDelegate(UpdateBitVisibility));
            }

            if (ModeChanged != null)
            {
                ModeChanged(this);
            }
        }

        private void m_signalSubControl_ModeChanged(object sender)
        {
            if (ModeChanged != null)
            {
                ModeChanged(this);
            }
        }

        /// <summary>
        /// Checked when the Signal subcontrol has a value saved within. Will then update the LLPSignalBlock (if one exists).
        /// </summary>
        /// <param name="sender">The sender in this case.</param>
        /// <param name="value">The value saved within the subcontrol.</param>
        private void m_signalSubControl_SaveValue(object sender, string value)
        {
            SaveItemValue(m_signalSubControl, m_valueItem, value);
        }

        /// <summary>
        /// Checked when the Bit subcontrol has a value saved within.
        /// </summary>
        /// <param name="sender">The sender in this case.</param>
        /// <param name="value">The value saved within the subcontrol.</param>
        private void m_bitSubControl_SaveValue(object sender, string value)
        {
            SaveItemValue(m_bitSubControl, m_bitItem, value);
        }

        #endregion

    }
}
