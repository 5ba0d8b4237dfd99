/*
 * Contract for fetching items as ADO.NET DataTable and DataRow objects, filtered by category,
 * type, hidden flag and owner, and for listing data-table sources.
 */
#pragma warning disable 1591

namespace App
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using GalbeVan;
	
	
	public interface IItemRepository
	{
		
		System.Data.DataTable GetItems(int categoryId, int typeId, bool includeHidden, System.Guid ownerId);
		
		/// <summary>
		/// Overload that adds a refresh flag to the four-filter query.
		/// </summary>
		System.Data.DataTable GetItems(int categoryId, int typeId, bool includeHidden, System.Guid ownerId, bool refresh);
		
		System.Data.DataRow FindItem(int categoryId, int typeId, int itemId, bool includeHidden, bool exactMatch, System.Guid ownerId);
		
		System.Collections.Generic.IList<App.DataTableSource> ListItems();
	}
}

#pragma warning restore 1591
