/*
 * Receives tree nodes as they are added, each group or item with its parent group.
 */
using RendaNia.EventReporting;
using RendaNia;

namespace GalbeVan
{
    public interface ITreeFillListener
    {
        void AddItemGroup(ItemGroup parent, ItemGroup group);
        void AddItem(ItemGroup parent, Item item);
    }
   
}
