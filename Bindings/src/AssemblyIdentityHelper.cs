/*
 * Recovers a byte array from a stream whose first byte, bit-inverted, selects whether the payload
 * is DES-decrypted, inflated with Deflate, both, or returned raw. ReadEncodedStream runs the steps
 * in a fixed order: decryption fills a shared decrypt buffer, inflation reads from that buffer (or
 * from the original stream) into a shared inflate buffer, and the last buffer filled is copied
 * out. GetPublicKeyToken supplies the IV when the stream's IV bytes are all zero, and GetName cuts
 * the simple name out of an assembly's display string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Bindings
{
    internal class AssemblyIdentityHelper
    {
        /// <summary>
        /// Guards the two static buffers below, which every call to ReadEncodedStream clears and
        /// refills.
        /// </summary>
        static readonly private object syncRoot = new object();
        static readonly private MemoryStream decryptBuffer = null;
        static readonly private MemoryStream inflateBuffer = null;

        static AssemblyIdentityHelper()
        {
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
        }

        static string GetName(Assembly assembly)
        {
            string name = assembly.ToString();
            int i = name.IndexOf(',');
            if (i >= 0)
            {
                name = name.Substring(0, i);
            }
            return name;
        }

        static byte[] GetPublicKeyToken(Assembly assembly)
        {
            // Any parse or index failure, such as fewer than 16 characters after the prefix, ends
            // in null.
            try
            {
                string fullName = assembly.ToString();
                int i = fullName.IndexOf("PublicKeyToken=");
                if (i < 0)
                {
                    i = fullName.IndexOf("publickeytoken=");
                }
                if (i < 0) return null;
                // Skips the 15 characters of the key prefix so i points at the token value; a
                // value starting with n or N means no token.
                i += 15;
                if (fullName[i] == 'n' || fullName[i] == 'N')
                    return null;

                string token = fullName.Substring(i, 16);
                long value = long.Parse(token, NumberStyles.HexNumber);
                // Sixteen hex digits parse into one 64-bit value; on a little-endian machine
                // GetBytes puts the lowest byte first, so reversing restores text order, e.g.
                // "0123456789abcdef" becomes 01 23 45 67 89 AB CD EF.
                byte[] tokenBytes = BitConverter.GetBytes(value);
                Array.Reverse(tokenBytes);
                return tokenBytes;
            }
            catch
            {
            }
            return null;
        }

        internal static byte[] ReadEncodedStream(sbyte flags, Stream stream)
        {
            // Both buffers are static, so the lock keeps one call from clearing them while another
            // is still filling or copying them.
            lock (syncRoot)
            {
                Stream source = stream;
                MemoryStream decoded = null;

                // Only the first byte carries flags, stored inverted; the next two bytes are read
                // and dropped so the stream sits at the key or the payload.
                ushort header = (ushort)stream.ReadByte();
                header = (ushort)~header;

                for (int i = 1; i < 3; i++)
                {
                    stream.ReadByte();
                }

                // Bit 0x2 means the next 16 bytes are an 8-byte DES key and an 8-byte IV, followed
                // by ciphertext up to the end of the stream.
                if ((header & 0x2) != 0)
                {
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                    byte[] key = new byte[8];
                    stream.Read(key, 0, 8);
                    des.Key = key;

                    byte[] iv = new byte[8];
                    stream.Read(iv, 0, 8);

                    bool allZero = true;
                    foreach (byte b in iv)
                    {
                        if (b != 0)
                        {
                            allZero = false;
                            break;
                        }
                    }

                    // An IV of all zero bytes is replaced with the executing assembly's public key
                    // token.
                    if (allZero)
                    {
                        iv = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                    }

                    des.IV = iv;

                    decryptBuffer.SetLength(0);
                    decryptBuffer.Position = 0;

                    ICryptoTransform transform = des.CreateDecryptor();
                    int blockSize = transform.InputBlockSize;
                    byte[] output = new byte[transform.OutputBlockSize];
                    byte[] input = new byte[transform.InputBlockSize];

                    // Whole blocks are decrypted while more than one block remains; with length 43
                    // and position 19, blocks start at 19 and 27, and the last 8 bytes from 35 go
                    // to TransformFinalBlock, which also strips padding.
                    int readLength = (int)stream.Position;

                    while (readLength + blockSize < stream.Length)
                    {
                        stream.Read(input, 0, blockSize);

                        int num = transform.TransformBlock(input, 0, blockSize, output, 0);
                        decryptBuffer.Write(output, 0, num);

                        readLength += blockSize;
                    }

                    stream.Read(input, 0, (int)(stream.Length - readLength));
                    byte[] result = transform.TransformFinalBlock(input, 0, (int)(stream.Length - readLength));

                    decryptBuffer.Write(result, 0, result.Length);

                    source = decryptBuffer;
                    // Rewinding lets the inflate step read the plaintext from its start.
                    source.Position = 0;

                    decoded = decryptBuffer;
                }

                // Bit 0x8 inflates from the decrypted buffer if decryption ran, otherwise from the
                // stream at its current position.
                if ((header & 0x8) != 0)
                {
                    // An exception here is swallowed, leaving decoded as the decrypted buffer or
                    // null.
                    try
                    {
                        inflateBuffer.SetLength(0);
                        inflateBuffer.Position = 0;

                        var s = new DeflateStream(source, CompressionMode.Decompress);

                        const int BUFFER_SIZE = 1000;
                        int read;
                        byte[] buffer = new byte[BUFFER_SIZE];
                        // Reading stops after the first read that returns fewer than 1000 bytes.
                        do
                        {
                            read = s.Read(buffer, 0, BUFFER_SIZE);
                            if (read > 0)
                            {
                                inflateBuffer.Write(buffer, 0, read);
                            }
                        } while (read >= BUFFER_SIZE);

                        decoded = inflateBuffer;
                    }
                    catch (Exception)
                    {
                    }
                }

                if (decoded != null)
                {
                    // ToArray copies the buffer, so the result stays valid after the shared buffer
                    // is reused.
                    byte[] data = decoded.ToArray();
                    return data;
                }
                else
                {
                    // With neither flag set, the rest of the stream after the three header bytes
                    // is returned unchanged.
                    byte[] data = new byte[stream.Length - stream.Position];
                    stream.Read(data, 0, data.Length);
                    return data;
                }
            }
        }
    }
}
