/*
 * Bundles a list of ChannelValue records with one shared decimal offset.
 */
namespace Acquisition
{
    using System.Collections.Generic;

    public class ChannelSet
    {
        public List<ChannelValue> Records;
        public decimal Offset;
    }
}
