// Stand-in for the maker's brand-file encryption (Cryptography.CryptographyManager), which DCT uses
// to read the encrypted brand file appconf.bin. Its format and key cannot be had, so this plain
// stand-in reads no file: every decryption fails with a CryptographicException, which DCT reports
// as a brand file that does not load.
using System.IO;
using System.Security.Cryptography;

namespace Cryptography
{
    public class CryptographyManager
    {
        public CryptographyManager(string password)
        {
        }

        public Stream DecryptFile(string filePath)
        {
            throw new CryptographicException("The brand file encryption is not available: " + filePath + " cannot be decrypted.");
        }

        public void Close()
        {
        }
    }
}
