/*
 * Decrypts an AES-CBC encrypted text stream and hands the resulting reader to VDBFile with the
 * given name. The AES-256 key is derived from a hex SALT string by encrypting its bytes under a
 * fixed key-encryption key. The IV is read from the stream's current position, so the stream must
 * sit at the start of the encrypted file.
 */
using System.IO;
using System.Security.Cryptography;

namespace FileHandler
{
    public class VDBAESFile : VDBFile
    {
        public VDBAESFile(Stream fileStream, string SALTKey, string name)
            : base(DecryptAES(fileStream, SALTKey), name)
        {
        }

        /// <summary>
        /// Decryption is lazy, since bytes are only decrypted as the base class reads them. The
        /// BinaryReader is not disposed, which keeps the underlying stream open for the
        /// CryptoStream.
        /// </summary>
        private static StreamReader DecryptAES(Stream fileStream, string SALTKey)
        {
            var decryptAes = new AesCryptoServiceProvider();

            decryptAes.Key = GenerateAESKey(SALTKey);
            decryptAes.Mode = CipherMode.CBC;
            // The file starts with the 16-byte IV; the encrypted text follows it.
            decryptAes.IV = new BinaryReader(fileStream).ReadBytes(16);
            ICryptoTransform decryptor = decryptAes.CreateDecryptor();
            var csDecrypt = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);

            return new StreamReader(csDecrypt);
        }

        private static byte[] GenerateAESKey(string key)
        {
            // The key-encryption key is the SHA-256 hash of the fixed salt text (32 bytes).
            var keySALT = SHA256.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes("OTIwMjAxMTcw"));
            var passwordBytes = HexStringToByteArray(key);
            var plainText = new byte[2000];
            var keyAes = new AesCryptoServiceProvider();

            keyAes.Key = keySALT;
            keyAes.Mode = CipherMode.CBC;
            keyAes.IV = new byte[16];

            Stream stream = new MemoryStream(plainText, true);

            ICryptoTransform encryptor = keyAes.CreateEncryptor();
            var csAesEncryptPassword = new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
            // With PKCS7 padding, a 16-byte SALT gets a full padding block and yields 32 bytes of
            // ciphertext, filling the whole key, while a 2-byte SALT yields a single 16-byte
            // block.
            csAesEncryptPassword.Write(passwordBytes, 0, passwordBytes.Length);
            csAesEncryptPassword.FlushFinalBlock();

            stream.Close();

            // The AES-256 key is the first 32 bytes of the encrypted SALT (zero-filled after a
            // SALT shorter than 16 bytes).
            var aesKey = new byte[32];
            System.Array.Copy(plainText, aesKey, aesKey.Length);
            return aesKey;
        }

        /// <summary>
        /// Two hex digits make one byte, so "A1F" gives the single byte 0xA1 and the trailing digit
        /// is ignored, while a non-hex pair throws FormatException.
        /// </summary>
        private static byte[] HexStringToByteArray(string hexString)
        {
            var bytes = new byte[hexString.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return bytes;
        }

        /// <summary>
        /// Counts bits rather than bytes, so "abc" gives 3 ASCII bytes and a BitArray length of 24.
        /// </summary>
        private static int ByteLengthOfString(string content)
        {
            var byteArr = System.Text.Encoding.ASCII.GetBytes(content);
            var bitArray = new System.Collections.BitArray(byteArr);
            return bitArray.Length;
        }
    }
}
