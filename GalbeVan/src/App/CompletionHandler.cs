/*
 * Declares a parameterless void callback type, with missing-XML-doc warnings suppressed.
 */
#pragma warning disable 1591

namespace App
{
	
	public delegate void CompletionHandler();
}
