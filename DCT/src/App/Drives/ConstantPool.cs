/*
 * Loads one embedded resource into a shared byte array the first time the class is used, then
 * reads values from it at byte offsets given by callers. Other classes read their constants
 * through these helpers in place of literals.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;

namespace App.Drives {
	internal class ConstantPool {

		internal static readonly byte[] ResourceData;
		internal readonly Int32 Tag;
		
		/// <summary>
		/// Runs once, before any member is first used. The resource name is built from a Base64
		/// text, and ResourceDecoder turns the stream into plain bytes.
		/// </summary>
		static ConstantPool() {
			if (ConstantPool.ResourceData == null) {
				string ctfn = Encoding.UTF8.GetString(Convert.FromBase64String("RENUJQ=="));
				Stream cs = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(ctfn);
				ConstantPool.ResourceData = ResourceDecoder.Decode(97, cs); 
			}
		}
		
		#region Constructors

		public ConstantPool() { }

		#endregion

		#region Helper

		/// <summary>
		/// Each reader uses the machine's byte order. It throws if fewer than the needed 4 or 8
		/// bytes remain after offset.
		/// </summary>
		internal static Int32 ReadInt32(Int32 offset) {
			return System.BitConverter.ToInt32(ConstantPool.ResourceData, offset);
		}
		internal static Int64 ReadInt64(Int32 offset) {
			return System.BitConverter.ToInt64(ConstantPool.ResourceData, offset);
		}
		internal static Single ReadSingle(Int32 offset) {
			return System.BitConverter.ToSingle(ConstantPool.ResourceData, offset);
		}
		internal static Double ReadDouble(Int32 offset) {
			return System.BitConverter.ToDouble(ConstantPool.ResourceData, offset);
		}
		/// <summary>
		/// The length prefix has three forms. With the top bit clear, one byte holds a length up to
		/// 127. With the top bits 10, two bytes hold 14 bits, so 0x81 0x05 means 261 bytes starting
		/// two bytes later. Otherwise four bytes hold 30 bits. The data is copied into destination
		/// from index 0.
		/// </summary>
		internal static void CopyPrefixedBlock(Array destination, Int32 offset) {
			Int32 length = 0;
			if ((ConstantPool.ResourceData[offset] & 0x80) == 0) {
				length = ConstantPool.ResourceData[offset];
				offset += 1;
			} else if ((ConstantPool.ResourceData[offset] & 0x40) == 0) {
				length = ((ConstantPool.ResourceData[offset] & 0x7F) << 8);
				length |= ConstantPool.ResourceData[offset + 1];
				offset += 2;
			} else {
				length = ((ConstantPool.ResourceData[offset] & 0x3F) << 24);
				length |= (ConstantPool.ResourceData[offset + 1] << 16);
				length |= (ConstantPool.ResourceData[offset + 2] << 8);
				length |= ConstantPool.ResourceData[offset + 3];
				offset += 4;
			}
			if (length < 1) return;
			Buffer.BlockCopy(ConstantPool.ResourceData, offset, destination, 0, length);
		}

		#endregion
	}
}
