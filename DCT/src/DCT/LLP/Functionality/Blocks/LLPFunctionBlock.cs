using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DCT.LLP.Functionality.SubControls;
using RendaNia.UIComponents;
using GalbeVan;

// The Template.rt that connected with this class are persistent, from that reason all changes performed with this class
// need to be aligned with the Template.rt and vice versa.

namespace DCT.LLP.Functionality.Blocks
{
    /// <summary>
    /// Function block of the logic diagram; it edits one parameter item through a single Type
    /// subcontrol and reports each saved value through LoadValueEvent.
    /// </summary>
    public class LLPFunctionBlock : RendaNia.Diagramming.BasicShape
    {
        #region Properties

        public IList<LLPInputLineBlock> LLPInputLineBlocks { get; set; }        

        public string BlockName { get; set; }

        #endregion
        
        #region LoadValueDelegate Event definition

        public delegate void LoadValueDelegate(GalbeVan.Item item);
        public event LoadValueDelegate LoadValueEvent;
        
        #endregion

        private GalbeVan.Item m_item;        
        private TypeSubControl m_typeSubControl; // private member used as reference
        
        #region Constructor

        public LLPFunctionBlock()
        {
            // Empty constructor
        }

        #endregion

        #region Initialize SubControls

        /// <summary>
        /// Needs the template applied and m_item set, so it is only reached from Init after both
        /// checks pass.
        /// </summary>
        private void InitSubControls()
        {
            StackPanel functionBlockSubControls = (StackPanel)Template.FindName("SubControlStackPanel", this);

            // Type SubControl            
            m_typeSubControl = new TypeSubControl(m_item);
            m_typeSubControl.SaveValue += new MultiControlGrid.SaveValueEventHandler(m_typeSubControl_SaveValue);
            m_typeSubControl.Editing += new MultiControlGrid.EditingEventHandler(m_subControl_Editing);
            this.SubControls.Add(m_typeSubControl);

            // Inserted at index 0 so the Type selector comes before whatever the template already
            // placed in the panel.
            functionBlockSubControls.Children.Insert(0, m_typeSubControl.Grid);            
        }

        #endregion

        /// <summary>
        /// The group must hold exactly one parameter item and exactly one value item; otherwise the
        /// block is left without an item, name or subcontrols and no error is raised.
        /// </summary>
        public void Init(int functionBlockNumber, ItemGroup itemGroup)
        {
            IList<Element> itemsOfTypeConvPair = itemGroup.Children.FindAll
                (e => e is GalbeVan.Item && ((GalbeVan.Item)e).IsParameter());

            // If we found exactly one CommPair
            if (itemsOfTypeConvPair.Count == 1)
            {
                IList<Element> itemsOfTypeFunBlock = itemGroup.Children.FindAll
                    (e => e is GalbeVan.Item && ((GalbeVan.Item)e).IsValue());

                // If we found exactly one FunBlock
                if (itemsOfTypeFunBlock.Count == 1)
                {
                    // then assign and update
                    m_item = (GalbeVan.Item)itemsOfTypeConvPair[0];
                    
                    // The block number is appended to the localized caption, for example the
                    // caption text followed by " 3" for the third block.
                    this.BlockName = App.Language.GetValueFromLanguageFileByID("lang_text_dct_llp_0005") + " " + functionBlockNumber;
                  
                    Label functionBlockLabel = (Label)Template.FindName("m_LBLfunctionBlock", this);
                    functionBlockLabel.Content = BlockName;

                    // Initialize SubControls
                    InitSubControls();
                }
            }
        }

        #region SubControl event handling

        /// <summary>
        /// Checked when the Type subcontrol has a value saved within.
        /// </summary>
        /// <param name="sender">The sender in this case.</param>
        /// <param name="itemValue">The value saved within the subcontrol.</param>
        private void m_typeSubControl_SaveValue(object sender, string itemValue)
        {
            int value = 0;
            ConvPairTable convPairTable = null;

            // Without a conversion table nothing is stored and no event fires, so a value that
            // cannot be mapped is silently dropped.
            if (m_item.GetConvPairTable(ref convPairTable))
            {
                // The table turns the displayed text into its numeric code; value stays 0 if
                // GetValue does not set it.
                convPairTable.GetValue(itemValue, ref value);
                m_item.ItemValue = Convert.ToString(value);
                
                if (LoadValueEvent != null)
                {
                    LoadValueEvent(m_item);
                }                
            }
        }

        /// <summary>
        /// This method is run every time the editing state in a SubControl has 
        /// been changed. Since SubControls can not be called directly, the event is 
        /// firing the values forward.
        /// </summary>
        /// <param name="sender">The sender in this case.</param>
        /// <param name="editing">If editing is ongoing within the SubControl.</param>
        private void m_subControl_Editing(object sender, bool editing)
        {
            FireEditingEvent(sender, editing);
        }

        #endregion

    }
}
