/*
 * Holds two internal static string-to-int dictionaries shared assembly-wide; each stays null until
 * assigned.
 */
#pragma warning disable 1591

namespace App
{
	using System.Collections.Generic;
	using GalbeVan;
	
	
    internal class LookupCache
	{
        internal static System.Collections.Generic.Dictionary<string, int> NameIndex;
        internal static System.Collections.Generic.Dictionary<string, int> CodeIndex;
    }
}
