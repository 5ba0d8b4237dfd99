using System;
using System.Text;

namespace App
{
	/// <summary>
	/// Pool of the hidden strings of this part, kept in the embedded resource "GalbeVan$" as
	/// length-prefixed UTF-16 texts. Unavailable like ResourceReader's pool.
	/// </summary>
	internal static class StringResources
	{
		private const string ResourceName = "GalbeVan$";

		private static readonly byte[] payload = PoolResource.Load(ResourceName);

		/// <summary>
		/// The length prefix takes 1, 2 or 4 bytes: top bit clear gives 7 bits, bits 10 give 14
		/// bits, bits 11 give 30 bits; the length counts bytes.
		/// </summary>
		internal static string ReadString(int position)
		{
			byte[] data = PoolResource.Check(payload, ResourceName);
			int length;
			if ((data[position] & 0x80) == 0)
			{
				length = data[position];
				position++;
			}
			else if ((data[position] & 0x40) == 0)
			{
				length = (data[position] & 0x3F) << 8 | data[position + 1];
				position += 2;
			}
			else
			{
				length = (data[position] & 0x3F) << 24 | data[position + 1] << 16 | data[position + 2] << 8 | data[position + 3];
				position += 4;
			}
			if (length < 1)
				return string.Empty;
			return string.Intern(Encoding.Unicode.GetString(data, position, length));
		}
	}
}
