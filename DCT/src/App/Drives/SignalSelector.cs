/*
 * Edits an item whose value is one entry of the item's FlagSet. The constructor subscribes to the
 * item's PropertyChanged event and fills the combo with one entry per valid flag value. It selects
 * the entry whose text matches the text of the item's current integer value. When the item has no
 * flag set, the combo is disabled. The bit-mask combo control is the only one shown. Any property
 * change queues a refresh on the dispatcher, and Detach removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using DCT;

namespace App.Drives
{
  public class SignalSelector : IItemEditor
  {
    private GalbeVan.Item item;
    private delegate void RefreshHandler();

    public SignalSelector( GalbeVan.Item editedItem )
    {
      item = editedItem;
      item.PropertyChanged += new PropertyChangedEventHandler( OnItemPropertyChanged );
      FillItems();
      InitializeControls();
      ValueComboBox.DropDownClosed += new EventHandler( OnDropDownClosed );
    }

    public void Detach()
    {
      item.PropertyChanged -= new PropertyChangedEventHandler( OnItemPropertyChanged );
    }

    /// <summary>
    /// The selection is matched by text, not by value, so if two values share a text, the later one
    /// ends up selected.
    /// </summary>
    private void FillItems()
    {
      FlagSet flagSet = null;
      if ( item.TryGetFlagSet( ref flagSet ) )
      {
        List<int> values = flagSet.GetValues();
        for ( int i = 0; i < values.Count; i += 1 )
        {
          if ( flagSet.IsValid( values[ i ] ) )
          {
            string text = string.Empty;
            // The text is looked up by the entry's value, values[i].
            bool hasText = flagSet.TryGetText( values[ i ], ref text );
            CPComboItem comboItem = new CPComboItem( text, values[i], true );
            ComboBoxItem boxItem = new CpComboBoxItem( comboItem );
            boxItem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            boxItem.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            boxItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            boxItem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // The name uses the position in the full value list, so invalid values leave gaps. For
            // values [0,1,2] with 1 invalid, the names are "b0" and "b2".
            boxItem.Name = "b" + i.ToString();

            int index = ValueComboBox.Items.Add( boxItem );
            string currentText = string.Empty;
            int currentValue = 0;
            // If ItemValue does not parse as an integer, no entry is selected here.
            if ( int.TryParse( item.ItemValue, out currentValue ) )
            {
              if ( flagSet.TryGetText( currentValue, ref currentText ) )
              {
                if ( text == currentText )
                {
                  ValueComboBox.SelectedItem = boxItem;
                }
              }
            }
          }
        }
      }
      else
      {
        ValueComboBox.IsEnabled = false;
      }
    }

    protected override void ApplyState()
    {
      ShowControl( UpdateReason.BitMaskComboBoxControl );
    }

    /// <summary>
    /// Finds the entry whose content equals UiText.Text. When none matches, it falls back to the
    /// first entry, and it throws when the combo is empty.
    /// </summary>
    public override ComboBoxItem GetSelectedComboItem()
    {
      foreach ( CpComboBoxItem boxItem in ValueComboBox.Items )
      {
        if ( boxItem.ComboItem.Content.Equals( UiText.Text ) )
        {
          return boxItem;
        }
      }
      if ( ValueComboBox.Items.Count > 0 )
      {
        return ValueComboBox.Items[0] as ComboBoxItem;
      }
      else
      {
        throw new Exception( "ComboBox Valid Items 0, Something is Wrong with it." );
      }
    }

    public override string GetValueText()
    {
      string valueText = string.Empty;
      if ( item != null )
      {
        FlagSet flagSet = null;
        bool hasFlagSet = item.TryGetFlagSet( ref flagSet );
        int value = 0;
        // If ItemValue does not parse, value stays 0 and the text for 0 is looked up.
        bool parsed = int.TryParse( item.ItemValue, out value );
        if ( hasFlagSet )
        {
          bool hasText = flagSet.TryGetText( value, ref valueText );
        }
      }
      // Without an item or a flag set, this stays empty.
      return valueText;
    }

    /// <summary>
    /// Gives null when nothing is selected or when the content is not a CPComboItem.
    /// </summary>
    public override object GetSelectedItemData()
    {
      if (ValueComboBox.SelectedItem != null)
      {
        return ((ComboBoxItem)ValueComboBox.SelectedItem).Content as CPComboItem;
      }
      return null;
    }

    /// <summary>
    /// The "as" cast gives null, not empty, when the content is not a string.
    /// </summary>
    public override string GetSelectedKey()
    {
      if (ValueComboBox.SelectedItem != null)
      {
        return ((ComboBoxItem)ValueComboBox.SelectedItem).Content as string;
      }
      return string.Empty;
    }

    /// <summary>
    /// Unlike MultiModeSignalSelector, this does not filter by property name, so every change
    /// queues a refresh.
    /// </summary>
    private void OnItemPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      DispatcherOperation operation = Dispatcher.CurrentDispatcher.BeginInvoke( new RefreshHandler( UpdateControl ) );
    }

    private void OnDropDownClosed( object sender, EventArgs e )
    {
      ShowControl( UpdateReason.BitMaskComboBoxControl );
      NotifyValueChanged();
    }

    private void UpdateControl()
    {
      ShowControl( CurrentControl );
    }
  }
}
