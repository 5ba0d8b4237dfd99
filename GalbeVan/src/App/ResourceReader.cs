using System;
using System.IO;
using System.Reflection;

namespace App
{
	/// <summary>
	/// Pool of the hidden numeric constants of this part, kept in the embedded resource
	/// "GalbeVan%". PoolResource loads no usable pool from it, so members that read a constant
	/// throw InvalidOperationException.
	/// </summary>
	internal static class ResourceReader
	{
		private const string ResourceName = "GalbeVan%";

		private static readonly byte[] payload = PoolResource.Load(ResourceName);

		internal static int ReadInt32(int position)
		{
			return BitConverter.ToInt32(PoolResource.Check(payload, ResourceName), position);
		}

		internal static long ReadInt64(int position)
		{
			return BitConverter.ToInt64(PoolResource.Check(payload, ResourceName), position);
		}

		internal static double ReadDouble(int position)
		{
			return BitConverter.ToDouble(PoolResource.Check(payload, ResourceName), position);
		}
	}

	/// <summary>
	/// Loads a pool resource of this assembly.
	/// </summary>
	internal static class PoolResource
	{
		/// <summary>
		/// Gives null when the assembly does not carry the resource.
		/// </summary>
		internal static byte[] Load(string resourceName)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			if (stream == null)
				return null;

			using (stream)
			{
				// No decoder for this part's pools is at hand: a present resource is not usable.
				return null;
			}
		}

		internal static byte[] Check(byte[] payload, string resourceName)
		{
			if (payload == null)
				throw new InvalidOperationException("The hidden pool '" + resourceName + "' is not available.");
			return payload;
		}
	}
}
