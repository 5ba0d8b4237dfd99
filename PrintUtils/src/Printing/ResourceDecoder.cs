using global::System.Collections.Generic;
using global::System.IO;
using global::System.Reflection;
using global::System.Security.Cryptography;
using global::System.IO.Compression;
using global::System.Runtime.Serialization;
using global::System;
using global::System.Globalization;
using global::System.Runtime.Versioning;
using global::Microsoft.Win32;
namespace Printing {
    /// <summary>
    ///     Utilities methods for resource extraction
    /// </summary>
    class ResourceDecoder {
        // temp streams
        static MemoryStream decryptBuffer = null;
        /// <summary>
        /// Both buffers are static and reused on every decode. Their contents are only valid until
        /// the next call, so callers take a copy with ToArray.
        /// </summary>
        static MemoryStream inflateBuffer = null;

        // guards the shared streams
        static readonly object syncRoot;

        /// <summary>
        /// The buffers start empty and grow on the first decode. Writes after the Position resets
        /// overwrite earlier data in place.
        /// </summary>
        static ResourceDecoder() {
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);

            syncRoot = new object();
        }

        /// <summary>
        ///     Returns the public key token for the given assembly (or null
        ///     if there's none or on failure) as a byte array.
        /// </summary>
        /// <param name="assembly">assembly to fetch the token for</param>
        /// <returns>public key token for the assembly or null</returns>
        private static byte[] GetPublicKeyToken (Assembly assembly) {
            // Any parse failure, such as a token shorter than 16 hex characters, falls through to
            // the catch and returns null.
            try {
                string assemblyName = assembly.FullName;
                int pos = assemblyName.IndexOf("PublicKeyToken=");
                if (pos < 0) {
                    pos = assemblyName.IndexOf("publickeytoken=");

                    // no public key token
                    if (pos < 0)
                        return null;
                }

                // Skip the 15 characters of "PublicKeyToken=" to reach the first hex digit.
                pos += 15;

                // return null if "null" is found
                if (assemblyName[pos] == 'n' || assemblyName[pos] == 'N')
                    return null;

                // found the token, so pluck it off
                string value = assemblyName.Substring(pos, 16);

                // parse it
                long lvalue = long.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                // GetBytes follows the machine's byte order. Reversing its output on a
                // little-endian machine restores the order the hex text was written in.
                byte[] byteArray = BitConverter.GetBytes(lvalue);

                // the byte order is backwards in the actual hex
                Array.Reverse(byteArray);

                return byteArray;
            }
            catch {
                // Don't let this fail in final builds, the alternative does work
            }

            // no assembly or public key token
            return null;
        }

        /// <summary>
        ///    Returns the bytes for a stream in its entirety
        /// </summary>
        /// <param name="input">input stream</param>
        /// <returns>the stream's complete bytes</returns>
        internal static byte[] ReadLocked(Stream input) {
            // DecodeStream shares the static buffers, so callers are serialized on syncRoot.
            byte[] ret;
            lock (syncRoot)
            {
                ret = ResourceDecoder.DecodeStream(97L, input);
            }
            return ret;
        }

        /// <summary>
        ///    Returns the bytes for a stream in its entirety
        ///    Wrapper first attempts the locked worker and then
        ///    if that fails, decodes the stream without the lock.
        /// </summary>
        /// <param name="input">input stream</param>
        /// <returns>the stream's complete bytes</returns>
        internal static byte[] LoadResource(long resourceLength, Stream input) {
            // If the locked decode throws, the stream is decoded again without the lock, starting
            // from the stream's current position rather than the start.
            try {
                return ResourceDecoder.ReadLocked(input);
            } catch {
                return ResourceDecoder.DecodeStream(97L, input);
            }
        }

        /// <summary>
        ///     Takes the verbatim bytes of an embedded resource and performs
        ///     decryption and decompression.
        /// </summary>
        /// <param name="source">readonly stream of the resource</param>
        /// <returns>returns the decoded set of bytes</returns>
        internal static byte[] DecodeStream(long resourceLength, Object source) {
            // The source must be a seekable Stream, because Length and Position are read below.
            Stream data = source as Stream;
            Stream ret = data;

            // MemoryStream is the stream default: very performant write stream
            MemoryStream ms = null;

            // skip the three bytes of marker information
            for (int i = 1; i < 4; ++i)
                data.ReadByte();

            // read the compression / decryption methods
            ushort metodo = (ushort)data.ReadByte();

            // one's complement the flags to reverse
            metodo = (ushort)~metodo;

            // first stage - decryption if necessary
            if ((metodo & 0x02) != 0) {
                // create the crypto descriptor
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                // read the IV and assign it
                byte[] IV = new byte[8];

                // The header holds the 8-byte IV, then an 8-byte key, which matches the DES block
                // and key size.
                data.Read(IV, 0, 8);
                des.IV = IV;

                // read the key
                byte[] key = new byte[8];

                data.Read(key, 0, 8);

                // an empty key means the assembly's public key token is used
                bool allEmpty = true;
                foreach (byte b in key) {
                    if (b != 0) {
                        allEmpty = false;
                        break;
                    }
                }

                // When every key byte is zero, the assembly's public key token takes its place.
                // That token is null for an unsigned assembly.
                if (allEmpty)
                    key = ResourceDecoder.GetPublicKeyToken(Assembly.GetExecutingAssembly());

                des.Key = key;

                // rewind the stream
                decryptBuffer.Position = 0;

                // decrypt until we run out of bytes, the last stretch
                // is handed to the final block transform
                {
                    int blockSize;
                    int outputBlockSize;
                    int readBytes;

                    ICryptoTransform cryptoTransform = des.CreateDecryptor();
                    blockSize = cryptoTransform.InputBlockSize;
                    outputBlockSize = cryptoTransform.OutputBlockSize;

                    byte[] outBuffer = new byte[cryptoTransform.OutputBlockSize];
                    byte[] inBuffer = new byte[cryptoTransform.InputBlockSize];

                    // write back out the decrypted information
                    int cbStart = (int)data.Position;
                    int fixRead = 0;


                    // Only full blocks that leave at least one byte after them go through
                    // TransformBlock. The remainder, up to one block, goes to TransformFinalBlock
                    // so the padding is removed.
                    while (cbStart + blockSize < data.Length) {
                        // read in the buffer
                        fixRead = data.Read(inBuffer, 0, blockSize);

                        // and decrypt
                        int cbRead = cryptoTransform.TransformBlock(inBuffer, 0,
                            blockSize, outBuffer, 0);

                        // flush them all out
                        decryptBuffer.Write(outBuffer, 0, (int)cbRead);

                        // move forward
                        cbStart += blockSize;
                    }

                    // final block to decrypt
                    readBytes = data.Read(inBuffer, 0, (int)(data.Length - cbStart));

                    // For a stream whose data length is a multiple of 8, the last full block lands
                    // here.
                    byte[] finalBytes = cryptoTransform.TransformFinalBlock(inBuffer, 0,
                        (int)(data.Length - cbStart));

                    decryptBuffer.Write(
                        finalBytes, 0, finalBytes.Length);
                }

                // Decompression reads from the decrypted buffer instead of the raw stream.
                ret = (Stream)decryptBuffer;
                ret.Position = 0;
                ms = decryptBuffer;
            }

            // decompress
            if ((metodo & 0x08) != 0) {

                // The inflate buffer is also reused. Position 0 makes the new output overwrite the
                // old data.
                inflateBuffer.Position = 0;

                DeflateStream f = new DeflateStream(ret, CompressionMode.Decompress);

                int CHUNK = 1000;
                int bytesRead;
                byte[] x = new byte[CHUNK];

                // The loop stops on the first read shorter than CHUNK (1000 bytes), so a short
                // read before the end of the data ends decompression there.
                do {
                    bytesRead = f.Read(x, 0, CHUNK);
                    if (bytesRead > 0)
                        inflateBuffer.Write(x, 0, bytesRead);
                }
                while (bytesRead >= CHUNK);

                // When both stages run, the decompressed buffer is the one returned.
                ms = inflateBuffer;
            }

            // decoded stream
            if (ms != null)
                return ms.ToArray();

            // fall back stream
            byte[] fallback = new byte[data.Length - data.Position];
            // With neither flag set, the rest of the stream after the four header bytes is
            // returned unchanged.
            int readback = data.Read(fallback, 0, fallback.Length);
            return fallback;
        }
    } // class
} // namespace
