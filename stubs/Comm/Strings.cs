// Stand-in for the maker's communication framework: the string comparison extension of namespace
// VFC.CommUtils (a recent-items list finds its entries with it).
namespace VFC.CommUtils
{
    public static class StringExtensions
    {
        /// <summary>True when both strings hold the same characters (ordinal comparison).</summary>
        public static bool IsEqual(this string value, string other)
        {
            return string.Equals(value, other, System.StringComparison.Ordinal);
        }
    }
}
