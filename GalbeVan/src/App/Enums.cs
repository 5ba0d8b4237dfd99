/*
 * Defines three int-backed enums with explicit values.
 */
#pragma warning disable 1591

namespace App
{
	
	/// <summary>
	/// Values are sparse (0, 1, 10, 20, 100), so Enum.IsDefined rejects 5.
	/// </summary>
	public enum Priority : int
	{
		
		Zero = 0,
		
		One = 1,
		
		Ten = 10,
		
		Twenty = 20,
		
		Hundred = 100,
	}
	
	public enum Mode : int
	{
		
		Default = 0,
		
		Alternate = 1,
	}
	
	public enum Status : int
	{
		
		Pending = 0,
		
		Active = 1,
		
		Closed = 2,
	}
}
