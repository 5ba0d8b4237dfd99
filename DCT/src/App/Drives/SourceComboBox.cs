namespace App.Drives
{
	using System.Windows.Controls;
	using FlagSet = global::GalbeVan.ConvPairTable;
    
    #region SourceComboBox Control (internal)
    
    /// <summary>
    /// Combobox Class which keeps the source it was created for
    /// </summary>
    internal class SourceComboBox : ComboBox {
        
        /// <summary>
        /// Fixed at construction, so the box always reports the flag set it was created for.
        /// </summary>
        private FlagSet source;
        
        #region Constructors
        
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="source"></param>
        public SourceComboBox(FlagSet source) {
            this.source = source;
        }
        
        #endregion
        
        /// <summary>
        /// Gets the Source        
        /// </summary>
        public FlagSet Source {
            get { return this.source; }
        }
    }
    
    #endregion
	
	#region CpComboBoxItem Control (public)

	/// <summary>
	/// Combobox Item Class for Code Page Value Selection, which shows the Combo Item as its Content
	/// </summary>
	public class CpComboBoxItem : ComboBoxItem {
        private CPComboItem comboItem;
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="item"></param>
        public CpComboBoxItem(CPComboItem item) {
            // The item itself is the content, so what is displayed depends on how CPComboItem
            // renders as content.
            this.Content = item;
            this.ComboItem = item;
        }

        /// <summary>
        /// Gets or Sets the Combo Item
        /// </summary>
        public CPComboItem ComboItem {
            get { return this.comboItem; }
            set { this.comboItem = value; }
        }
	}
    
    #endregion
}
