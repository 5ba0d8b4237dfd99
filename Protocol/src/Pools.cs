using System;
using System.Resources;

namespace Protocol
{
    /// <summary>
    /// The numbers of this library's packed table. The table is not in this assembly, so every
    /// read throws MissingManifestResourceException.
    /// </summary>
    internal static class PackedDataReader
    {
        internal static int ReadInt32(int position)
        {
            throw new MissingManifestResourceException("The packed table of Protocol is not available (value " + position + ").");
        }

        internal static double ReadDouble(int position)
        {
            throw new MissingManifestResourceException("The packed table of Protocol is not available (value " + position + ").");
        }
    }

    /// <summary>
    /// The strings of this library's packed table; not available, as PackedDataReader.
    /// </summary>
    internal static class PackedStringTable
    {
        internal static string ReadString(int position)
        {
            throw new MissingManifestResourceException("The packed strings of Protocol are not available (string " + position + ").");
        }
    }
}
