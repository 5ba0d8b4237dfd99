/*
 * Declares this part of DirectoryCreator, a static Instance field; ZipArchiver calls its static
 * Invoke.
 */
using System.Runtime.CompilerServices;
using System.Security;

namespace Core
{
	internal sealed partial class DirectoryCreator
	{
		internal static readonly DirectoryCreator Instance;
	}
}
