namespace GalbeVan
{
	/// <summary>
	/// Steps of a walk over a group's children: where a walk starts and how far one step goes.
	/// </summary>
	internal enum ExecuteType
	{
		Reset = 0,
		NextItem = 1
	}
}
