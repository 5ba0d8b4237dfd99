/*
 * Contract resolving a TargetInfo from either a string or a stream source.
 */
#pragma warning disable 1591

namespace App
{
	using System.IO;
	using GalbeVan;
	
	
	public interface ITargetResolver
	{
		
		GalbeVan.TargetInfo Resolve(string source);
		
		GalbeVan.TargetInfo Resolve(System.IO.Stream source);
	}
}
