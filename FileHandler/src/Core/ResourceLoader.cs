/*
 * Turns a resource stream into plain bytes. A three-byte header comes first, and its first byte,
 * bit-inverted, holds flags that choose DES decryption, Deflate decompression, both or neither.
 * Decryption reads an IV and a key from the stream and writes into a shared static MemoryStream.
 * Inflation then reads either that result or the raw source into a second shared stream. Because
 * both streams are static and reused, ReadResourceData holds a lock for its whole run.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Core {
    internal class ResourceLoader {
        /// <summary>
        /// Guards the two shared static streams so that concurrent calls cannot overwrite each
        /// other's output.
        /// </summary>
        static readonly object SyncRoot = new object();

        static readonly int DecryptCapacity = Int32.MaxValue;
        static readonly int InflateCapacity = Int32.MinValue;

        #region Helpers
        static readonly MemoryStream DecryptedStream = null;
        static readonly MemoryStream InflatedStream = null;
        #endregion

        static ResourceLoader() {
            DecryptedStream = new MemoryStream(0);
            InflatedStream = new MemoryStream(0);
        }

        /// <summary>
        /// Returns the simple name, which is the part of FullName before the first comma, or the
        /// whole string if there is no comma.
        /// </summary>
        static string GetAssemblyName(Assembly assembly) {
            string fullName = assembly.FullName;
            int index = fullName.IndexOf(',');

            if (index >= 0) {
                fullName = fullName.Substring(0, index);
            }

            return fullName;
        }
        /// <summary>
        /// Reads the 16 hex digits after PublicKeyToken= in FullName and returns them as 8 bytes.
        /// It returns null when the token is missing, reads as null, or fails to parse, because
        /// every exception is swallowed.
        /// </summary>
        static byte[] GetPublicKeyToken(Assembly assembly) {
            try {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");

                if (index < 0) {
                    index = fullName.IndexOf("publickeytoken=");
                }

                if (index < 0) {
                    return null;
                }
                index += 15;
                // A token value of "null" means the assembly is not signed
                if (fullName[index] == 'n' || fullName[index] == 'N') {
                    return null;
                }
                string tokenText = fullName.Substring(index, 16);
                long tokenValue = Int64.Parse(tokenText, System.Globalization.NumberStyles.HexNumber);
                byte[] token = System.BitConverter.GetBytes(tokenValue);

                // BitConverter gives the long's bytes in machine order. Reversing them gives the
                // text's order on little-endian machines, so the hex pairs 00 11 … 77 become the
                // bytes 00, 11, …, 77.
                Array.Reverse(token);
                return token;
            } catch {
            }

            return null;
        }

        internal static byte[] ReadResourceData(sbyte kind, Stream source) {
            lock (SyncRoot) {
                Stream stream = source;
                MemoryStream mls = null;

                // The flag byte is stored inverted. Bit 0x02 asks for decryption and bit 0x08 asks
                // for inflation.
                ushort flags = (ushort)source.ReadByte();
                flags = (ushort)~flags;

                // The other two header bytes are read and ignored so that the payload starts after
                // the third byte.
                for (int i = 1; i < 3; i++) {
                    int temp = source.ReadByte();
                }

                if ((flags & 0x0002) != 0) {
                    DESCryptoServiceProvider p = new DESCryptoServiceProvider();
                    byte[] iv = new byte[8];
                    stream.Read(iv, 0, 8);
                    p.IV = iv;

                    byte[] key = new byte[8];
                    stream.Read(key, 0, 8);

                    bool isDefault = true;
                    foreach (byte b in key)
                        if (b != 0) {
                            isDefault = false;
                            break;
                        }

                    // An all-zero key is not used as stored; the assembly's public key token takes
                    // its place.
                    if (isDefault) {
                        key = GetPublicKeyToken(typeof(ResourceLoader).Assembly);
                    }

                    p.Key = key;

                    if (DecryptedStream == null) {
                        if (DecryptCapacity == Int32.MaxValue)
                            DecryptedStream.Capacity = (int)source.Length;
                        else
                            DecryptedStream.Capacity = DecryptCapacity;
                    }

                    DecryptedStream.Seek(0, SeekOrigin.Begin);
                    DecryptedStream.SetLength(0);

                    ICryptoTransform cd = p.CreateDecryptor();
                    int blocksize = cd.InputBlockSize, ssize = cd.OutputBlockSize;
                    byte[] cfrom = new byte[cd.OutputBlockSize], cto = new byte[cd.InputBlockSize];

                    // DES uses 8-byte blocks. If the source starts at position 0 and is 59 bytes
                    // long, processed begins at 19 (3 header bytes, 8 IV bytes and 8 key bytes).
                    // The loop decrypts the blocks at 19, 27, 35 and 43, then stops at 51 because
                    // 51+8 is not below 59.
                    int processed = (int)stream.Position;
                    while (processed + blocksize < source.Length) {
                        stream.Read(cto, 0, blocksize);
                        int d = cd.TransformBlock(cto, 0, blocksize, cfrom, 0);
                        DecryptedStream.Write(cfrom, 0, d);
                        processed += blocksize;
                    }

                    // The last bytes, at most one block, go to TransformFinalBlock, which also
                    // removes the padding.
                    stream.Read(cto, 0, (int)(source.Length - processed));
                    byte[] rest = cd.TransformFinalBlock(cto, 0, (int)(source.Length - processed));
                    DecryptedStream.Write(rest, 0, rest.Length);

                    // The stream is rewound so that inflation, or the returned array, reads the
                    // decrypted bytes from the start.
                    stream = DecryptedStream;
                    stream.Position = 0;

                    mls = DecryptedStream;
                }

                // Inflation reads from whichever stream is current, so it runs on decrypted data
                // when both flags are set.
                if ((flags & 0x0008) != 0) {
                    // If decompression throws, the exception is swallowed and mls keeps its
                    // earlier value. In that case the decrypted bytes, or the raw remainder, are
                    // returned instead.
                    try {
                        if (InflatedStream == null) {
                            if (InflateCapacity == Int32.MinValue)
                                InflatedStream.Capacity = (int)stream.Length * 2;
                            else
                                InflatedStream.Capacity = InflateCapacity;
                        }

                        InflatedStream.Seek(0, SeekOrigin.Begin);
                        InflatedStream.SetLength(0);
                        DeflateStream df = new DeflateStream(stream, CompressionMode.Decompress);

                        int bufferSize = 1000;
                        byte[] buffer = new byte[bufferSize];
                        int length;
                        do {
                            length = df.Read(buffer, 0, bufferSize);
                            if (length > 0)
                                InflatedStream.Write(buffer, 0, length);
                        } while (length > 0);

                        mls = InflatedStream;
                    } catch (Exception) { }
                }

                if (mls != null)
                    return mls.ToArray();
                // With neither flag set, the bytes that follow the header are returned as read.
                byte[] fake = new byte[(int)stream.Length - (int)stream.Position];
                stream.Read(fake, 0, fake.Length);
                return fake;
            }
        }
    }
}
