/*
 * Implements IArchiverFactory by returning a new ZipArchiver on every CreateArchiver call.
 */
using System.Runtime.CompilerServices;
using System.Security;
using Base;
using Utils;

namespace Core
{
	public class ArchiverFactory : IArchiverFactory
	{
		public IArchiver CreateArchiver()
		{
			return new ZipArchiver();
		}
	}
}
