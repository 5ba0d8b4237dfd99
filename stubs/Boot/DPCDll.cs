// Stand-in for the native DPC library (its P/Invoke class DPCDll): the table of property names by
// string index. Names are registered with dpcAddString; an unknown index reads as its hex number.
using System.Collections.Generic;

namespace Protocol
{
    public static class DPCDll
    {
        private static readonly Dictionary<ushort, string> s_strings = new Dictionary<ushort, string>();

        public static void dpcAddString(ushort index, string text)
        {
            lock (s_strings)
            {
                s_strings[index] = text;
            }
        }

        public static string dpcGetStringFromIndex(ref ushort index)
        {
            lock (s_strings)
            {
                string text;
                if (s_strings.TryGetValue(index, out text))
                {
                    return text;
                }
            }
            return "0x" + index.ToString("X4");
        }
    }
}
