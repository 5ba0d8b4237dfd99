/*
 * A shared static map from string keys to integers, null until assigned.
 */
namespace Acquisition
{
    using System.Collections.Generic;

    internal class LookupTables
    {
        internal static Dictionary<string,int> ChannelIndex;
    }
}
