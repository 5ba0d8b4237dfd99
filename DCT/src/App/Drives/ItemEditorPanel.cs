/*
 * Edits one GalbeVan.Item for ItemEditorBase. Both the edit and the display text come from the
 * item's ItemValue, and the combo text comes from InputTextBox. The constructor subscribes to the
 * item's PropertyChanged and to the combo box events; Detach removes only the PropertyChanged
 * subscription.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace App.Drives
{
	public class ItemEditorPanel : ItemEditorBase
	{
		#region Fields

		private delegate void RefreshDelegate();

		private GalbeVan.Item fValueItem;

		#endregion Fields

		#region Construction / Destruction

		public ItemEditorPanel(GalbeVan.Item item)
		{
			fValueItem = item;
			fValueItem.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
			InitComboBox();
			comboBoxString.DropDownClosed += new EventHandler(comboBoxString_DropDownClosed);
			comboBoxString.SelectionChanged += new SelectionChangedEventHandler(comboBoxString_SelectionChanged);
		}

		public void Detach()
		{
			fValueItem.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
		}

		#endregion Construction / Destruction

		#region Methods

		#region Events

		protected override void OnRefreshRequested()
		{
			// A refresh request is handled like a loss of keyboard focus.
			ComboBoxTextChanged(EditorCommand.CONTROLTYPE_LostKeyBoardFocus);
		}

		public override string GetEditValue()
		{
			if (fValueItem != null)
			{
				return fValueItem.ItemValue;
			}
			else
			{
				return string.Empty;
			}
		}

		public override string GetDisplayValue()
		{
			if (fValueItem != null)
			{
				return fValueItem.ItemValue;
			}
			else
			{
				return string.Empty;
			}
		}

		public override string GetComboText()
		{
			return InputTextBox.Text;
		}

		private void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Queues the combo check on the current thread's dispatcher, so it runs after the
			// raising code has finished rather than inside it.
			Dispatcher.CurrentDispatcher.BeginInvoke(new RefreshDelegate(CheckComboBoxString), null);
		}

		private void comboBoxString_DropDownClosed(object sender, EventArgs e)
		{
			ComboBoxTextChanged(EditorCommand.CONTROLTYPE_SelectionChanged);
			// Both user paths mark the combo text as set; the dispatcher-driven
			// CheckComboBoxString does not.
			base.ComboBoxTextIsSet();
		}

		private void comboBoxString_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBoxTextChanged(EditorCommand.CONTROLTYPE_SelectionChanged);
			base.ComboBoxTextIsSet();
		}

		private void CheckComboBoxString()
		{
			ComboBoxTextChanged(EditorCommand.CONTROLTYPE_SelectionChanged);
		}

		#endregion Events

		#endregion Methods
	}
}
