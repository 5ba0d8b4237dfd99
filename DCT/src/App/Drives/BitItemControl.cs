/*
 * Shows the single value item of an item group in a templated WPF control, lets the user edit it
 * through an ItemEditorPanel and a "UseBit" check box, and raises ItemChanged with the item once
 * an edit is accepted. LoadItems needs the template applied and must run before any check box
 * sync, and SignalBlock must be set before UpdateItemBinding, which binds fValueItem to the linked
 * input block's value and rebuilds the editor. Typed text flows from the editor into
 * ItemTextChangedProcess, which checks it against the item's IEC type and limits before writing
 * ItemEditableValue. Check box changes set ModeItemValue and push a category to the input block,
 * while InputChanged from the input block syncs the check box back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections;
using System.Collections.Generic;

namespace App.Drives
{
	public class BitItemControl : BlockControlBase
	{
		#region Fields

		private SignalBlock fGear;
		private ItemEditorPanel fTextBox;
		private CheckBox fUseBitCheckBox;
		private GalbeVan.Item fValueItem;

		#endregion Fields

		#region Construction / Destruction

		public BitItemControl()
		{
		}

		#endregion Construction / Destruction

		#region Event

		public delegate void ItemChangedHandler(GalbeVan.Item item);

		/// <summary>
		/// Raised only after ItemTextChangedProcess has written a new ItemEditableValue.
		/// </summary>
		public event ItemChangedHandler ItemChanged;

		#endregion Event

		#region Methods

		#region Public

		/// <summary>
		/// Removes any current editor by unsubscribing its handlers and taking its Grid out of
		/// ItemContainer and ControlList. If fValueItem is set, it then builds a new editor, seeds
		/// BitItemValue from the item and inserts the grid at index 2. With fValueItem null, no
		/// editor is left. Needs the template applied.
		/// </summary>
		private void SetItemContainer()
		{
			System.Windows.Controls.StackPanel itemContainer = (System.Windows.Controls.StackPanel)base.Template.FindName("ItemContainer", this);

			if (fTextBox != null)
			{
				fTextBox.ItemTextChanged -= new ItemEditorBase.TextChangedHandler(fTextBox_ItemTextChanged);
				fTextBox.ItemTextChanging -= new ItemEditorBase.BoolChangedHandler(fTextBox_ItemTextChanging);
				itemContainer.Children.Remove(fTextBox.Grid);
				base.ControlList.Remove(fTextBox);
				fTextBox = null;
			}

			//Das erste Containerkind reprasentiert das Label, entfernen falls vorhanden
			if (itemContainer.Children.Count == 4)
			{
				itemContainer.Children.Remove(itemContainer.Children[0]);
			}

			if (fValueItem != null)
			{
				fTextBox = new ItemEditorPanel(fValueItem);
				BitItemValue = fValueItem.ItemValue;
				fTextBox.ItemTextChanged += new ItemEditorBase.TextChangedHandler(fTextBox_ItemTextChanged);
				fTextBox.ItemTextChanging += new ItemEditorBase.BoolChangedHandler(fTextBox_ItemTextChanging);

				base.ControlList.Add(fTextBox);
				itemContainer.Children.Insert(2, fTextBox.Grid);
			}
		}

		void fTextBox_ItemTextChanged(object sender, string newText)
		{
			// BitItemValue is stored before validation, so the typed text is kept even when it is
			// rejected and can be committed later by UseBitCheckBox_Checked.
			BitItemValue = newText;
			ItemTextChangedProcess(newText);
		}

		void fTextBox_ItemTextChanging(object sender, bool canceled)
		{
			base.ItemTextChangingProcess(sender, canceled);
		}

		/// <summary>
		/// Rejected input returns without raising ItemChanged. Example with EditableDecimals 2:
		/// "12.34" parses to 12.34, scales to 1234 and rounds to 1234. GetVariant checks 1234
		/// against iecType, then against UnformattedItemMax and Min. If accepted, ItemEditableValue
		/// becomes "12.34", the unscaled value.
		/// </summary>
		private void ItemTextChangedProcess(string newText)
		{
			if (fValueItem == null)
				return;

			//if the Item has not changed, return
			if (newText == fValueItem.ItemValue)
				return;

			CommUtils.IECTypeConverter iecTypeConverter = new CommUtils.IECTypeConverter();

			// Passed by ref, so IsEditableValueCompatible may replace this starting type with the
			// one later used by GetVariant.
			int iecType = (int)CommUtils.EnumCommon.IECTYPES.UINT16;

			if (fValueItem.IsEditableValueCompatible(ref iecType))
			{
				// Introduce check for undefined IECTypes
				if (iecTypeConverter.IsIECUndefinedIEC(iecType))
				{
					throw new Exception("Undefined IECType");
				}

				// Types strictly between UNDEFINED and RECORD take the string path. Their code
				// minus STRING is the allowed length, and longer text is dropped without notice.
				if (((fValueItem.ItemIECType > (int)CommUtils.EnumCommon.IECTYPES.UNDEFINED) && (fValueItem.ItemIECType < (int)CommUtils.EnumCommon.IECTYPES.RECORD)))
				{
					int iebLength = fValueItem.ItemIECType - (int)CommUtils.EnumCommon.IECTYPES.STRING;

					if (newText.Length <= iebLength)
					{
						fValueItem.ItemEditableValue = newText;
						if (this.ItemChanged != null)
							this.ItemChanged(fValueItem);
					}
					return;
				}

				//Wert ist Integer oder Float, ggf. mit Komma -> deshalb nochmaliger Versuch mit Conversion

				string iecErrText = string.Empty;
				object varValue = null;

				double valueFormatted = 0;
				double value = 0;

				// double.TryParse uses the current culture, and text that does not parse is
				// ignored.
				if (!double.TryParse(newText, out valueFormatted))
				{
					return;
				}

				//Wert konvertieren
				value = valueFormatted * System.Math.Pow(10, fValueItem.EditableDecimals);
				value = Math.Round(value, 0);

				if (iecTypeConverter.GetVariant(iecType, value.ToString(), ref varValue, out iecErrText))
				{
					// Compares the scaled, rounded value, so the item's limits are in unformatted
					// units.
					if (value <= System.Convert.ToDouble(fValueItem.UnformattedItemMax))
					{
						if (value >= System.Convert.ToDouble(fValueItem.UnformattedItemMin))
						{
							fValueItem.ItemEditableValue = System.Convert.ToString(valueFormatted);
							if (this.ItemChanged != null)
								this.ItemChanged(fValueItem);
						}
					}
				}
			}
			else
			{
				throw new Exception("Unknown IEC type");
			}
		}

		/// <summary>
		/// Acts only when exactly one child is an Item of type ValueItem; zero or several leave the
		/// control unchanged. It writes the name and ID into the template text blocks, hooks the
		/// check box and starts ModeItemValue at "0". Calling it again adds a second pair of check
		/// box handlers.
		/// </summary>
		public void LoadItems(GalbeVan.ItemGroup item)
		{
			System.Collections.Generic.List<GalbeVan.Element> elements = ((GalbeVan.Element)item).Children;

			//nach Value-Item suchen
			System.Collections.Generic.IList<GalbeVan.Element> items = elements.FindAll(delegate(GalbeVan.Element i)
			{
				if (i is GalbeVan.Item)
				{
					return (((GalbeVan.Item)i).Type == (int)(GalbeVan.Item.ITEMTYPES.ValueItem));
				}
				return false;
			});

			if (items.Count == 1)
			{
				elements = ((GalbeVan.Element)item).Children;

				//nach ValueItem suchen
				items = elements.FindAll(delegate(GalbeVan.Element i)
				{
					if (i is GalbeVan.Item)
					{
						return (((GalbeVan.Item)i).Type == (int)(GalbeVan.Item.ITEMTYPES.ValueItem));
					}
					return false;
				});

				if (items.Count == 1)
				{
					ValueItem = (GalbeVan.Item)items[0];

					TextBlock textBlockToModify = (TextBlock)base.Template.FindName("LayoutTextBlock", this);
					textBlockToModify.Text = ValueItem.ItemName;

					TextBlock textBlockToModify2 = (TextBlock)base.Template.FindName("GerberTextBlock", this);
					textBlockToModify2.Text = ValueItem.ItemID.ToString();

					fUseBitCheckBox = (CheckBox)base.Template.FindName("UseBit", this);
					fUseBitCheckBox.Checked += new RoutedEventHandler(UseBitCheckBox_Checked);
					fUseBitCheckBox.Unchecked += new RoutedEventHandler(UseBitCheckBox_Unchecked);

					ModeItemValue = "0";
				}
			}
		}

		/// <summary>
		/// Besides setting mode "1", it selects PAIR_BIT_USED and re-runs validation on the last
		/// typed text. If any link in the chain is null, only the mode changes.
		/// </summary>
		void UseBitCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			ModeItemValue = "1";
			if (SignalBlock != null)
			{
				if (SignalBlock.LLPInputLineBlock != null)
				{
					if (SignalBlock.LLPInputLineBlock.LLPInputBlock != null)
					{
						SignalBlock.LLPInputLineBlock.LLPInputBlock.SelectCategory(LLPControlCommon.PAIR_BIT_USED);
						ItemTextChangedProcess(BitItemValue);
					}
				}
			}
		}

		/// <summary>
		/// Unlike the Checked handler, this does not re-run validation.
		/// </summary>
		void UseBitCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			ModeItemValue = "0";
			if (SignalBlock != null)
			{
				if (SignalBlock.LLPInputLineBlock != null)
				{
					if (SignalBlock.LLPInputLineBlock.LLPInputBlock != null)
					{
						SignalBlock.LLPInputLineBlock.LLPInputBlock.SelectCategory(LLPControlCommon.PAIR_BIT_UNUSED);
					}
				}
			}
		}

		#endregion

		#endregion Methods

		#region Properties

		#region Public

		public SignalBlock SignalBlock
		{
			get
			{
				return fGear;
			}
			set
			{
				fGear = value;

				// The back-reference is written on the new value, so it must not be null.
				fGear.LLPSignalBlock = this;
			}
		}

		/// <summary>
		/// With enable true and a full chain ending in a non-null value, this binds that value,
		/// subscribes to InputChanged and rebuilds the editor. In every other case it unsubscribes,
		/// clears fValueItem and leaves no editor. Each successful enable adds another InputChanged
		/// subscription.
		/// </summary>
		public void UpdateItemBinding(bool enable)
		{
			if (enable == true)
			{
				if (fGear.LLPInputLineBlock != null)
				{
					if (fGear.LLPInputLineBlock.LLPInputBlock != null)
					{
						if (fGear.LLPInputLineBlock.LLPInputBlock.LLPInputBlockValue != null)
						{
							fValueItem = fGear.LLPInputLineBlock.LLPInputBlock.LLPInputBlockValue;
							fGear.LLPInputLineBlock.LLPInputBlock.InputChanged += new InputLineBlock.InputChangedHandler(LLPInputBlock_InputChanged);
							SetItemContainer();
							return;
						}
					}
				}
			}

			if (fGear.LLPInputLineBlock != null)
			{
				if (fGear.LLPInputLineBlock.LLPInputBlock != null)
				{
					fGear.LLPInputLineBlock.LLPInputBlock.InputChanged -= new InputLineBlock.InputChangedHandler(LLPInputBlock_InputChanged);
				}
			}
			fValueItem = null;
			SetItemContainer();
		}

		/// <summary>
		/// Mirrors the input block's visibility into the check box: VISIBLE_LED checks it and
		/// HIDDEN unchecks it. The matching handler is detached around each IsChecked assignment,
		/// so no SelectCategory call goes back to the input block. ModeItemValue is set directly
		/// instead.
		/// </summary>
		void LLPInputBlock_InputChanged(object sender)
		{
			if (IsValueMatch() == true)
			{
				fGear.LLPInputLineBlock.LLPInputBlock.LLPInputBlockValue_PropertyChanged();
			}

			if (fGear.LLPInputLineBlock != null)
			{
				if (fGear.LLPInputLineBlock.LLPInputBlock.LLPInputBlockVisibility == LLPControlCommon.VISIBLE_LED)
				{
					if (fUseBitCheckBox.IsChecked == false)
					{
						fUseBitCheckBox.Checked -= new RoutedEventHandler(UseBitCheckBox_Checked);
						fUseBitCheckBox.IsChecked = true;
						fUseBitCheckBox.Checked += new RoutedEventHandler(UseBitCheckBox_Checked);
						ModeItemValue = "1";
					}
				}
				if (fGear.LLPInputLineBlock.LLPInputBlock.LLPInputBlockVisibility == LLPControlCommon.HIDDEN)
				{
					if (fUseBitCheckBox.IsChecked == true)
					{

						fUseBitCheckBox.Unchecked -= new RoutedEventHandler(UseBitCheckBox_Unchecked);
						fUseBitCheckBox.IsChecked = false;
						fUseBitCheckBox.Unchecked += new RoutedEventHandler(UseBitCheckBox_Unchecked);
						ModeItemValue = "0";

					}
				}
			}
		}

		/// <summary>
		/// Only Checked is detached, so unchecking a checked box still runs
		/// UseBitCheckBox_Unchecked, which sets mode "0" and selects PAIR_BIT_UNUSED.
		/// </summary>
		public void ResetCheckBox()
		{
			fUseBitCheckBox.Checked -= new RoutedEventHandler(UseBitCheckBox_Checked);
			fUseBitCheckBox.IsChecked = false;
			fUseBitCheckBox.Checked += new RoutedEventHandler(UseBitCheckBox_Checked);
		}

		/// <summary>
		/// Returns true when the signal item's value differs from ValueItem's ID as text, for
		/// example "7" against ID 5. Returns false when they are equal or when there is no input
		/// line block.
		/// </summary>
		public bool IsValueMatch()
		{
			if (fGear.LLPInputLineBlock != null)
			{
				if (fGear.LLPInputLineBlock.LLPInputBlock.SignalItem.ItemValue != ValueItem.ItemID.ToString())
				{
					return true;
				}
			}
			return false;
		}

		public GalbeVan.Item ValueItem { get; set; }

		/// <summary>
		/// Holds "1" while the bit is in use and "0" otherwise.
		/// </summary>
		public string ModeItemValue { get; set; }

		/// <summary>
		/// The last text typed, or the item's value when the editor was built.
		/// </summary>
		public string BitItemValue { get; set; }

		#endregion Public

		#endregion Properties
	}
}
