/*
 * A protocol node whose timestamp, unless set, is derived lazily from its parent. When the parent
 * has enough children it comes from an earlier sibling's timestamp, otherwise from the parent's
 * own timestamp, each plus an offset from PackedDataReader.
 */
namespace Protocol;

using System;
using VFC.CommUtils;


public class SegmentCursor : ProtocolNode
{
    public override uint Timestamp
    {
        get
        {
            // Zero means not yet computed, so a timestamp set to zero is recomputed on the next
            // read.
            bool flag = this.timestamp == 0U;
            if (flag)
            {
                bool flag2 = this.Parent.Children.Count > PackedDataReader.ReadInt32(3288);
                if (flag2)
                {
                    this.timestamp = this.Parent.Children[this.Parent.Children.IndexOf(this.Parent.Children[this.Parent.Children.Count - PackedDataReader.ReadInt32(3292)]) - 
                                                            PackedDataReader.ReadInt32(3296)].Timestamp + 
                                                            (uint)PackedDataReader.ReadInt32(3300);
                }
                else
                {
                    this.timestamp = this.Parent.Timestamp + (uint)PackedDataReader.ReadInt32(3304);
                }

                // A derived timestamp of zero, possibly from wraparound of the uint addition, is
                // rejected.
                bool flag3 = this.timestamp == 0U;
                if (flag3)
                {
                    throw new Exception(PackedStringTable.ReadString(10278));
                }
            }

            return this.timestamp;
        }

        set
        {
            this.timestamp = value;
        }
    }

    public SegmentCursor(ProtocolNode source, ISegmentOptions options) : base(options)
    {
        // Timestamp reads depend on Parent.
        this.Parent = source;
        this.Kind = (ushort)PackedDataReader.ReadInt32(3308);
        this.Address = (ushort)PackedDataReader.ReadInt32(3312);
        this.DataSize = (ushort)PackedDataReader.ReadInt32(3316);
    }
}
