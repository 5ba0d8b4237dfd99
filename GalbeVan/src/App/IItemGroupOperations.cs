/*
 * Contract for group operations that take a target group plus a source group or an item.
 */
#pragma warning disable 1591

namespace App
{
	using GalbeVan;
	
	
	public interface IItemGroupOperations
	{
		
		void MergeGroups(GalbeVan.ItemGroup target, GalbeVan.ItemGroup source);
		
		void AssignItem(GalbeVan.ItemGroup target, GalbeVan.Item item);
	}
}
