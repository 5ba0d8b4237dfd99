using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using CommUtils;

namespace GalbeVan
{
	/// <summary>
	/// A parameter or a value of a drive: one row of a drive table. Its children are
	/// ItemAttributes, one per table column (name, variable, limits, unit, format, ...); the
	/// value of the item is the value of its variable attribute.
	/// </summary>
	[Serializable]
	public class Item : Element, INotifyPropertyChanged
	{
		#region Constants
		public const string TABLE_COLUMN_NAME_ID = "ID";
		public const string TABLE_COLUMN_NAME_NAME = "Name";
		public const string TABLE_COLUMN_NAME_TEXT = "Text";
		public const string TABLE_COLUMN_NAME_VAR = "Var";
		public const string TABLE_COLUMN_NAME_VALUE = "Value";
		public const string TABLE_COLUMN_NAME_VARNAME = "VarName";
		public const string TABLE_COLUMN_NAME_TYPE = "Type";
		public const string TABLE_COLUMN_NAME_LETTER = "Letter";
		public const string TABLE_COLUMN_NAME_MIN = "Min";
		public const string TABLE_COLUMN_NAME_MAX = "Max";
		public const string TABLE_COLUMN_NAME_DEFAULT = "Default";
		public const string TABLE_COLUMN_NAME_DECIMALS = "Decimals";
		public const string TABLE_COLUMN_NAME_UNITTEXT = "UnitText";
		public const string TABLE_COLUMN_NAME_UNITCPVAR = "UnitCPVar";
		public const string TABLE_COLUMN_NAME_HELP = "Help";
		public const string TABLE_COLUMN_NAME_HELPTEXT = "HelpText";
		public const string TABLE_COLUMN_NAME_FORMAT = "Format";
		public const string TABLE_COLUMN_NAME_CONVPAIRTABLE = "ConvPairTable";
		public const string TABLE_COLUMN_NAME_ATTRIBUTES = "Attributes";
		public const string TABLE_COLUMN_NAME_CONCEAL = "Conceal";
		public const string TABLE_COLUMN_NAME_VISIBLELOCK = "VisibleLock";
		public const string TABLE_COLUMN_NAME_INDEX = "Index";

		/// <summary>Name of the AttributeValue that holds a variable's IEC type.</summary>
		public const string ATTRIBUTE_NAME_TYPE = "Type";
		/// <summary>Name of the AttributeValue that holds a variable's name.</summary>
		public const string ATTRIBUTE_NAME_NAME = "Name";

		/// <summary>Bits of the Attributes column (0x01 hides the row from DCT).</summary>
		public const int ATTRIBUTE_READONLY = 0x02;
		public const int ATTRIBUTE_SERVICE = 0x04;
		public const int ATTRIBUTE_TRIGGER = 0x08;
		public const int ATTRIBUTE_NOT_FOR_HMI = 0x10;
		public const int ATTRIBUTE_BITFIELD = 0x20;
		/// <summary>A group whose Attributes carry this bit is read when the tree opens.</summary>
		public const int ATTRIBUTE_LOADED = 0x40;
		/// <summary>The drive keeps the value of an item with this bit only until power off.</summary>
		public const int ATTRIBUTE_NOT_SAVED = 0x80;

		/// <summary>IEC type of an attribute without type information.</summary>
		public const int IEC_TYPE_NONE = 0;

		/// <summary>IEC types 801..899 are texts of at most (type - 800) characters.</summary>
		private const int IEC_TEXT_BASE = 800;
		#endregion

		/// <summary>
		/// Kinds of items.
		/// </summary>
		public enum ItemType
		{
			Undefined = 0,
			Parameter = 1,
			MonitorSignal = 2,
			Enumeration = 3,
			BitEnumeration = 4,
			Text = 5,
			SpecialType = 6
		}

		#region Members
		private string m_defaultIndex = string.Empty;
		private object m_previousValue;
		private bool m_hasValueChanged;
		private bool m_loading;
		#endregion

		public Item(Drive drive, int module, int table, int row)
			: base(drive, module, table, row)
		{
		}

		#region Element
		public override bool AddElement(Element child)
		{
			if (child is ItemAttribute)
			{
				child.Parent = this;
				m_children.Add(child);
				return child.Parent != null;
			}
			return false;
		}

		public override void Traverse(ITreeFillListener listener)
		{
			listener.AddItem(Parent as ItemGroup, this);
		}

		public override int GetIndexInParent()
		{
			if (Parent == null)
				return 0;
			int index = 0;
			foreach (Element element in Parent.Children)
			{
				if (element is Item || element is ItemGroup)
					index++;
				if (element == this)
					return index;
			}
			return 0;
		}
		#endregion

		#region Attribute access
		/// <summary>
		/// Gives the first attribute child of the given name, or null.
		/// </summary>
		public ItemAttribute GetAttribute(string name)
		{
			foreach (Element child in m_children)
			{
				ItemAttribute attribute = child as ItemAttribute;
				if (attribute != null && attribute.Name == name)
					return attribute;
			}
			return null;
		}

		private string GetAttributeString(string name)
		{
			ItemAttribute attribute = GetAttribute(name);
			if (attribute == null || attribute.Value == null)
				return string.Empty;
			return Convert.ToString(attribute.Value, CultureInfo.InvariantCulture);
		}

		private int GetAttributeInt(string name, int defaultValue)
		{
			int value;
			if (int.TryParse(GetAttributeString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return value;
			return defaultValue;
		}

		/// <summary>
		/// Text of an attribute: its Text value child when it has one (texts loaded from a
		/// text table), else its own value.
		/// </summary>
		private string GetAttributeText(string name)
		{
			ItemAttribute attribute = GetAttribute(name);
			if (attribute == null)
				return string.Empty;
			foreach (Element child in attribute.Children)
			{
				AttributeValue value = child as AttributeValue;
				if (value != null && value.Name == TABLE_COLUMN_NAME_TEXT && value.Value != null)
					return value.Value.ToString();
			}
			return attribute.Value == null ? string.Empty : attribute.Value.ToString();
		}

		/// <summary>
		/// Replaces the attribute of the same name, or adds it when there is none.
		/// </summary>
		public void ReplaceAttribute(ItemAttribute attribute)
		{
			for (int i = 0; i < m_children.Count; i++)
			{
				ItemAttribute old = m_children[i] as ItemAttribute;
				if (old != null && old.Name == attribute.Name)
				{
					attribute.Parent = this;
					m_children[i] = attribute;
					RefreshAndNotifyUI(attribute.Name);
					return;
				}
			}
			AddElement(attribute);
		}

		/// <summary>
		/// The attributes that stand for drive variables (their value is read from the drive).
		/// </summary>
		public List<ItemAttribute> GetItemVars()
		{
			List<ItemAttribute> vars = new List<ItemAttribute>();
			foreach (Element child in m_children)
			{
				ItemAttribute attribute = child as ItemAttribute;
				if (attribute != null && attribute.Name != TABLE_COLUMN_NAME_VAR
					&& (attribute.Table == 79 || attribute.Table == 80))
					vars.Add(attribute);
			}
			return vars;
		}

		private ItemAttribute VarAttribute
		{
			get { return GetAttribute(TABLE_COLUMN_NAME_VAR); }
		}

		public clsMtr MTR
		{
			get
			{
				// A variable of the var or parameter table is addressed by its place, anything
				// else by the item's ID.
				ItemAttribute var = VarAttribute;
				if (var != null && (var.Table == 79 || var.Table == 80))
					return new clsMtr(var.Module, var.Table, var.Row);
				return new clsID(ItemID);
			}
		}
		#endregion

		#region Identity
		public int ItemID
		{
			get { return GetAttributeInt(TABLE_COLUMN_NAME_ID, Row); }
		}

		public string ItemName
		{
			get
			{
				string name = GetAttributeText(TABLE_COLUMN_NAME_NAME);
				if (name == string.Empty)
					name = GetAttributeText(TABLE_COLUMN_NAME_TEXT);
				return name;
			}
		}

		/// <summary>
		/// Text shown in place of the ID, set by the view.
		/// </summary>
		public string IDUIText { get; set; }

		/// <summary>
		/// The index shown for the item: the default index it was given (kept in parameter
		/// files), else its Index column, else its ID.
		/// </summary>
		public string ItemIndex
		{
			get
			{
				if (m_defaultIndex != string.Empty)
					return m_defaultIndex;
				string index = GetAttributeString(TABLE_COLUMN_NAME_INDEX);
				if (index == string.Empty)
					index = ItemID.ToString(CultureInfo.InvariantCulture);
				return index;
			}
		}

		public string DefaultIndex
		{
			get { return m_defaultIndex; }
			set { m_defaultIndex = value ?? string.Empty; }
		}

		public string ItemVarName
		{
			get
			{
				ItemAttribute var = VarAttribute;
				if (var != null)
				{
					foreach (Element child in var.Children)
					{
						AttributeValue value = child as AttributeValue;
						if (value != null && value.Name == ATTRIBUTE_NAME_NAME && value.Value != null)
							return value.Value.ToString();
					}
				}
				return GetAttributeString(TABLE_COLUMN_NAME_VARNAME);
			}
		}

		/// <summary>
		/// Name of the group the item stands in.
		/// </summary>
		public string ParentName
		{
			get
			{
				ItemGroup group = Parent as ItemGroup;
				return group != null ? group.UIText : string.Empty;
			}
		}

		/// <summary>
		/// The item as a signal is listed: its index and its name.
		/// </summary>
		public string SignalName
		{
			get { return ItemIndex + " " + ItemName; }
		}

		public string ItemUnit
		{
			get { return GetAttributeText(TABLE_COLUMN_NAME_UNITTEXT); }
		}

		public string GetItemHelp()
		{
			string help = GetAttributeText(TABLE_COLUMN_NAME_HELPTEXT);
			if (help == string.Empty)
				help = GetAttributeText(TABLE_COLUMN_NAME_HELP);
			return help;
		}

		public char TypeChar
		{
			get
			{
				string letter = GetAttributeString(TABLE_COLUMN_NAME_LETTER);
				if (letter.Length > 0)
					return letter[0];
				return Table == 2 ? 'V' : 'P';
			}
		}

		public ItemType Type
		{
			get
			{
				int iecType = ItemIECType;
				if (iecType > IEC_TEXT_BASE && iecType < IEC_TEXT_BASE + 100)
					return ItemType.Text;
				if (ISSpecialType)
					return ItemType.SpecialType;
				ConvPairTable table = null;
				if (GetConvPairTable(ref table))
					return (Attributes & ATTRIBUTE_BITFIELD) != 0 ? ItemType.BitEnumeration : ItemType.Enumeration;
				return TypeChar == 'V' ? ItemType.MonitorSignal : ItemType.Parameter;
			}
		}
		#endregion

		#region Predicates
		private int Attributes
		{
			get { return GetAttributeInt(TABLE_COLUMN_NAME_ATTRIBUTES, 0); }
		}

		public bool IsParameter()
		{
			char letter = TypeChar;
			return letter == 'P' || letter == 'S' || letter == '-';
		}

		public bool IsValue()
		{
			return TypeChar == 'V';
		}

		public bool IsReadOnlyParameter()
		{
			return (Attributes & ATTRIBUTE_READONLY) != 0;
		}

		public bool IsServiceParameter()
		{
			return (Attributes & ATTRIBUTE_SERVICE) != 0 || TypeChar == 'S';
		}

		public bool IsWritable
		{
			get { return IsParameter() && !IsReadOnlyParameter(); }
		}

		public bool IsHidden
		{
			get { return GetAttributeInt(TABLE_COLUMN_NAME_CONCEAL, 0) != 0; }
		}

		public bool IsComboBox
		{
			get
			{
				ConvPairTable table = null;
				return GetConvPairTable(ref table);
			}
		}

		public bool IsTrigger
		{
			get { return (Attributes & ATTRIBUTE_TRIGGER) != 0; }
		}

		/// <summary>
		/// A trigger item changes the drive's structure: the tree is reloaded after its value
		/// changed.
		/// </summary>
		public bool TriggerSpecialFunctionAfterValueChange
		{
			get { return IsTrigger; }
		}

		public bool ParameterValueNotSavedOverPowerOff
		{
			get { return (Attributes & ATTRIBUTE_NOT_SAVED) != 0; }
		}

		/// <summary>
		/// The item may not be changed now: its VisibleLock value is set.
		/// </summary>
		public bool Locked
		{
			get { return GetAttributeInt(TABLE_COLUMN_NAME_VISIBLELOCK, 0) != 0; }
		}

		public bool SetForHmiUser()
		{
			return !IsHidden && (Attributes & ATTRIBUTE_NOT_FOR_HMI) == 0;
		}

		public bool ISSpecialType
		{
			get { return new IECTypeConverter().IsSpecialType(ItemIECType); }
		}

		public bool IsSpecialType()
		{
			return ISSpecialType;
		}

		public bool IsLoaded()
		{
			return VarAttribute != null && VarAttribute.Value != null;
		}

		public bool Ready { get; set; }

		public bool FailedToRead { get; set; }

		public bool IsLoading
		{
			get { return m_loading; }
			set
			{
				m_loading = value;
				RefreshAndNotifyUI("IsLoading");
			}
		}
		#endregion

		#region Values
		public int ItemIECType
		{
			get
			{
				int type = 0;
				GetValueIECType(ref type);
				return type;
			}
		}

		/// <summary>
		/// IEC type of the value: the Type value of the variable attribute, else the item's Type
		/// column.
		/// </summary>
		public bool GetValueIECType(ref int type)
		{
			ItemAttribute var = VarAttribute;
			if (var != null)
			{
				foreach (Element child in var.Children)
				{
					AttributeValue value = child as AttributeValue;
					if (value != null && value.Name == ATTRIBUTE_NAME_TYPE && int.TryParse(Convert.ToString(value.Value), out type))
						return true;
				}
			}
			string text = GetAttributeString(TABLE_COLUMN_NAME_TYPE);
			return int.TryParse(text, out type);
		}

		/// <summary>
		/// The value of the variable attribute; an item without a variable is a constant whose
		/// value is its Value attribute.
		/// </summary>
		public bool GetValue(ref object value)
		{
			ItemAttribute var = VarAttribute;
			if (var == null)
			{
				if (GetAttribute(TABLE_COLUMN_NAME_VALUE) == null)
					return false;
				value = GetAttributeText(TABLE_COLUMN_NAME_VALUE);
				return true;
			}
			if (var.Value == null)
				return false;
			value = var.Value;
			return true;
		}

		public bool TryGetValue(out object value)
		{
			value = null;
			return GetValue(ref value);
		}

		/// <summary>
		/// Stores a value read from the drive or restored by an undo.
		/// </summary>
		public void SetValue(object value)
		{
			ItemAttribute var = VarAttribute;
			if (var == null)
			{
				var = new ItemAttribute(m_drive, Module, Table, Row, TABLE_COLUMN_NAME_VAR);
				AddElement(var);
			}
			m_hasValueChanged = !object.Equals(Convert.ToString(var.Value), Convert.ToString(value));
			var.Value = value;
			Ready = true;
			FailedToRead = false;
		}

		/// <summary>
		/// Stores a value given as the drive's raw bytes.
		/// </summary>
		public bool SetValueFromBytes(byte[] data)
		{
			if (ISSpecialType)
			{
				SetValue(data);
				return true;
			}
			string text = string.Empty;
			if (!new IECTypeConverter().ConvertToType(data, ItemIECType, ref text))
				return false;
			SetValue(text);
			return true;
		}

		/// <summary>
		/// Raw bytes of a special type value; null when the value is not held as bytes.
		/// </summary>
		public byte[] ItemValueAsArrayForSpecialType
		{
			get
			{
				object value = null;
				GetValue(ref value);
				return value as byte[];
			}
		}

		/// <summary>
		/// An item shown as a button (a trigger) starts its function: its value is written to the
		/// drive.
		/// </summary>
		public void ButtonPressed()
		{
			if (m_drive == null || !m_drive.IsOnline)
				return;
			byte status = 0;
			m_drive.WriteValue(this, false, ref status);
		}

		public bool HasValueChanged
		{
			get { return m_hasValueChanged; }
		}

		/// <summary>
		/// Value before the last edit; null when the value was not edited.
		/// </summary>
		public object PreviousValue
		{
			get { return m_previousValue; }
		}

		/// <summary>
		/// Raw value as the drive holds it (scaled integer, text, or bytes shown in hex).
		/// </summary>
		public string ItemValue
		{
			get
			{
				object value = null;
				if (!GetValue(ref value))
					return string.Empty;
				byte[] bytes = value as byte[];
				if (bytes != null)
					return BitConverter.ToString(bytes).Replace("-", "");
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			set { SetValue(value); }
		}

		public int EditableDecimals
		{
			get { return Math.Max(0, GetAttributeInt(TABLE_COLUMN_NAME_DECIMALS, 0)); }
		}

		/// <summary>
		/// Scales a raw value by the item's decimals; a value that is no number stays as it is.
		/// </summary>
		private string Unscale(string raw)
		{
			double number;
			int decimals = EditableDecimals;
			if (decimals == 0 || !double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				return raw;
			return (number / Math.Pow(10, decimals)).ToString("F" + decimals, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Value for editing: the raw value divided by 10^decimals. Setting it records the
		/// previous value for undo and stores the raw value.
		/// </summary>
		public string ItemEditableValue
		{
			get
			{
				if (ISSpecialType)
					return ItemValue;
				return Unscale(ItemValue);
			}
			set
			{
				object old = null;
				GetValue(ref old);
				m_previousValue = old;

				string raw = value;
				double number;
				int decimals = EditableDecimals;
				if (decimals > 0 && double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
					raw = Math.Round(number * Math.Pow(10, decimals)).ToString(CultureInfo.InvariantCulture);
				SetValue(raw);
				RefreshAndNotifyUI("ItemEditableValue");
				RefreshAndNotifyUI("ItemFormattedValue");
			}
		}

		/// <summary>
		/// Forgets the previous value: the edit is kept.
		/// </summary>
		public void CommitValue()
		{
			m_previousValue = null;
		}

		/// <summary>
		/// Puts the value back to what it was before the last edit.
		/// </summary>
		public void UndoValueChange()
		{
			if (m_previousValue == null)
				return;
			SetValue(m_previousValue);
			m_previousValue = null;
			RefreshAndNotifyUI("ItemEditableValue");
			RefreshAndNotifyUI("ItemFormattedValue");
		}

		/// <summary>
		/// Value as shown: the conversion table text of an enumeration, the formatted special
		/// type, or the unscaled number.
		/// </summary>
		public string ItemFormattedValue
		{
			get { return FormatValue(ItemValue); }
		}

		public string ItemFormattedDefault
		{
			get { return FormatValue(GetAttributeString(TABLE_COLUMN_NAME_DEFAULT)); }
		}

		public string UnformattedDefault
		{
			get { return GetAttributeString(TABLE_COLUMN_NAME_DEFAULT); }
		}

		public string ItemMin
		{
			get { return Unscale(ItemMinUnformatted); }
		}

		public string ItemMax
		{
			get { return Unscale(ItemMaxUnformatted); }
		}

		public string ItemMinUnformatted
		{
			get { return GetAttributeString(TABLE_COLUMN_NAME_MIN); }
		}

		public string ItemMaxUnformatted
		{
			get { return GetAttributeString(TABLE_COLUMN_NAME_MAX); }
		}

		/// <summary>
		/// The default value as the drive holds it; false when the item has none.
		/// </summary>
		public bool TryGetDefaultData(ref object data)
		{
			string text = UnformattedDefault;
			if (text == string.Empty)
				return false;
			data = text;
			return true;
		}

		/// <summary>
		/// True when the data can't be the item's value: it doesn't parse as the item's IEC type,
		/// or a number lies outside the item's min and max (both as the drive holds them). A
		/// special type's value is bytes, which have no text form to check.
		/// </summary>
		public bool IsInvalidValue(object data)
		{
			if (ISSpecialType)
				return false;
			string text = Convert.ToString(data, CultureInfo.InvariantCulture);
			object parsed = null;
			string error;
			if (!new IECTypeConverter().ValidateValue(ItemIECType, text, ref parsed, out error))
				return true;
			double number, limit;
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				return false;
			if (double.TryParse(ItemMinUnformatted, NumberStyles.Float, CultureInfo.InvariantCulture, out limit) && number < limit)
				return true;
			return double.TryParse(ItemMaxUnformatted, NumberStyles.Float, CultureInfo.InvariantCulture, out limit) && number > limit;
		}

		/// <summary>
		/// Limits of a special type as the drive's raw bytes; null when they are not held as bytes.
		/// </summary>
		public byte[] ItemMinAsArray
		{
			get { ItemAttribute attribute = GetAttribute(TABLE_COLUMN_NAME_MIN); return attribute == null ? null : attribute.Value as byte[]; }
		}

		public byte[] ItemMaxAsArray
		{
			get { ItemAttribute attribute = GetAttribute(TABLE_COLUMN_NAME_MAX); return attribute == null ? null : attribute.Value as byte[]; }
		}

		private string FormatValue(string raw)
		{
			if (raw == string.Empty)
				return raw;

			ConvPairTable table = null;
			int number;
			if (GetConvPairTable(ref table) && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				string text = string.Empty;
				if (table.GetText(number, ref text))
					return text;
			}

			if (ISSpecialType && m_drive != null && m_drive.SDTFormatManager != null)
			{
				object value = null;
				byte[] bytes;
				if (GetValue(ref value) && (bytes = value as byte[]) != null)
				{
					SpecialDataTypeFormatInfo info = m_drive.SDTFormatManager.GetSpecialDataTypeFormatInformation(ItemIECType);
					if (info != null)
						return info.GetFormattedValue(bytes, SpecialFormat);
				}
			}
			return Unscale(raw);
		}

		/// <summary>
		/// Format string of a special type item (its Format attribute); empty for the default format.
		/// </summary>
		public string SpecialFormat
		{
			get
			{
				// A plain number selects one of the drive's format handlers, not a format string.
				string format = GetAttributeText(TABLE_COLUMN_NAME_FORMAT);
				int number;
				if (format == string.Empty || int.TryParse(format, out number))
					return string.Empty;
				return format;
			}
		}

		/// <summary>
		/// True when the Format attribute is a plain number, which selects one of the drive's
		/// format handlers instead of a format string.
		/// </summary>
		public bool HasSpecialFormatHandlingNumber
		{
			get
			{
				int number;
				return int.TryParse(GetAttributeText(TABLE_COLUMN_NAME_FORMAT), out number);
			}
		}
		#endregion

		#region Lookups
		/// <summary>
		/// The conversion table of the item: the one its ConvPairTable attribute points at.
		/// </summary>
		public bool GetConvPairTable(ref ConvPairTable convPairTable)
		{
			if (m_drive == null)
				return false;
			ItemAttribute attribute = GetAttribute(TABLE_COLUMN_NAME_CONVPAIRTABLE);
			if (attribute == null)
				return false;
			return m_drive.ConvPairTableStorage.GetConvPairTable(attribute.Module, attribute.Table, ref convPairTable);
		}

		/// <summary>
		/// Value and text pairs for a combo box, only the visible ones.
		/// </summary>
		public bool TryGetComboSource(out List<KeyValuePair<int, string>> source)
		{
			source = null;
			ConvPairTable table = null;
			if (!GetConvPairTable(ref table))
				return false;
			source = new List<KeyValuePair<int, string>>();
			foreach (ConversionPair pair in table.GetPairs())
			{
				if (table.IsVisible(pair.Value))
					source.Add(new KeyValuePair<int, string>(pair.Value, pair.Text));
			}
			return true;
		}

		/// <summary>
		/// The texts of the bits set in a bit enumeration value.
		/// </summary>
		public bool TryGetFlagSet(out List<string> flags)
		{
			flags = null;
			ConvPairTable table = null;
			long value;
			if (Type != ItemType.BitEnumeration || !GetConvPairTable(ref table)
				|| !long.TryParse(ItemValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return false;
			flags = new List<string>();
			foreach (ConversionPair pair in table.GetPairs())
			{
				if (pair.Value >= 0 && pair.Value < 64 && (value & (1L << pair.Value)) != 0)
					flags.Add(pair.Text);
			}
			return true;
		}
		#endregion

		#region Notification
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public void RefreshAndNotifyUI(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
