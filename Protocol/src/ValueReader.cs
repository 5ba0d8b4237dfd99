/*
 * Splits a 4- or 8-byte record into two unsigned values, stores byte ranges in a file, and
 * computes or checks a 16-bit ones'-complement checksum. The three classes do not call one
 * another. Each error becomes an exception whose text comes from PackedStringTable, and the
 * storage methods append the inner error's message to it.
 */
using System;

namespace Protocol {
	public class ValueReader {
		/// <summary>
		/// The two halves of the record are decoded little-endian. For example, size 4 with bytes
		/// 01 02 03 04 gives 0x0201 and 0x0403.
		/// </summary>
		private uint firstValue;private uint secondValue;public ValueReader (uint offset, uint size, byte[] data, bool swapBytes) {
			if (size>data.Length) {
				throw new Exception (PackedStringTable.ReadString (8555));
			}
			var buffer = new byte[size]; Array.Copy (data, offset, buffer, 0, size); if (size!=4 && size!=8) {
				throw new Exception (PackedStringTable.ReadString (6017));
			}
			if (swapBytes) {
				// Each half is reversed on its own, so the two values keep their order and only
				// their byte order flips: 01 02 03 04 becomes 02 01 04 03, giving 0x0102 and
				// 0x0304.
				ByteArrayReverser.ReverseRange (0, size/2-1, buffer); ByteArrayReverser.ReverseRange (size/2, size-1, buffer);
			}
			if (size==4) {
				firstValue=buffer[0]+((uint)buffer[1]<<8); secondValue=buffer[2]+((uint)buffer[3]<<8); return;
			}
			if (size==8) {
				firstValue=buffer[0]+((uint)buffer[1]<<8)+((uint)buffer[2]<<16)+((uint)buffer[3]<<24); secondValue=buffer[4]+((uint)buffer[5]<<8)+((uint)buffer[6]<<16)+((uint)buffer[7]<<24);
			}
		}public uint FirstValue {
			get {
				return firstValue;
			}
		}public uint SecondValue {
			get {
				return secondValue;
			}
		}
	}public class FileBackedStore: StorageBase {
		private string filePath;public FileBackedStore (string path) {
			filePath=path;
		}public void Flush () {
		}private byte[] ReadAllBytes (string path) {
			try{
				// The array is sized from the stream length and filled one byte at a time.
				var stream = new System.IO.FileStream (path, System.IO.FileMode.Open); var content = new byte[stream.Length]; var index = 0; while (index<stream.Length) {
					content[index]=(byte)stream.ReadByte (); index+=1;
				}
				stream.Close (); return content;
			}catch (Exception ex) {
				throw new Exception (string.Concat (PackedStringTable.ReadString (8606), ex.Message));
			}
		}public void Close () {
		}public void ReadRange (uint offset, uint size, byte[] data) {
			try{
				// Every call reads the whole file again, then checks that the requested range lies
				// inside it before copying.
				var content = ReadAllBytes (filePath); if (offset+size>content.Length) {
					throw new Exception (PackedStringTable.ReadString (8649));
				}if (size>data.Length) {
					throw new Exception (PackedStringTable.ReadString (8702));
				}var target = 0; for (var index = offset; index<size+offset; index+=1) {
					data[target]=content[index]; target+=1;
				}
			}catch (Exception ex) {
				throw new Exception (string.Concat (PackedStringTable.ReadString (8785), ex.Message));
			}
		}public void WriteRange (uint offset, uint size, byte[] data) {
			try{
				// A write patches a full in-memory copy of the file and then recreates the file
				// from it with FileMode.Create.
				var content = ReadAllBytes (filePath); if (offset+size>content.Length) {
					throw new Exception (PackedStringTable.ReadString (8649));
				}if (size>data.Length) {
					throw new Exception (PackedStringTable.ReadString (8702));
				}for (var index=0; index<size; index+=1) {
					content[(int)offset+index]=data[index];
				}var stream = new System.IO.FileStream (filePath, System.IO.FileMode.Create); stream.Write (content, 0, content.Length); Array.Clear (content, 0, content.Length); stream.Close ();
			}catch (Exception ex) {
				throw new Exception (string.Concat (PackedStringTable.ReadString (8838), ex.Message));
			}
		}public bool IsCompatible (uint offset, uint size, uint option) {
			return true;
		}
	}public static class InternetChecksum {
		public static ushort ComputeChecksum (byte[] data) {
			// An odd-length input is copied into a buffer with one trailing zero byte, so every
			// byte pairs into a word.
			byte[] buffer = null; if (data.Length%2!=0) {
				buffer=new byte[data.Length+1]; Array.Copy (data, buffer, data.Length);
			} else {
				buffer=data;
			}uint index = 0, sum = 0; for (; index<buffer.Length; index+=2) {
				// Each pair forms a big-endian 16-bit word, with the first byte high.
				sum+=((uint)buffer[index]<<8)+buffer[index+1];
			} for (; sum>>16!=0; sum=(sum&0xffff)+(sum>>16)) {
			}return ((ushort)~sum);
		}public static bool Validate (byte[] data) {
			byte[] buffer = null; if (data.Length%2!=0) {
				buffer=new byte[data.Length+1]; Array.Copy (data, buffer, data.Length);
			} else {
				buffer=data;
			}uint index = 0, sum = 0; for (; index<buffer.Length; index+=2) {
				sum+=((uint)buffer[index]<<8)+buffer[index+1];
			} for (; sum>>16!=0; sum=(sum&0xffff)+(sum>>16)) {
			} return sum==0xffff;
		}
	}
}
