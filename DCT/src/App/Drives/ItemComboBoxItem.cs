/*
 * A combo box entry that carries either a domain item or a level kind alongside the content it
 * displays.
 */
using GalbeVan = global::GalbeVan;
using System.Windows.Controls;
using System;
namespace App.Drives
{
  public class ItemComboBoxItem : ComboBoxItem
  {
    private GalbeVan.Item item;
    private ItemKind type;
    /// <summary>
    /// Each constructor sets only one property, so the other keeps its default: a null Item or
    /// Level0.
    /// </summary>
    public ItemComboBoxItem(ItemKind kind)
    {
      Type = kind;
    }
    public ItemComboBoxItem(GalbeVan.Item domainItem)
    {
      Item = domainItem;
    }
    public GalbeVan.Item Item
    {
      get
      {
        return item;
      }
      set
      {
        item = value;
      }
    }
    public ItemKind Type
    {
      get
      {
        return type;
      }
      set
      {
        type = value;
      }
    }
    public enum ItemKind
    {
      Level0,
      Level1,
      Level2,
      Level3,
      Level4,
    }
  }
}
