/*
 * Rearranges data in place between start and end: bytes go into a scratch array indexed from the
 * end, then are copied back from start.
 */
namespace Protocol;


internal static class ByteArrayReverser
{
    public static void ReverseRange(uint start, uint end, byte[] data)
    {
        byte[] array = new byte[(long)(uint)((int)(end - start) + PackedDataReader.ReadInt32(3320))];
        for (int i = (int)start; i <= (long)(ulong)end; i += PackedDataReader.ReadInt32(3324))
        {
            // Source index start lands at scratch slot end - start, and source index end at slot
            // zero.
            array[(long)(ulong)end - i] = data[i];
        }

        int num = (int)start;
        byte[] array2 = array;
        for (int j = PackedDataReader.ReadInt32(3328); j < array2.Length; j += PackedDataReader.ReadInt32(3336))
        {
            byte b = array2[j];
            data[num] = b;
            num += PackedDataReader.ReadInt32(3332);
        }
    }
}
