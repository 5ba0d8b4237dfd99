using System;

namespace Bootloader
{

	internal class EmbeddedData {

		internal static readonly byte[] data;
		internal readonly int offset;

		/// <summary>
		/// The table loads once per process, before the first read; every Packet offset indexes it.
		/// </summary>
		static EmbeddedData() {
			if(data == null) {
				string name = "TWJvb3Ql";
				byte[] raw = Base64Decoder.Decode(name);
				name = TextDecoder.GetString(EncodingSource.Get(), raw, 0, raw.Length);
				System.IO.Stream stream = StreamFactory.Open(ResourceSource.Get(), name);
				data = BlockReader.Read(0, stream);
			}
		}

		public EmbeddedData() {
		}

		internal static int ReadInt32(int position) {
			return Int32Converter.Read(data, position);
		}

		internal static long ReadInt64(int position) {
			return Int64Converter.Read(data, position);
		}

		internal static float ReadSingle(int position) {
			return SingleConverter.Read(data, position);
		}

		internal static double ReadDouble(int position) {
			return DoubleConverter.Read(data, position);
		}

		//description: copy a block whose length is stored before it
		//input:      Array target, the destination
		//            int position, the position of the length prefix
		internal static void ReadBlock(Array target, int position) {
			int length = 0;
			// A clear top bit means a 1-byte length up to 127; 10 gives 14 bits over two bytes, 11
			// gives 30 bits over four; bytes 0x81 0x00 mean 256.
			if((data[position] & 0x80) == 0) {
				length = data[position];
				position++;
			} else if((data[position] & 0x40) == 0) {
				length = (data[position] & 0x7F) << 8;
				length |= data[position + 1];
				position += 2;
			} else {
				length = (data[position] & 0x3F) << 24;
				length |= data[position + 1] << 16;
				length |= data[position + 2] << 8;
				length |= data[position + 3];
				position += 4;
			}
			// A zero length copies nothing and leaves target unchanged.
			if(length < 1) {
				return;
			}
			BlockCopier.Copy(data, position, target, 0, length);
		}
	}
}
