using System;
using System.IO;
using System.Security.Cryptography;

namespace Cryptography
{
    /// <summary>
    /// Decrypts the encrypted brand file (appconf.bin): a 16-byte salt followed by the AES-CBC
    /// (PKCS7) cipher text; key and IV come from the password and the salt (PBKDF2, 1000 rounds).
    /// </summary>
    public class CryptographyManager
    {
        private const int SaltLength = 16;
        private const int Iterations = 1000;

        private readonly string m_password;
        private Aes m_aes;

        public CryptographyManager(string password)
        {
            m_password = password;
            m_aes = Aes.Create();
        }

        /// <summary>
        /// Returns the decrypted content of the file as a stream positioned at its start.
        /// </summary>
        public Stream DecryptFile(string filePath)
        {
            byte[] data = File.ReadAllBytes(filePath);
            if (data.Length < SaltLength)
            {
                throw new CryptographicException("The file is too short to be encrypted content.");
            }
            byte[] salt = new byte[SaltLength];
            Array.Copy(data, salt, SaltLength);
            using (Rfc2898DeriveBytes keys = new Rfc2898DeriveBytes(m_password, salt, Iterations))
            using (ICryptoTransform decryptor = m_aes.CreateDecryptor(keys.GetBytes(32), keys.GetBytes(16)))
            {
                byte[] plain = decryptor.TransformFinalBlock(data, SaltLength, data.Length - SaltLength);
                return new MemoryStream(plain);
            }
        }

        public void Close()
        {
            if (m_aes != null)
            {
                m_aes.Dispose();
                m_aes = null;
            }
        }
    }
}
