/*
 * Edits a value that refers to a signal, read according to a separate mode item. The constructor
 * subscribes to the value item's PropertyChanged event and fills the combo with one
 * SignalComboItem per signal. It selects the entry whose ItemID matches the value, then calls
 * InitializeControls and hooks the combo events. The mode item's text picks an EditorMode, and
 * that mode decides which control is shown and how the value text and key are produced. Detach
 * removes the PropertyChanged subscription.
 */
using System;
using System.Collections.Generic;
using GalbeVan;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace App.Drives
{
  internal class MultiModeSignalSelector : IItemEditor
  {
    public delegate void SelectionChangedHandler( object sender );
    private delegate void UpdateDelegate();
    private Item valueItem;
    private Item modeItem;

    public event SelectionChangedHandler SelectionChanged;

    public MultiModeSignalSelector( Item editedValueItem,
                                    Item editedModeItem,
                                    List<Item> signalItems)
    {
      valueItem = editedValueItem;
      // Detach must later remove this subscription.
      valueItem.PropertyChanged += new PropertyChangedEventHandler( OnValueItemPropertyChanged );
      modeItem = editedModeItem;
      FillItems( signalItems );
      InitializeControls();
      // The combo is filled and its initial selection set before these handlers are attached, so
      // the initial selection does not call NotifyValueChanged.
      ValueComboBox.DropDownClosed += new EventHandler( OnDropDownClosed );
      ValueComboBox.SelectionChanged += new SelectionChangedEventHandler( OnSelectionChanged );
    }

    public void Detach()
    {
      // A new delegate still unsubscribes the original, because delegates with the same target and
      // method compare equal.
      valueItem.PropertyChanged -= new PropertyChangedEventHandler( OnValueItemPropertyChanged );
    }

    /// <summary>
    /// Maps the mode item's text to a mode. Any other text, such as "4" or null, falls to default
    /// and gives NotUsed.
    /// </summary>
    private EditorMode GetMode()
    {
      switch ( modeItem.ItemValue )
      {
        case "0":
          return EditorMode.NotUsed;
        case "1":
          return EditorMode.ID;
        case "2":
          return EditorMode.IDAndBit;
        case "3":
          return EditorMode.Constant;
        default:
          return EditorMode.NotUsed;
      }
    }

    private void FillItems( List<Item> signalItems )
    {
      foreach ( Item signalItem in signalItems )
      {
        SignalComboItem comboItem = new SignalComboItem( signalItem );
        int index = ValueComboBox.Items.Add( comboItem );
      }
      // When no signal's ID equals the item value the first signal is selected, and an empty
      // signal list throws here during construction.
      ValueComboBox.SelectedItem = FindById( valueItem.ItemValue );
    }

    private SignalComboItem FindByValue( string value )
    {
      foreach ( SignalComboItem comboItem in ValueComboBox.Items )
      {
        if ( comboItem.Item.ItemValue.Equals( value ) )
        {
          return comboItem;
        }
      }
      if ( ValueComboBox.Items.Count > 0 )
      {
        return ValueComboBox.Items[0] as SignalComboItem;
      }
      else
      {
        throw new Exception( "ComboBox Valid Items 0, Something is Wrong with it." );
      }
    }

    /// <summary>
    /// Matches by the string form of ItemID, so "7" finds ID 7 but "07" does not.
    /// </summary>
    private SignalComboItem FindById( string id )
    {
      foreach ( SignalComboItem comboItem in ValueComboBox.Items )
      {
        if ( comboItem.Item.ItemID.ToString().Equals( id ) )
        {
          return comboItem;
        }
      }
      if ( ValueComboBox.Items.Count > 0 )
      {
        return ValueComboBox.Items[0] as SignalComboItem;
      }
      else
      {
        throw new Exception( "ComboBox Valid Items 0, Something is Wrong with it." );
      }

    }

    /// <summary>
    /// Unlike FindById, a missing ID neither falls back to the first entry nor throws: the ID text
    /// itself is returned, so "42" displays as "42".
    /// </summary>
    private string GetNameById( string id )
    {
      foreach ( SignalComboItem comboItem in ValueComboBox.Items )
      {
        if ( comboItem.Item.ItemID.ToString().Equals( id ) )
        {
          return comboItem.Item.ItemName;
        }
      }
      return id;
    }

    /// <summary>
    /// In NotUsed mode no control is shown.
    /// </summary>
    protected override void ApplyState()
    {
      EditorMode mode = GetMode();
      switch ( mode )
      {
        case EditorMode.ID:
        case EditorMode.IDAndBit:
          ShowControl( UpdateReason.PredefinedComboBoxControl );
          break;
        case EditorMode.Constant:
          ShowControl( UpdateReason.UserFriendlyComboBoxControl );
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Looks up the entry from the stored value item, not from the combo's current selection.
    /// </summary>
    public override ComboBoxItem GetSelectedComboItem()
    {
      EditorMode mode = GetMode();
      switch ( mode )
      {
        case EditorMode.ID:
        case EditorMode.IDAndBit:
          return FindById( valueItem.ItemValue );
        default:
          return null;
      }
    }

    public override string GetValueText()
    {
      if ( valueItem == null ||
           modeItem == null )
      {
        return string.Empty;
      }
      EditorMode mode = GetMode();
      switch ( mode )
      {
        case EditorMode.NotUsed:
          return string.Empty;
        case EditorMode.ID:
        case EditorMode.IDAndBit:
          // The displayed text comes from the signal's ItemName, while the combo entries display
          // SignalName.
          return GetNameById( valueItem.ItemValue );
        case EditorMode.Constant:
          return valueItem.ItemValue;
        default:
          return string.Empty;
      }
    }

    public override string GetItemValue()
    {
      if ( valueItem != null )
      {
        return valueItem.ItemValue;
      }
      return string.Empty;
    }

    /// <summary>
    /// ID modes read the combo's current selection and Constant reads the text box. NotUsed throws,
    /// so callers must check CurrentMode first.
    /// </summary>
    public override string GetSelectedKey()
    {
      EditorMode mode = GetMode();
      switch ( mode )
      {
        case EditorMode.ID:
        case EditorMode.IDAndBit:
          return ( ( SignalComboItem )ValueComboBox.SelectedItem ).Item.ItemID.ToString();
        case EditorMode.Constant:
          return InputTextBox.Text;
        default:
          throw new Exception( GetMode().ToString() + " is bu modda değil??????????" );
      }
    }

    public EditorMode CurrentMode
    {
      get { return GetMode(); }
    }

    private void OnValueItemPropertyChanged( object sender,
                                             PropertyChangedEventArgs e )
    {
      // Other property changes are ignored.
      if ( e.PropertyName == "ItemValue" )
      {
        // The refresh is queued on the dispatcher, so SelectionChanged below is raised before
        // UpdateControl runs.
        DispatcherOperation operation = Dispatcher.CurrentDispatcher.BeginInvoke( new UpdateDelegate( UpdateControl ) );
        RaiseSelectionChanged();
      }
    }

    private void OnDropDownClosed( object sender,
                                   EventArgs e )
    {
      ShowControl( UpdateReason.BitMaskComboBoxControl );
      NotifyValueChanged();
    }

    private void OnSelectionChanged( object sender,
                                     SelectionChangedEventArgs e )
    {
      ShowControl( UpdateReason.BitMaskComboBoxControl );
      NotifyValueChanged();
    }

    private void RaiseSelectionChanged()
    {
      if ( SelectionChanged != null )
      {
        SelectionChanged( this );
      }
    }

    /// <summary>
    /// Shows again whichever control is currently shown.
    /// </summary>
    private void UpdateControl()
    {
      ShowControl( CurrentControl );
    }
  }

  /// <summary>
  /// Displays the signal's SignalName and keeps the whole Item so that lookups can match on its
  /// ItemID and ItemValue.
  /// </summary>
  internal class SignalComboItem : ComboBoxItem
  {
    private Item item;

    public SignalComboItem( Item signalItem )
    {
      Item = signalItem;
      this.Content = signalItem.SignalName;
    }

    public Item Item
    {
      get { return item; }
      set { item = value; }
    }
  }
}
