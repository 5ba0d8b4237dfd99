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

        private static StreamReader DecryptAES(Stream fileStream, string SALTKey)
        {
            var decryptAes = new AesCryptoServiceProvider();

            decryptAes.Key = GenerateAESKey(SALTKey);
            decryptAes.Mode = CipherMode.CBC;
            ICryptoTransform decryptor = decryptAes.CreateDecryptor();
            var csDecrypt = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);

            return new StreamReader(csDecrypt);
        }

        private static byte[] GenerateAESKey(string key)
        {
            var keySALT = HexStringToByteArray("OTIwMjAxMTcw");
            var passwordBytes = HexStringToByteArray(key);
            var plainText = new byte[2000];
            var keyAes = new AesCryptoServiceProvider();

            keyAes.Key = keySALT;
            keyAes.Mode = CipherMode.CBC;

            Stream stream = new MemoryStream(plainText, true);

            ICryptoTransform encryptor = keyAes.CreateEncryptor();
            var csAesEncryptPassword = new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
            csAesEncryptPassword.Write(passwordBytes, 0, passwordBytes.Length);

            stream.Close();
            
            return plainText;
        }

        private static byte[] HexStringToByteArray(string hexString)
        {
            var bytes = new byte[hexString.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return bytes;
        }

        private static int ByteLengthOfString(string content)
        {
            var byteArr = System.Text.Encoding.ASCII.GetBytes(content);
            var bitArray = new System.Collections.BitArray(byteArr);
            return bitArray.Length;
        }
    }
}
