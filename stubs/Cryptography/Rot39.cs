// Stand-in for the maker's text rotation (Cryptography.Rot39), which DCT's start uses to store the brand file's trial date.
namespace Cryptography
{
    /// <summary>
    /// Rotates the 78 characters from '0' to '}' by half their range, so encoding twice gives the
    /// original text back; other characters stay as they are.
    /// </summary>
    public static class Rot39
    {
        private const char First = '0';
        private const int Range = 78;

        public static string Encode(string text)
        {
            if (text == null)
            {
                return null;
            }
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                int offset = chars[i] - First;
                if (offset >= 0 && offset < Range)
                {
                    chars[i] = (char)(First + (offset + Range / 2) % Range);
                }
            }
            return new string(chars);
        }
    }
}
