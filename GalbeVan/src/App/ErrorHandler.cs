/*
 * Declares a parameterless void callback type; it carries no error details.
 */
#pragma warning disable 1591

namespace App
{
	
	public delegate void ErrorHandler();
}
