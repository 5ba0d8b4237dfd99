using System.Windows;
using System;
using GalbeVan;
using System.ComponentModel;
using CellComponents;

namespace App.Drives
{
    /// <summary>
    /// A class that contains all properties that a GUI Cell component can use as content.
    /// </summary>
    public class ParameterCell : ObservableElement
    {
        private Item item;
        private Drive drive;
        private CellComponentsTypes componentType;
        private ComboSource cpTable;
        private string typeText = string.Empty;
        private CommUtils.IECTypeConverter converter = new CommUtils.IECTypeConverter();

        /// <summary>
        /// Constructor
        /// </summary>
        public ParameterCell(GalbeVan.Drive parentDrive, Item parentItem)
            : base(parentItem)
        {
            drive = parentDrive;
            item = parentItem;
            // Both parents must be present before subscribing or picking an editor; otherwise
            // componentType keeps its enum default and cpTable stays null.
            if (drive != null && item != null)
            {
                parentItem.PropertyChanged += OnItemPropertyChanged;
                DetermineComponentType();
            }
        }
        
        /// <summary>
        /// Catalogue items are always a DLPortCombo and never look for a conversion table. For
        /// other items a ConversionType attribute with a nonzero table overrides any combo choice
        /// made above.
        /// </summary>
        private void DetermineComponentType()
        {
            if (item.IsCatalogue())
            {
                componentType = CellComponentsTypes.DLPortCombo;
            }
            else if (item.IsComboBox())
            {
                if (item.IsAssignCombobox() ||
                       item.IsRelAssignCombobox())
                {
                    componentType = CellComponentsTypes.AssignCombobox;
                }
                else
                {
                    componentType = CellComponentsTypes.BasicCombobox;
                }
            }
            else if (item.IsBitCombo())
            {
                componentType = CellComponentsTypes.BitCombo;
            }
            // typeText is set for every item that reaches this method, whatever editor was chosen.
            typeText = item.TypeChar.ToString();
            
            if (componentType != CellComponentsTypes.DLPortCombo)
            {
                foreach (ItemAttribute attribute in item.Children)
                {
                    if (attribute.Name.Equals("ConversionType"))
                    {
                        // A table number of 0 means the item has no conversion, so the attribute
                        // is skipped and the earlier editor choice stands.
                        if (attribute.Table != 0)
                        { //Item has a conversion
                            int moduleNr         = Convert.ToInt32(attribute.Module);
                            int cp_ll_tableNr    = Convert.ToInt32(attribute.Table);
                            // Only the first ConversionType attribute with a nonzero table decides
                            // the editor; both branches break out of the loop.
                            if (drive.ConvPairTableStorage.TryGetTable(moduleNr, cp_ll_tableNr, ref cpTable))
                            {
                                componentType = CellComponentsTypes.ConversionTable;
                                break;
                            }
                            else
                            { //no cptable found, display as non convert
                                // A conversion is declared but no table was found, so a
                                // conversion-specific shape is used instead of falling back to the
                                // combo choice.
                                componentType = CellComponentsTypes.NonConvertCellShape;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates if the new value or resulting key for a combobox item is valid. The value check is done based on min/max value.
        /// </summary>
        public bool ValidateInput(string input)
        {
            // Anything whose IEC type can't be resolved fails validation through the final return
            // false.
            System.Int32 iecType = 0;
            if (item.TryGetIECType(ref iecType))
            {
                // Time and date types throw instead of returning false, so callers must be ready
                // for the exception.
                if (converter.IsTimeOrDateType(iecType))
                {
                    throw new NotImplementedException("The 'Time/Date' type are not yet implemented by the Validation method and combobox.");
                }
                else if(item.ItemIECType > 1 && item.ItemIECType < 11)
                {
                    var maxStringLength = item.ItemIECType - 1;
                    if(input.Length > maxStringLength)
                    { //failed first value test: String length
                        return false;
                    }
                }
                
                // Type 14 gets only a length check of at most 24 characters and is then accepted.
                // It never reaches the numeric or limit checks.
                if (item.ItemIECType == 14)
                { //IEC_INT64, the only type with 64bits
                    if(input.Length > 24)
                    { //failed first value test: String length
                        return false;
                    }
                    return true;
                }
                else
                { //first attempt at int parsing
                    string er;
                    
                    object convertedValue = null;
                    
                    double parsedValue = 0;
                    double scaledValue;
                    
                    if (!NumberParser.TryParseNumber(item.ItemIECType, input, out parsedValue))
                    {
                        return false;
                    }
                    // The value is scaled to the integer form the converter checks, e.g. 12.345
                    // with 2 editable decimals gives 1234.5, rounded to 1234. The offline type-limit
                    // check below compares the unscaled parsedValue; the item limits use scaledValue.
                    scaledValue =  parsedValue * Math.Pow(10.0, (double)item.EditableDecimals);
                    scaledValue = Math.Round(scaledValue, 0); //The round method is a workaround for the floating point precision problem
                    if (converter.TryValidate(iecType,
                        scaledValue.ToString(), ref convertedValue, out er))
                    {
                        // With the ignore-limits option on and the drive offline, only the type's
                        // own range applies. If that check fails, it falls through to the item
                        // limits instead of being rejected.
                        if (AppHost.Options.ParameterAndValueOptions.IgnoreMinMaxLimits)
                        {
                            if (!item.Drive.IsOnline)
                            {
                                if (!converter.HasTypeLimits(item.ItemIECType))
                                {
                                    return true;
                                }
                                else if (parsedValue <= converter.GetTypeMax(item.ItemIECType) &&
                                    parsedValue >= converter.GetTypeMin(item.ItemIECType))
                                {
                                    return true;
                                }
                            }
                        }
                        // UnformattedMin and UnformattedMax are 0 when there is no item, which
                        // allows only zero.
                        if (scaledValue <= Convert.ToDouble(UnformattedMax))
                        {
                            if(scaledValue >= Convert.ToDouble(UnformattedMin))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Triggers when the value has been changed.
        /// When the change is bit related or value related we update all other relevant GUI attributes for the value and the treeview item.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every change on the item is raised again on this cell with the same arguments, so
            // bindings see the item's property names.
            OnPropertyChanged(e);
        }
        
        #region Drive Information

        /// <summary>
        /// The drive this item Belongs to
        /// </summary>
        public Drive Drive
        {
            get { return drive; }
        }

        /// <summary>
        /// The type, module/table, of the dictionary item.
        /// </summary>
        public string Type
        {
            get { return typeText; }
        }
        
        #endregion

        #region DictionaryItem Information

        /// <summary>
        /// The item index in the form module/table/row as string. No spaces are added. Read only property.
        /// I.e. Module = 0001, Table = 031 and Row = 001 gives 00010031001
        /// </summary>
        public string Index
        {
            get
            {
                if (item != null)
                {
                    return item.ItemIndex;
                }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Get the sorting index of the item
        /// </summary>
        public virtual SortKey SortingIndex
        {
            get
            {
                if (item != null)
                {
                    return item.SortingIndex;	
                }
                return new SortKey("0.0.0.0");
            }
        }
		
        /// <summary>
        /// Get the variable text of the item
        /// </summary>
        public override string VariableText
        {
            get 
            {
                if (item == null)
                   return string.Empty;
                else
                    return item.ItemName; 
            }
        }

        /// <summary>
        /// The minimum value allowed. Might be "N/A" if the value is not applicable.
        /// </summary>
        public string Min
        {
            get
            {
                if (item != null)
                {
                    // Same condition as the offline branch in ValidateInput. The text shown here
                    // is item.NAtext, while the limits used for validation are unchanged.
                    if (AppHost.Options.ParameterAndValueOptions.IgnoreMinMaxLimits)
                    {
                        if(!item.IsCatalogue())
                        {
                            if (!item.Drive.IsOnline)
                            {
                                return item.NAtext; 
                            }
                        }
                    }
                    // Decimal mode returns the item's text unchanged. Other modes reformat it only
                    // if it parses as a double, so non-numeric limits such as "N/A" pass through
                    // as they are.
                    if (item.ShowValueAs != ValueDisplayMode.Decimals)
                    {
                        double number;
                        if (double.TryParse(item.ItemMin, out number))
                        {
                            return FormatValue(number);
                        }
                    }
                    
                    return item.ItemMin;
                }
                return string.Empty;
            }
        }
		
        /// <summary>
        /// The maximum value allowed. Might be "N/A" if the value is not applicable.
        /// </summary>
        public string Max
        {
            get
            {
                if (item != null)
                {
                    // Mirrors Min; keep both in step.
                    if (AppHost.Options.ParameterAndValueOptions.IgnoreMinMaxLimits)
                    {
                        if(!item.IsCatalogue())
                        {
                            if (!item.Drive.IsOnline)
                            {
                                return item.NAtext; 
                            }
                        }
                    }
                    if (item.ShowValueAs != ValueDisplayMode.Decimals)
                    {
                        double number;
                        if (double.TryParse(item.ItemMax, out number))
                        {
                            return FormatValue(number);
                        }
                    }
                    
                    return item.ItemMax;
                }
                return string.Empty;
            }
        }
		
        /// <summary>
        /// The multiplied min value stored in the TreeViewItem. Used for testing ranges. Read only property.
        /// </summary>
        public double UnformattedMin
        {
            get
            {
                if (item != null)
                {
                    return item.UnformattedItemMin;
                }
                return 0;
            }
        }
		
        /// <summary>
        /// The multiplied max value stored in the TreeViewItem. Used for testing ranges. Read only property.
        /// </summary>
        public double UnformattedMax
        {
            get
            {
                if (item != null)
                {
                    return item.UnformattedItemMax;
                }
                return 0;
            }
        }
		
        /// <summary>
        /// The ID in the form: module/table/row. Spaces included. Read only property.
        /// </summary>
        public string ID
        {
            get
            {
                if (item != null)
                {
                    return Convert.ToString(item.ItemID);
                }
                return string.Empty;
            }
        }
        
        #endregion

        #region Value Information
        
        /// <summary>
        /// Helper method, takes a non formatted double as in and outputs a formatted string in the format of the item.
        /// </summary>
        private string FormatValue(double number)
        {
            // Hex truncates toward zero through the long cast, e.g. 255.9 becomes "0xFF". A
            // negative value prints its two's-complement digits, e.g. -1 becomes
            // "0xFFFFFFFFFFFFFFFF".
            switch (item.ShowValueAs)
            {
                case ValueDisplayMode.Decimals:
                    return number.ToString("F" + item.VisibleDecimals);
                case ValueDisplayMode.Hexadecimal:
                    string hexText;
                    long wholeNumber = (long)number;
                    hexText = wholeNumber.ToString("X");
                    
                    hexText = "0x" + hexText;
                    return hexText;
                case ValueDisplayMode.IEC:
                    return converter.FormatAsIEC(number, item.ItemIECType);
                default:
                    return number.ToString();
            }
        }

        /// <summary>
        /// The visible value as a string. 
        /// </summary>
        public string Value
        {
            get
            {
                if (item != null)
                {
                    // The formatting is built on UnconvertedValue, so a hidden value stays "????"
                    // in every display mode.
                    if (item.ShowValueAs != ValueDisplayMode.Decimals)
                    {
                        double number;
                        if (double.TryParse(UnconvertedValue, out number))
                        {
                            return FormatValue(number);
                        }
                    }
                }
                return UnconvertedValue;
            }
            set 
            {
                UnconvertedValue = value; //should call UnconvertedValue setter
            }
        }
        
        /// <summary>
        /// This has no null check, unlike the properties; it needs an item.
        /// </summary>
        public bool IsValueHidden()
        {
           return item.IsValueHidden();
        }
        
        /// <summary>
        /// The Value as it is shown on the GUI with no conversions involved.
        /// </summary>
        public string UnconvertedValue
        {
            get
            {
                if (item != null)
                {
                    if (IsValueHidden())
                    {
                        // This fixed mask replaces the real value for hidden items; Value and
                        // Tooltip never expose item.ItemFormattedValue then.
                        return "????";
                    }
                    return item.ItemFormattedValue;
                }
                return string.Empty;
            }
            set
            {
                // Writes are silently dropped without an item; no change notification is raised
                // here, so updates rely on the item's PropertyChanged being forwarded.
                if(item != null)
                    item.ItemValue = value;
            }
        }
        
        /// <summary>
        /// The Value in the format "0000". No spaces, no decimal signs.
        /// </summary>
        public string UnformattedValue
        {
            get
            {
                // This has no null check; it throws on a cell without an item.
                return item.ItemValue;
            }
        }
        
        public byte[] ValueAsArray
        {
            set 
            {
                if (item != null)
                {
                    item.SetValueFromBytes(value);
                }
            }
        }
      
        /// <summary>
        /// Tells how the value should be shown. Hex, decimals or IEC
        /// </summary>
        public ValueDisplayMode ShowValueAs
        {
            set 
            {
                if (item != null)
                {
                    item.ShowValueAs = value;
                }
                // These properties are computed from item.ShowValueAs and don't forward on their
                // own, so they are raised by hand. Value is expected to refresh through the item's
                // own notification.
                OnPropertyChanged("Min");
                OnPropertyChanged("Max");
                OnPropertyChanged("Default");
            }
        }

        
        /// <summary>
        /// The default value in a user friendly format. Changes with the ShowValueAs property.
        /// </summary>
        public string Default
        {
            get
            {
                if (item != null)
                {
                    return item.ItemFormattedDefault;
                }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// The default value in a raw format.
        /// </summary>
        public string UnformattedDefault
        {
            get
            {
                if (item != null)
                {
                    return item.UnformattedDefault;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// The value's unit as a string (format).
        /// </summary>
        public string Unit
        {
            get
            {
                if (item != null)
                {
                    return item.ItemUnit;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// The help for this value.
        /// </summary>
        public string Help
        {
            get
            {
                if (item != null)
                {
                    return item.ItemHelpText;
                }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// determines if tooltip will be shown
        /// </summary>
        public bool TooltipEnabled
        {
            get { return (AppHost.Options.ParameterAndValueOptions.IsHelpVisible() ? 1 : 0) == 1; }
        }
        
        /// <summary>
        /// Tooltip property to be shown when hovering a value
        /// 
        /// If debug mode is on we will include additional information for debugging purposes. 
        /// </summary>
        public string Tooltip
        {
            get
            {
                if (TooltipEnabled)
                {
                    var tooltipText = Help;
                    // This cast assumes the running Application is an AppHost and throws
                    // otherwise.
                    if (((AppHost) Application.Current).IsDebugMode && item != null)
                    {
                        tooltipText +=
                            "\nModule:" + item.Module +
                            " Table:" + item.Table +
                            " Row:" + item.Row +
                            " Type:";
                    }
                    return tooltipText;
                }
                // Null rather than empty text, so no tooltip is shown at all.
                return null;
            }
        }

        /// <summary>
        /// Name of the parent node. Read only property.
        /// </summary>
        public string ParentName
        {
            get
            {
                if (item != null)
                {
                    if (item.Parent != null)
                    {
                        // This cast assumes every parent of an item is an ItemGroup.
                        return ((ItemGroup)item.Parent).UIName;
                    }
                }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Index of the parent node. Read only property.
        /// </summary>
        public virtual string ParentSortingIndex
        {
            get
            {
                if (item != null)
                {
                    if (item.Parent != null)
                    {
                        return item.Parent.SortingIndex.Index;
                    }
                }
                return string.Empty;
            }
        }

        #endregion

        #region Return properties
        
        /// <summary>
        /// Returns the visible item where this presenter is representing. 
        /// </summary>
        public Item Item
        {
            get
            {
                return item;
            }
        }

        /// <summary>
        /// Returns the this raw object. Used for object identifying of properties and binding.
        /// </summary>
        public ParameterCell This
        {
            get
            {
                // This returns the instance itself so a binding can pass the whole cell as a
                // value.
                return this;
            }
        }

        /// <summary>
        /// Tells what component is used on the GuiCell pointing to this. 
        /// </summary>
        public CellComponentsTypes ComponentType
        {
            get
            {
                return componentType;
            }
        }

        /// <summary>
        /// If the Guicell is pointing at an item that has a Cp-table or Ll-table then this property is set to the table.
        /// If the item is not pointing at a cp- or ll- table then this property is set to null.
        /// </summary>
        public ComboSource CPTable
        {
            get
            {
                return cpTable;
            }
        }
        #endregion
    }
}
