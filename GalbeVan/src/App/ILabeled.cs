/*
 * Contract exposing read-only Label text and an integer Size2.
 */
#pragma warning disable 1591

namespace App
{
	
	
	public interface ILabeled
	{
		
		string Label
		{
			get;
		}
		
		int Size2
		{
			get;
		}
	}
}
