/*
 * Walks a drive's element tree as a visitor and appends a VariableReference to a caller-supplied
 * collection for each item that passes a filter. Collect stores the target before starting the
 * walk, because VisitItem writes into it. The group, attribute and attribute-value visits do
 * nothing.
 */
using System.Collections.ObjectModel;

namespace App.Drives {
  public class ItemCollector: IElementVisitor {
    private ObservableCollection<VariableReference> references;

    public ItemCollector() { }

    /// <summary>
    /// The target is appended to and never cleared, so repeated calls accumulate entries. A null
    /// RootGroup leaves the target unchanged.
    /// </summary>
    public void Collect(GalbeVan.Drive drive, ObservableCollection<VariableReference> target) {
      references = target;
      if(drive.RootGroup != null) {
        ((GalbeVan.Element)drive.RootGroup).Accept(this);
      }
    }

    /// <summary>
    /// An item is kept only if it is readable or writable, not a special type, not a string,
    /// visible, and has a nonzero address. An item that fails any of these tests is skipped without
    /// notice.
    /// </summary>
    public void VisitItem(GalbeVan.ItemGroup parent, GalbeVan.Item item) {
      if(item.IsReadable() || item.IsWritable()) {
        if(!item.IsSpecialType) {
          if(!item.IsString) {
            if(((GalbeVan.Element)item).Visible) {
              if(item.ItemAddress != 0) {
                references.Add(new VariableReference(item));
              }
            }
          }
        }
      }
    }

    public void VisitItemGroup(GalbeVan.ItemGroup parent, GalbeVan.ItemGroup group) { }

    public void VisitAttribute(GalbeVan.ItemGroup parent, GalbeVan.ItemAttribute attribute) { }

    public void VisitAttribute(GalbeVan.Item parent, GalbeVan.ItemAttribute attribute) { }

    public void VisitAttributeValue(GalbeVan.ItemAttribute parent, AttributeValue value) { }
  }
}
