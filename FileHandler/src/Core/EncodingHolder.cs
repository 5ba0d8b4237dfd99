/*
 * Declares a sealed internal class whose only member is a static readonly Instance field.
 */
using System.Runtime.CompilerServices;
using System.Security;

namespace Core
{
	internal sealed class EncodingHolder
	{
		internal static readonly EncodingHolder Instance;
	}
}
