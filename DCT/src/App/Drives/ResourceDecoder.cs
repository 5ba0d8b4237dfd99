/*
 * Turns an embedded resource stream into plain bytes. After a short header, a flag byte selects
 * DES decryption, inflation, both or neither for the rest of the stream. Decrypted and inflated
 * bytes are staged in two static MemoryStreams shared by all calls, so calls take a lock on
 * SyncRoot, with an unlocked retry if the locked call throws. ConstantPool and StringPool each
 * pass in their resource from their static constructors.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;

namespace App.Drives
{
	internal class ResourceDecoder
	{
		private static readonly object SyncRoot;

		/// <summary>
		/// The sentinels int.MaxValue here and int.MinValue in InflateCapacity choose the size rule
		/// used when a buffer is absent: the input length, or twice the data length.
		/// </summary>
		private static readonly int DecryptCapacity;

		private static readonly int InflateCapacity;

		private static readonly MemoryStream DecryptBuffer;

		private static readonly MemoryStream InflateBuffer;

		private static readonly byte Tag;

		/// <summary>
		/// Both buffers start empty with zero capacity and grow as they are written.
		/// </summary>
		static ResourceDecoder()
		{
			ResourceDecoder.DecryptBuffer = null;
			ResourceDecoder.InflateBuffer = null;
			ResourceDecoder.DecryptCapacity = 2147483647;
			ResourceDecoder.InflateCapacity = -2147483648;
			ResourceDecoder.DecryptBuffer = new MemoryStream(0);
			ResourceDecoder.InflateBuffer = new MemoryStream(0);
			ResourceDecoder.SyncRoot = new object();
		}

		/// <summary>
		/// Returns the text before the first comma of the full name, or the whole name when there
		/// is no comma.
		/// </summary>
		private static string GetAssemblySimpleName(Assembly assembly)
		{
			string text = assembly.FullName;
			int commaIndex = text.IndexOf(',');
			if (commaIndex >= 0)
			{
				text = text.Substring(0, commaIndex);
			}
			return text;
		}

		/// <summary>
		/// Parses the 16 hex digits after "PublicKeyToken=" as a long. On a little-endian machine,
		/// reversing the bytes from BitConverter puts them in the order they appear in the text. A
		/// null token, a missing token or any parse error yields null.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly assembly)
		{
			try
			{
				string fullName = assembly.FullName;
				int index = fullName.IndexOf("PublicKeyToken=");
				if (index < 0)
				{
					index = fullName.IndexOf("publickeytoken=");
				}
				if (index < 0)
				{
					return null;
				}
				index = index + 15;
				if (fullName[index] == 'n' || fullName[index] == 'N')
				{
					return null;
				}
				string tokenText = fullName.Substring(index, 16);
				long token = long.Parse(tokenText, System.Globalization.NumberStyles.HexNumber);
				byte[] bytes = BitConverter.GetBytes(token);
				Array.Reverse(bytes);
				return bytes;
			}
			catch
			{
			}
			return null;
		}

		internal static byte[] DecodeWithLock(Stream stream)
		{
			byte[] result;
			lock (ResourceDecoder.SyncRoot)
			{
				result = ResourceDecoder.DecodeCore(97L, stream);
			}
			return result;
		}

		/// <summary>
		/// Any exception from the locked call leads to a second, unlocked decode of the same stream
		/// from its current position.
		/// </summary>
		internal static byte[] Decode(long tag, Stream stream)
		{
			try
			{
				return ResourceDecoder.DecodeWithLock(stream);
			}
			catch
			{
				return ResourceDecoder.DecodeCore(97L, stream);
			}
		}

		internal static byte[] DecodeCore(long tag, object source)
		{
			Stream stream = source as Stream;
			Stream dataStream = stream;
			MemoryStream memoryStream = null;
			// Skips the three header bytes that come before the flag byte.
			for (int i = 1; i < 4; i++)
			{
				int skipped = stream.ReadByte();
			}
			int flags = stream.ReadByte();
			// The flag is inverted bitwise. A read byte of 0xF5 becomes ...0A, with bits 2 and 8
			// set, meaning decrypt and then inflate.
			flags = ~flags;
			if ((flags & 2) != 0)
			{
				DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
				byte[] iv = new byte[8];
				int ivRead = stream.Read(iv, 0, 8);
				desProvider.IV = iv;
				byte[] key = new byte[8];
				int keyRead = stream.Read(key, 0, 8);
				bool keyIsEmpty = true;
				byte[] keyBytes = key;
				for (int j = 0; j < keyBytes.Length; j++)
				{
					byte keyByte = keyBytes[j];
					if (keyByte != 0)
					{
						keyIsEmpty = false;
						break;
					}
				}
				// If the eight key bytes read after the IV are all zero, the key is taken from the
				// executing assembly's public key token.
				if (keyIsEmpty)
				{
					key = ResourceDecoder.GetPublicKeyToken(Assembly.GetExecutingAssembly());
				}
				desProvider.Key = key;
				if (ResourceDecoder.DecryptBuffer == null)
				{
					if (ResourceDecoder.DecryptCapacity == 2147483647)
					{
						ResourceDecoder.DecryptBuffer.Capacity = (int)stream.Length;
					}
					else
					{
						ResourceDecoder.DecryptBuffer.Capacity = ResourceDecoder.DecryptCapacity;
					}
				}
				ResourceDecoder.DecryptBuffer.Position = 0L;
				using (ICryptoTransform cryptoTransform = desProvider.CreateDecryptor())
				{
					int inputBlockSize = cryptoTransform.InputBlockSize;
					int outputBlockSize = cryptoTransform.OutputBlockSize;
					byte[] outputBlock = new byte[cryptoTransform.OutputBlockSize];
					byte[] inputBlock = new byte[cryptoTransform.InputBlockSize];
					int position = (int)stream.Position;
					// Whole blocks are decrypted while more than one block remains after position.
					// The tail of up to one block goes to TransformFinalBlock, which also removes
					// the padding.
					while ((long)(position + inputBlockSize) < stream.Length)
					{
						int blockRead = stream.Read(inputBlock, 0, inputBlockSize);
						int transformed = cryptoTransform.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
						ResourceDecoder.DecryptBuffer.Write(outputBlock, 0, transformed);
						position += inputBlockSize;
					}
					int lastRead = stream.Read(inputBlock, 0, (int)(stream.Length - (long)position));
					byte[] finalBlock = cryptoTransform.TransformFinalBlock(inputBlock, 0, (int)(stream.Length - (long)position));
					ResourceDecoder.DecryptBuffer.Write(finalBlock, 0, finalBlock.Length);
					// Any later inflation reads the decrypted copy from its first byte.
					dataStream = ResourceDecoder.DecryptBuffer;
					dataStream.Position = 0L;
					memoryStream = ResourceDecoder.DecryptBuffer;
				}
			}
			if ((flags & 8) != 0)
			{
				if (ResourceDecoder.InflateBuffer == null)
				{
					if (ResourceDecoder.InflateCapacity == -2147483648)
					{
						ResourceDecoder.InflateBuffer.Capacity = (int)dataStream.Length * 2;
					}
					else
					{
						ResourceDecoder.InflateBuffer.Capacity = ResourceDecoder.InflateCapacity;
					}
				}
				ResourceDecoder.InflateBuffer.Position = 0L;
				// Inflation reads 1000-byte chunks and stops at the first read that returns fewer
				// than 1000 bytes.
				DeflateStream deflateStream = new DeflateStream(dataStream, CompressionMode.Decompress);
				int chunkSize = 1000;
				byte[] chunk = new byte[chunkSize];
				int chunkRead;
				do
				{
					chunkRead = deflateStream.Read(chunk, 0, chunkSize);
					if (chunkRead > 0)
					{
						ResourceDecoder.InflateBuffer.Write(chunk, 0, chunkRead);
					}
				}
				while (chunkRead >= chunkSize);
				memoryStream = ResourceDecoder.InflateBuffer;
			}
			// With neither flag set, the bytes after the flag byte are returned exactly as read.
			if (memoryStream != null)
			{
				return memoryStream.ToArray();
			}
			byte[] remaining = new byte[stream.Length - stream.Position];
			int remainingRead = stream.Read(remaining, 0, remaining.Length);
			return remaining;
		}
	}
}
