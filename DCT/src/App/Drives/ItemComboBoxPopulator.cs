/*
 * Walks a drive's element tree as a visitor and either fills a combo box or gathers matching items
 * into a list. Calling Accept on the root group calls back into VisitItem for items, which filters
 * them by kind, special type and visibility. The collectOnly, itemKinds and skipUnassigned fields
 * carry the mode of the current walk and persist between calls on one instance.
 */
using GalbeVan = global::GalbeVan;
using System.Windows.Controls;
using System.Collections.Generic;
using CommUtils = global::CommUtils;
using System.Collections.ObjectModel;
namespace App.Drives
{
  public class ItemComboBoxPopulator : IElementVisitor
  {
    private ComboBox comboBox;
    private IList<GalbeVan.Item.ItemKind> itemKinds;
    private bool collectOnly;
    private bool skipUnassigned;
    private global::System.Collections.Generic.List<GalbeVan.Item> collectedItems;
    public void Initialize(GalbeVan.Drive drive, ComboBox targetComboBox, IList<GalbeVan.Item.ItemKind> kinds)
    {
      comboBox = targetComboBox;
      itemKinds = kinds;
      // With no root group the combo box is left untouched.
      if (drive.RootGroup != null)
      {
        ((GalbeVan.Element)drive.RootGroup).Accept(this);
      }
    }
    /// <summary>
    /// Wraps a single kind in a one-element list for the list overload.
    /// </summary>
    public void Initialize(GalbeVan.Drive drive, ComboBox targetComboBox, GalbeVan.Item.ItemKind kind)
    {
      global::System.Collections.Generic.List<GalbeVan.Item.ItemKind> d = new global::System.Collections.Generic.List<GalbeVan.Item.ItemKind>();
      d.Add(kind);
      Initialize(drive, targetComboBox, d);
    }
    public global::System.Collections.Generic.List<GalbeVan.Item> CollectItems(GalbeVan.ItemGroup group, IList<GalbeVan.Item.ItemKind> kinds, bool skipUnassignedItems)
    {
      // collectOnly is assigned only here; Initialize reads whatever value the field already
      // holds, which is false on a fresh instance.
      collectOnly = ConstantPool.ReadInt32(22271) != 0;
      // A new list is made on each call, so the returned list is not shared with later calls.
      collectedItems = new global::System.Collections.Generic.List<GalbeVan.Item>();
      itemKinds = kinds;
      skipUnassigned = skipUnassignedItems;
      if (group != null)
      {
        ((GalbeVan.Element)group).Accept(this);
      }
      return collectedItems;
    }
    public ObservableCollection<IItemLocation> BuildViewModels(GalbeVan.ItemGroup group, IList<GalbeVan.Item.ItemKind> kinds, bool skipUnassignedItems)
    {
      global::System.Collections.Generic.List<GalbeVan.Item> d = CollectItems(group, kinds, skipUnassignedItems);
      ObservableCollection<IItemLocation> e = new ObservableCollection<IItemLocation>();
      foreach (GalbeVan.Item o in d)
      {
        e.Add(new ItemNode(o));
      }
      return e;
    }
    /// <summary>
    /// Values come in the key order of the sorted list; locations whose data type IECTypeConverter
    /// excludes are dropped.
    /// </summary>
    public ObservableCollection<IItemLocation> BuildViewModels(global::System.Collections.Generic.SortedList<string, ItemLocation> locations)
    {
      ObservableCollection<IItemLocation> d = new ObservableCollection<IItemLocation>();
      CommUtils.IECTypeConverter e = new CommUtils.IECTypeConverter();
      foreach (ItemLocation o in locations.Values)
      {
        if (!e.IsExcludedType(o.DataType))
        {
          d.Add(new VariableNode(o));
        }
      }
      return d;
    }
    public void VisitItem(GalbeVan.ItemGroup group, GalbeVan.Item item)
    {
      if (itemKinds.Contains((GalbeVan.Item.ItemKind)item.Type))
      {
        if (!item.IsSpecialType)
        {
          if (((GalbeVan.Element)item).Visible)
          {
            // Every accepted item has its IDUIText overwritten, in both collecting and combo box
            // mode.
            item.IDUIText = AppSettings.MessageCatalog.GetString(StringPool.ReadString(19229));
            if (collectOnly)
            {
              if (skipUnassigned)
              {
                // An ItemID of zero counts as unassigned and is skipped only when skipUnassigned
                // is set.
                if (item.ItemID == 0)
                {
                  return;
                }
              }
              collectedItems.Add(item);
              return;
            }
            ItemComboBoxItem d = new ItemComboBoxItem(item);
            d.Content = item.SignalName;
            comboBox.Items.Add(d);
            // Selecting each new entry leaves the last accepted item selected after the walk.
            comboBox.SelectedItem = d;
          }
        }
      }
    }
    /// <summary>
    /// The remaining visitor callbacks do nothing; only items matter here.
    /// </summary>
    public void HandleGroupLink(GalbeVan.ItemGroup group, GalbeVan.ItemGroup linkedGroup)
    {
    }
    public void HandleAttributeChanged(GalbeVan.ItemGroup group, GalbeVan.ItemAttribute attribute)
    {
    }
    public void HandleAttributeChanged(GalbeVan.Item item, GalbeVan.ItemAttribute attribute)
    {
    }
    public void HandleAttributeValue(GalbeVan.ItemAttribute attribute, AttributeValue value)
    {
    }
  }
}
