/*
 * Loads a second embedded resource into a shared byte array on first use. Strings are then read
 * from it by byte offset, each preceded by a length.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;

namespace App.Drives {
	internal class StringPool {

		internal static readonly byte[] ResourceData;

		static StringPool() {
			if (StringPool.ResourceData == null) {
				string ctfn = Encoding.UTF8.GetString(Convert.FromBase64String("RENUJA=="));
				Stream cs = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(ctfn);
				StringPool.ResourceData = ResourceDecoder.Decode(97, cs); 
			}
		}

		#region Helper

		/// <summary>
		/// Uses the same one-, two- or four-byte length prefix as ConstantPool's CopyPrefixedBlock.
		/// The length counts bytes of UTF-16 little-endian text, so a length of 6 gives three
		/// characters.
		/// </summary>
		internal static String ReadString(Int32 offset) {
			Int32 stringLength = 0;
			if ((StringPool.ResourceData[offset] & 0x80) == 0) {
				stringLength = StringPool.ResourceData[offset];
				offset += 1;
			} else if ((StringPool.ResourceData[offset] & 0x40) == 0) {
				stringLength = ((StringPool.ResourceData[offset] & 0x7F) << 8);
				stringLength |= StringPool.ResourceData[offset + 1];
				offset += 2;
			} else {
				stringLength = ((StringPool.ResourceData[offset] & 0x3F) << 24);
				stringLength |= (StringPool.ResourceData[offset + 1] << 16);
				stringLength |= (StringPool.ResourceData[offset + 2] << 8);
				stringLength |= StringPool.ResourceData[offset + 3];
				offset += 4;
			}
			// A zero length returns String.Empty without decoding anything.
			if (stringLength < 1) return String.Empty;
			string result = Encoding.Unicode.GetString(StringPool.ResourceData, offset, stringLength);
			// Interning makes repeated reads of one offset return the same string instance.
			return String.Intern(result);
		}

		#endregion
	}
}
