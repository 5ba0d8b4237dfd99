using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Cryptography;
using Xunit;

namespace DCT.Tests.Start
{
    public class BrandFileTests
    {
        [Fact]
        public void EncryptedBrandFileIsDecryptedWithThePassword()
        {
            string password = Rot39.Encode("brand password");
            string content = "<ResourceDictionary />";
            string path = Path.GetTempFileName();
            try
            {
                // appconf.bin: salt, then AES-CBC of the content with key and IV from PBKDF2.
                byte[] salt = new byte[16];
                new Random(7).NextBytes(salt);
                using (Rfc2898DeriveBytes keys = new Rfc2898DeriveBytes(password, salt, 1000))
                using (Aes aes = Aes.Create())
                using (ICryptoTransform encryptor = aes.CreateEncryptor(keys.GetBytes(32), keys.GetBytes(16)))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(content);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    using (FileStream file = File.Create(path))
                    {
                        file.Write(salt, 0, salt.Length);
                        file.Write(cipher, 0, cipher.Length);
                    }
                }

                CryptographyManager manager = new CryptographyManager(password);
                using (StreamReader reader = new StreamReader(manager.DecryptFile(path)))
                {
                    Assert.Equal(content, reader.ReadToEnd());
                }
                manager.Close();

                Assert.ThrowsAny<CryptographicException>(() => new CryptographyManager("other").DecryptFile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TrialDateStoredEncodedParsesBackAfterSecondEncode()
        {
            // App stores Rot39.Encode(DateTime.Now.ToString()) and parses Rot39.Encode(stored).
            DateTime created = new DateTime(2026, 10, 1, 12, 30, 0);
            string stored = Rot39.Encode(created.ToString());
            Assert.NotEqual(created.ToString(), stored);
            DateTime loaded;
            Assert.True(DateTime.TryParse(Rot39.Encode(stored), out loaded));
            Assert.Equal(created, loaded);
        }
    }
}
