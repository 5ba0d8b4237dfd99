/*
 * Models one node in a tree of binary protocol records. Each node has a header (address, kind,
 * data size, checksum) and a body that is either the frames of its child nodes or a list of string
 * entries, which CommUtils.IECTypeConverter turns into bytes and back. Parsing goes through the
 * header constructor and then LoadEntries, which calls DecodeValues. Serializing goes through
 * ToBytes, which calls BuildFrame to combine BuildHeader with either EncodeEntries or each child's
 * own ToBytes output, and then stamps an InternetChecksum value. When no nonzero size is stored,
 * DataSize is recomputed from content by CalculateSize and rounded by ApplyAlignment. Offsets,
 * shift counts, kind values and many boolean results come from PackedDataReader and message texts
 * from PackedStringTable; the public tree methods search, compare, replace, remove and visit nodes
 * recursively through Children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
namespace Protocol
{
    public class ProtocolNode
        {
            protected const ushort HeaderLength = 8;

            /// <summary>
            /// address, kind and dataSize, together with checksum below, are set only by the header
            /// constructor or by property setters. BuildHeader writes address, kind and DataSize
            /// back out, but never the stored checksum.
            /// </summary>
            private	ushort address;
            private	ushort kind;
            /// <summary>
            /// A dataSize of zero means no size has been declared: the DataSize getter then derives
            /// the size from content through CalculateSize, and setting DataSize to 0 returns the
            /// node to that mode.
            /// </summary>
            private	ushort dataSize;

            /// <summary>
            /// Protected, so derived classes can set it directly. The Timestamp property exposes
            /// it, and nothing in the sizing, encoding or comparison code reads it.
            /// </summary>
            protected uint timestamp;
            /// <summary>
            /// Holds the checksum as read from the header. VerifyFrame writes it into a rebuilt
            /// frame to test it and SwapBytes returns it, while ToBytes computes a fresh checksum
            /// and leaves this field untouched.
            /// </summary>
            private	ushort checksum;
            private ProtocolNode parent;
            /// <summary>
            /// Writable copy of the thread culture's number format with its decimal separator
            /// replaced. The scaled kinds in EncodeValues and DecodeValues parse and format their
            /// numbers through it.
            /// </summary>
            private	System.Globalization.NumberFormatInfo numberFormat;
            /// <summary>
            /// Used only by DecodeValues, to look up message text and to report kinds it has no
            /// decoder for.
            /// </summary>
            private	ISegmentOptions options;
            /// <summary>
            /// Read by ApplyAlignment as the rounding step. Values set through the Alignment setter
            /// are checked to be nonzero; this initial value is not.
            /// </summary>
            private byte alignment = (byte)PackedDataReader.ReadInt32(3200);
            /// <summary>
            /// label, description, notes and tag are only stored and returned by their properties;
            /// sizing, encoding and comparison never read them.
            /// </summary>
            private string label = string.Empty;
            private string description = string.Empty;
            private string notes = string.Empty;
            private string tag = string.Empty;
            /// <summary>
            /// Each node owns its own converter, which supplies type sizes, array element types,
            /// and the string-to-bytes and bytes-to-string conversions for every entry.
            /// </summary>
            private CommUtils.IECTypeConverter typeConverter = new CommUtils.IECTypeConverter();
            /// <summary>
            /// Order matters: BuildFrame concatenates child frames in list order, and the Reverse
            /// methods and RemoveChild walk the list from the end.
            /// </summary>
            private List<ProtocolNode> children = new List<ProtocolNode>();

            /// <summary>
            /// String form of the payload for kinds that do not hold children. Scalar kinds use one
            /// entry at an index read from PackedDataReader, array kinds use every entry in order,
            /// and LoadEntries replaces the whole list.
            /// </summary>
            private List<String> entries = new List<string>();

            /// <summary>
            /// Sets up the state every node needs. The header constructor chains to this one first,
            /// so numberFormat and options exist before any header field is read.
            /// </summary>
            public ProtocolNode(ISegmentOptions segmentOptions)
            {
                options = segmentOptions;
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                numberFormat =
                    (System.Globalization.NumberFormatInfo)(culture.NumberFormat).Clone();
                // The separator comes from PackedStringTable, so numbers parsed and formatted with
                // numberFormat use it whatever the thread culture is.
                numberFormat.NumberDecimalSeparator = PackedStringTable.ReadString(323);
            }

            /// <summary>
            /// Builds a node from a received header. header must have exactly the length read from
            /// PackedDataReader, or an exception is thrown before any field is read. Setting parent
            /// here does not add the node to parentNode.Children; callers use AddChild for that.
            /// </summary>
            public ProtocolNode(ProtocolNode parentNode, byte[] header, bool reverseByteOrder, uint time, ISegmentOptions segmentOptions) : this(segmentOptions)
            {
                parent = parentNode;
                timestamp = time;
                if (header.Length != PackedDataReader.ReadInt32(3204))
                {
                    throw new Exception(PackedStringTable.ReadString(10219));
                }
                // ReverseRange is given the header array itself, and the field reads below index
                // that same array after the four reversals.
                if (reverseByteOrder)
                {
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(3208), (uint)PackedDataReader.ReadInt32(3212), header);
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(3216), (uint)PackedDataReader.ReadInt32(3220), header);
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(3224), (uint)PackedDataReader.ReadInt32(3228), header);
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(3232), (uint)PackedDataReader.ReadInt32(3236), header);
                }
                // Each field is assembled from one header byte plus a second byte shifted left,
                // with the indices and shift amount from PackedDataReader. The result is cast to
                // ushort, so only the low 16 bits are kept.
                address = (ushort)(header[PackedDataReader.ReadInt32(3240)] + (header[PackedDataReader.ReadInt32(3244)] << PackedDataReader.ReadInt32(3248)));
                kind = (ushort)(header[PackedDataReader.ReadInt32(3252)] + (header[PackedDataReader.ReadInt32(3256)] << PackedDataReader.ReadInt32(3260)));
                dataSize = (ushort)(header[PackedDataReader.ReadInt32(3264)] + (header[PackedDataReader.ReadInt32(3268)] << PackedDataReader.ReadInt32(3272)));
                checksum = (ushort)(header[PackedDataReader.ReadInt32(3276)] + (header[PackedDataReader.ReadInt32(3280)] << PackedDataReader.ReadInt32(3284)));
            }

            /// <summary>
            /// Derives the size the node's content needs, starting from a base value. For the two
            /// kinds tested first, it adds each child's DataSize, which recurses into the child's
            /// own CalculateSize and ApplyAlignment when the child has no stored size. Other kinds
            /// add nothing unless entries holds at least the count read from PackedDataReader. size
            /// is a ushort, so each += wraps past 65535 in unchecked code.
            /// </summary>
            private ushort CalculateSize()
            {
                ushort size = (ushort)PackedDataReader.ReadInt32(2224);

                if (kind == PackedDataReader.ReadInt32(2228) ||
                    kind == PackedDataReader.ReadInt32(2232))
                {
                    foreach (ProtocolNode child in
                        Children)
                    {
                        size += child.
                            DataSize;
                    }
                }
                else if (entries.Count >= PackedDataReader.ReadInt32(2236))
                {
                    ushort type = kind;
                    // The kind is offset by a base from PackedDataReader and dispatched. Cases
                    // that only break add nothing, fixed-size scalar cases add the converter's
                    // size for the kind, case 14 measures a converted string, and every other
                    // value goes to a second switch.
                    switch (type - PackedDataReader.ReadInt32(2240))
                    {
                        case 3:
                        case 7:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                            break;
                        case 0:
                        case 1:
                        case 2:
                        case 4:
                        case 5:
                        case 6:
                        case 8:
                        case 13:
                        case 15:
                            size += (ushort)typeConverter.GetTypeSize(kind);
                            break;
                        case 14:
                            {
                                byte[] encoded = null;
                                // The string is sized by actually converting it. The conversion
                                // uses a kind read from PackedDataReader rather than this node's
                                // kind, and a fixed extra count is added to the encoded length.
                                typeConverter.ConvertToType(entries[PackedDataReader.ReadInt32(2252)], PackedDataReader.ReadInt32(2256), ref encoded);
                                size += (ushort)(encoded.Length + PackedDataReader.ReadInt32(2260));
                                break;
                            }
                        default:
                            // Reached only for kinds outside the first switch's cases; the same
                            // kind is offset again by a different PackedDataReader base.
                            switch (type - PackedDataReader.ReadInt32(2244))
                            {
                                case 0:
                                    // Size follows the text length of one entry divided by a
                                    // PackedDataReader divisor; integer division drops any
                                    // remainder.
                                    size += (ushort)(entries[PackedDataReader.ReadInt32(2264)].Length / PackedDataReader.ReadInt32(2268));
                                    break;
                                case 1:
                                case 5:
                                case 9:
                                    break;
                                case 2:
                                case 3:
                                case 4:
                                case 6:
                                case 7:
                                case 8:
                                case 10:
                                    // Array kinds count one element per entry, sized by the
                                    // element kind that GetElementType derives
                                    // from this node's kind.
                                    foreach (string entry in Entries)
                                    {
                                        size += (ushort)typeConverter.
                                            GetTypeSize(typeConverter.
                                            GetElementType(kind));
                                    }
                                    break;
                                default:
                                    // Only one exact kind value read from PackedDataReader adds
                                    // its type size here; every other kind reaching this branch
                                    // adds nothing.
                                    if (type == PackedDataReader.ReadInt32(2248))
                                    {
                                        size += (ushort)typeConverter.GetTypeSize(kind);
                                    }
                                    break;
                            }
                            break;
                    }
                }
                return size;
            }


            /// <summary>
            /// Rounds size up for one kind only, and only when Alignment differs from a value read
            /// from PackedDataReader. An offset is removed before rounding and another is added
            /// after, so only the remaining part is aligned. For example, with 10 left after the
            /// subtraction and Alignment 4, 10 % 4 is 2, so size becomes 10 + (4 - 2) = 12. With
            /// Alignment 16 the Alignment &gt;= size branch gives 16, and with 12 and Alignment 4
            /// nothing changes.
            /// </summary>
            private ushort ApplyAlignment(ushort size)
            {
                if (Kind == PackedDataReader.ReadInt32(2272))
                {
                    if (Alignment != PackedDataReader.ReadInt32(2276))
                    {
                        size = (ushort)(size - PackedDataReader.ReadInt32(2280));
                        if (size % Alignment != 0)
                        {
                            // When size is below Alignment, assigning Alignment gives the same
                            // value that rounding up would. A size of 0 never gets here, because 0
                            // % Alignment is 0.
                            if (Alignment >= size)
                            {
                                size = Alignment;
                            }
                            else
                            {
                                size +=
                                    (ushort)
                                    (Alignment -
                                     size % Alignment);
                            }
                        }
                        size = (ushort)(size + PackedDataReader.ReadInt32(2284));
                    }
                }
                return size;
            }

            /// <summary>
            /// Throws when the declared DataSize is smaller than what CalculateSize needs. ToBytes
            /// calls it after encoding, so content that outgrew a size taken from a header or the
            /// setter is reported at that point.
            /// </summary>
            private void CheckSize()
            {
                if (DataSize < CalculateSize())
                {
                    // The message is joined from parts with String.Concat. Both sizes in it are
                    // reduced by PackedDataReader offsets, so it does not show the raw DataSize
                    // values.
                    string[] parts = new string[PackedDataReader.ReadInt32(2288)];
                    parts[PackedDataReader.ReadInt32(2292)] = PackedStringTable.ReadString(9137);
                    parts[PackedDataReader.ReadInt32(2296)] = Address.ToString();
                    parts[PackedDataReader.ReadInt32(2300)] = PackedStringTable.ReadString(9222);
                    parts[PackedDataReader.ReadInt32(2304)] = (DataSize - PackedDataReader.ReadInt32(2308)).ToString();
                    parts[PackedDataReader.ReadInt32(2312)] = PackedStringTable.ReadString(9255);
                    parts[PackedDataReader.ReadInt32(2316)] = (CalculateSize() - PackedDataReader.ReadInt32(2320)).ToString();
                    parts[PackedDataReader.ReadInt32(2324)] = PackedStringTable.ReadString(9286);
                    throw new Exception(String.Concat(parts));
                }
            }

            /// <summary>
            /// Thin wrapper used by BuildFrame and GetRemainingSize, so EncodeValues receives the
            /// entries list object itself as its values argument.
            /// </summary>
            private byte[] EncodeEntries(bool reverseByteOrder)
            {
                return EncodeValues(entries, reverseByteOrder);
            }

            /// <summary>
            /// Lays out address, kind and DataSize, each split into a right-shifted byte and its
            /// low byte at PackedDataReader positions. When reverseByteOrder is set, four ranges
            /// are then reversed, as in the parsing constructor.
            /// </summary>
            private byte[] BuildHeader(bool reverseByteOrder)
            {
                byte[] tmpData = new byte[PackedDataReader.ReadInt32(2328)];

                tmpData[PackedDataReader.ReadInt32(2332)] = (byte)(address >> PackedDataReader.ReadInt32(2336));
                tmpData[PackedDataReader.ReadInt32(2340)] = (byte)address;

                tmpData[PackedDataReader.ReadInt32(2344)] = (byte)(kind >> PackedDataReader.ReadInt32(2348));
                tmpData[PackedDataReader.ReadInt32(2352)] = (byte)kind;

                // Data lenght
                tmpData[PackedDataReader.ReadInt32(2356)] = (byte)(DataSize >> PackedDataReader.ReadInt32(2360));
                tmpData[PackedDataReader.ReadInt32(2364)] = (byte)DataSize;

                // These two positions get fixed bytes from PackedDataReader rather than the stored
                // checksum. ToBytes and VerifyFrame write checksum bytes into the finished frame
                // afterwards.
                tmpData[PackedDataReader.ReadInt32(2368)] = (byte)PackedDataReader.ReadInt32(2372);
                tmpData[PackedDataReader.ReadInt32(2376)] = (byte)PackedDataReader.ReadInt32(2380);

                if (reverseByteOrder)
                {
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2384), (uint)PackedDataReader.ReadInt32(2388), tmpData);
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2392), (uint)PackedDataReader.ReadInt32(2396), tmpData);
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2400), (uint)PackedDataReader.ReadInt32(2404), tmpData);
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2408), (uint)PackedDataReader.ReadInt32(2412), tmpData);
                }
                return tmpData;
            }

            /// <summary>
            /// Produces a frame exactly DataSize bytes long: the header followed by either the
            /// concatenated child frames or the encoded entries, with any bytes after the copied
            /// content left zero. Each child is serialized with its own ToBytes, so the tree is
            /// written depth first, and a child that fails its size or checksum check stops the
            /// parent's frame.
            /// </summary>
            private byte[] BuildFrame(bool reverseByteOrder)
            {
                ushort frameSize = DataSize;
                byte[] frame = new byte[frameSize];
                byte[] values = null;
                byte[] header = BuildHeader(reverseByteOrder);
                List<byte[]> childFrames = new List<byte[]>();
                uint childLength = (uint)PackedDataReader.ReadInt32(2416);
                byte[] tmpdata = null;
                if (Kind == PackedDataReader.ReadInt32(2420) ||
                    Kind == PackedDataReader.ReadInt32(2424))
                {
                    foreach (ProtocolNode child in
                        Children)
                    {
                        byte[] childFrame = child.
                            ToBytes(reverseByteOrder);
                        childFrames.Add(childFrame);
                        
                        childLength += (uint)child.
                            ToBytes(reverseByteOrder).Length;
                    }
                    // The comparison is done in long, and childLength cannot be negative. So a
                    // DataSize smaller than the header makes the room negative and throws here,
                    // before new byte[] would fail on a negative length.
                    if ((long)childLength > DataSize - header.Length)
                    {
                        throw new Exception(String.Concat(PackedStringTable.ReadString(9301), Address, PackedStringTable.ReadString(323)));
                    }
                    // The child area covers all room after the header, not just childLength, so
                    // any space the children leave unused stays zero-filled in the frame.
                    tmpdata = new byte[DataSize - header.Length];
                    uint copyOffset = (uint)PackedDataReader.ReadInt32(2428);
                    // Children are copied back to back in list order; copyOffset advances by each
                    // frame's length.
                    for (int index = PackedDataReader.ReadInt32(2432); index < childFrames.Count; index += PackedDataReader.ReadInt32(2440))
                    {
                        Array.Copy(childFrames[index], (long)PackedDataReader.ReadInt32(2436), tmpdata, (long)copyOffset, childFrames[index].Length);
                        copyOffset += (uint)childFrames[index].Length;
                    }
                }
                else
                {
                    // values may be null, because EncodeValues allocates its buffer only when
                    // DataSize exceeds a PackedDataReader threshold; a null result leads to the
                    // header-only branch below.
                    values = EncodeEntries(reverseByteOrder);
                }

                // Copy data to output
                if (tmpdata == null && values == null)
                {
                    // Header-only frame, reached when EncodeValues returned null; the kinds that
                    // build tmpdata always take the next branch instead. The header must still fit
                    // in DataSize.
                    if (header.Length > frame.Length)
                    {
                        throw new Exception(String.Concat(PackedStringTable.ReadString(9301), Address, PackedStringTable.ReadString(323)));
                    }
                    Array.Copy(header, PackedDataReader.ReadInt32(2444), frame, PackedDataReader.ReadInt32(2448), header.Length);
                }
                else if (values == null)
                {
                    if (header.Length + tmpdata.Length > frame.Length)
                    {
                        throw new Exception(String.Concat(PackedStringTable.ReadString(9301), Address, PackedStringTable.ReadString(323)));
                    }
                    Array.Copy(header, PackedDataReader.ReadInt32(2452), frame, PackedDataReader.ReadInt32(2456), header.Length);
                    Array.Copy(tmpdata, PackedDataReader.ReadInt32(2460), frame, header.Length, tmpdata.Length);
                }
                else if (tmpdata == null)
                {
                    // The encoded buffer must fit after the header, or the same address-bearing
                    // exception as above is thrown.
                    if (header.Length + values.Length > frame.Length)
                    {
                        throw new Exception(String.Concat(PackedStringTable.ReadString(9301), Address, PackedStringTable.ReadString(323)));
                    }
                    Array.Copy(header, PackedDataReader.ReadInt32(2464), frame, PackedDataReader.ReadInt32(2468), header.Length);
                    Array.Copy(values, PackedDataReader.ReadInt32(2472), frame, header.Length, values.Length);
                }
                else
                {
                    throw new Exception(PackedStringTable.ReadString(9400));
                }
                return frame;
            }

            /// <summary>
            /// Turns the string entries into payload bytes according to kind. The buffer is sized
            /// from DataSize and starts zero-filled, so a conversion that fails simply returns it
            /// as allocated. Converter output is byte-reversed when reverseByteOrder is false, not
            /// when it is true. Any exception is replaced by a new one that carries the address and
            /// the original Message text, without the inner exception.
            /// </summary>
            private byte[] EncodeValues(List<string> values, bool reverseByteOrder)
            {
                byte[] encoded = null;
                byte[] result = null;

                double scaledValue = PackedDataReader.ReadDouble(2476);
                
                ushort offset = (ushort)PackedDataReader.ReadInt32(2484);
                // The two kinds tested here never get a buffer, and neither do nodes whose
                // DataSize does not exceed the PackedDataReader threshold. In those cases result
                // stays null and null is returned.
                if (kind != PackedDataReader.ReadInt32(2488) &&
                kind != PackedDataReader.ReadInt32(2492))
                {
                    if (DataSize - PackedDataReader.ReadInt32(2496) > PackedDataReader.ReadInt32(2500))
                    {
                        result = new byte[DataSize - PackedDataReader.ReadInt32(2504)];
                    }
                }
                try
                {
                    // With fewer entries than the count read from PackedDataReader, the buffer is
                    // returned untouched, zero-filled or null, instead of throwing.
                    if (values.Count < PackedDataReader.ReadInt32(2508))
                    {
                        return result;
                    }
                    ushort type = kind;
                    switch (type - PackedDataReader.ReadInt32(2512))
                    {
                        case 13:
                            // Parsed with InvariantCulture, unlike the numberFormat parse in case
                            // 8. DecodeValues case 13 writes its text with InvariantCulture, so
                            // values in this kind round trip in that format.
                            scaledValue = double.Parse(values[PackedDataReader.ReadInt32(2524)], CultureInfo.InvariantCulture);
                            scaledValue = Math.Round(scaledValue, PackedDataReader.ReadInt32(2528));
                            if (!typeConverter.ConvertToType(scaledValue.ToString(), kind, ref encoded))
                            {
                                return result;
                            }
                            if (!reverseByteOrder)
                            {
                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2532),
                                    (uint)(typeConverter.GetTypeSize(kind) - PackedDataReader.ReadInt32(2536)),
                                    encoded);
                            }
                            Array.Copy(encoded, result, encoded.Length);
                            return result;
                        case 8:
                            // The entry is parsed with numberFormat, multiplied by Math.Pow of two
                            // PackedDataReader doubles and rounded. DecodeValues case 8 divides by
                            // a Math.Pow value to turn the stored number back into text.
                            scaledValue = double.Parse(values[PackedDataReader.ReadInt32(2540)], numberFormat) *
                                          Math.Pow(PackedDataReader.ReadDouble(2544), PackedDataReader.ReadDouble(2552));
                            scaledValue = Math.Round(scaledValue, PackedDataReader.ReadInt32(2560));
                            if (!typeConverter.ConvertToType(scaledValue.ToString(), kind, ref encoded))
                            {
                                return result;
                            }
                            if (!reverseByteOrder)
                            {
                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2564),
                                    (uint)(typeConverter.GetTypeSize(kind) - PackedDataReader.ReadInt32(2568)),
                                    encoded);
                            }
                            Array.Copy(encoded, result, encoded.Length);
                            return result;
                        case 14:
                            // String kind: the converted bytes are copied as they are, with no
                            // byte reversal whatever reverseByteOrder is.
                            if (!typeConverter.ConvertToType(values[PackedDataReader.ReadInt32(2668)], kind, ref encoded))
                            {
                                return result;
                            }
                            Array.Copy(encoded, result, encoded.Length);
                            return result;
                        case 0:
                        case 1:
                        case 2:
                        case 4:
                        case 5:
                        case 6:
                        case 15:
                            if (!typeConverter.ConvertToType(values[PackedDataReader.ReadInt32(2604)], kind, ref encoded))
                            {
                                return result;
                            }
                            // One kind read from PackedDataReader is never reversed, even when the
                            // other scalar kinds in this group are.
                            if (!reverseByteOrder &&
                                kind != PackedDataReader.ReadInt32(2608))
                            {
                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2612),
                                    (uint)(typeConverter.GetTypeSize(kind) - PackedDataReader.ReadInt32(2616)),
                                    encoded);
                            }
                            Array.Copy(encoded, result, encoded.Length);
                            return result;
                        case 3:
                        case 7:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                            // These kinds have no encoding here and throw; the catch below wraps
                            // the message again with the address.
                            throw new Exception(String.Concat(PackedStringTable.ReadString(9558), kind.ToString(), PackedStringTable.ReadString(323)));
                        default:
                            switch (type - PackedDataReader.ReadInt32(2516))
                            {
                                case 0:
                                    {
                                        // The length check reads entries while the parse below
                                        // reads values. EncodeEntries passes entries itself, so on
                                        // that path both refer to the same list.
                                        if (entries[PackedDataReader.ReadInt32(2620)].Length % PackedDataReader.ReadInt32(2624) != 0)
                                        {
                                            throw new Exception(PackedStringTable.ReadString(9483));
                                        }
                                        byte[] bytes =
                                            new byte[values[PackedDataReader.ReadInt32(2628)].Length / PackedDataReader.ReadInt32(2632)];
                                        // Each output byte is parsed from a fixed-width substring
                                        // of the entry, at a position and width from
                                        // PackedDataReader and with NumberStyles also read from
                                        // PackedDataReader. A malformed substring makes byte.Parse
                                        // throw, which the catch wraps again.
                                        for (int index = PackedDataReader.ReadInt32(2636); index < bytes.Length; index += PackedDataReader.ReadInt32(2656))
                                        {
                                            bytes[index] =
                                                byte.Parse(
                                                    values[PackedDataReader.ReadInt32(2640)].Substring(
                                                        index * PackedDataReader.ReadInt32(2644), PackedDataReader.ReadInt32(2648)),
                                                    (System.Globalization.NumberStyles)PackedDataReader.ReadInt32(2652));
                                        }
                                        Array.Copy(bytes, PackedDataReader.ReadInt32(2660), result, PackedDataReader.ReadInt32(2664), bytes.Length);
                                        return result;
                                    }
                                case 1:
                                case 5:
                                case 9:
                                    throw new Exception(String.Concat(PackedStringTable.ReadString(9558), kind.ToString(), PackedStringTable.ReadString(323)));
                                case 2:
                                case 3:
                                case 4:
                                case 6:
                                case 7:
                                case 8:
                                    // Array kinds encode every entry as one element and pack them
                                    // back to back from offset. An entry the converter rejects
                                    // leaves its element zero-filled, so later elements keep their
                                    // positions.
                                    foreach (string value in values)
                                    {
                                        if (typeConverter.ConvertToType(value, typeConverter.GetElementType(kind), ref encoded))
                                        {
                                            if (!reverseByteOrder)
                                            {
                                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2672), (uint)(typeConverter.GetTypeSize(typeConverter.GetElementType(kind)) - PackedDataReader.ReadInt32(2676)), encoded);
                                            }
                                            Array.Copy(encoded, PackedDataReader.ReadInt32(2680), result, offset, encoded.Length);
                                            offset += (ushort)encoded.Length;
                                        }
                                        else
                                        {
                                            offset += (ushort)typeConverter.GetTypeSize(typeConverter.GetElementType(kind));
                                        }
                                    }
                                    return result;
                                // Scaled arrays: each entry is parsed with numberFormat,
                                // multiplied by a Math.Pow value and rounded like case 8, then
                                // encoded as one element. A rejected entry leaves a zero-filled
                                // gap one element size wide.
                                case 10:
                                    foreach (string value in values)
                                    {
                                        scaledValue = double.Parse(value, numberFormat) *
                                                      Math.Pow(PackedDataReader.ReadDouble(2572), PackedDataReader.ReadDouble(2580));
                                        scaledValue = Math.Round(scaledValue, PackedDataReader.ReadInt32(2588));
                                        if (typeConverter.ConvertToType(scaledValue.ToString(), typeConverter.GetElementType(kind), ref encoded))
                                        {
                                            if (!reverseByteOrder)
                                            {
                                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2592), (uint)(typeConverter.GetTypeSize(typeConverter.GetElementType(kind)) - PackedDataReader.ReadInt32(2596)), encoded);
                                            }
                                            Array.Copy(encoded, PackedDataReader.ReadInt32(2600), result, offset, encoded.Length);
                                            offset += (ushort)encoded.Length;
                                        }
                                        else
                                        {
                                            offset += (ushort)typeConverter.GetTypeSize(typeConverter.GetElementType(kind));
                                        }
                                    }
                                    return result;
                            }
                            // Reached only by kinds outside every case of the switch above,
                            // because each of those cases returns or throws; the kind is offset by
                            // a third base.
                            switch (type - PackedDataReader.ReadInt32(2520))
                            {
                                case 0:
                                    if (!typeConverter.ConvertToType(values[PackedDataReader.ReadInt32(2604)], kind, ref encoded))
                                    {
                                        return result;
                                    }
                                    if (!reverseByteOrder &&
                                        kind != PackedDataReader.ReadInt32(2608))
                                    {
                                        ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2612),
                                            (uint)(typeConverter.GetTypeSize(kind) - PackedDataReader.ReadInt32(2616)),
                                            encoded);
                                    }
                                    Array.Copy(encoded, result, encoded.Length);
                                    return result;
                                // These kinds return the buffer without writing anything into it.
                                case 1:
                                case 4:
                                    return result;
                                default:
                                    throw new Exception(String.Concat(PackedStringTable.ReadString(9558), kind.ToString(), PackedStringTable.ReadString(323)));
                            }
                    }
                }
                catch (Exception exception)
                {
                    // Every failure inside the try, including the unsupported-kind throws above,
                    // surfaces here with the node address before it and the original message after
                    // it.
                    throw new Exception(String.Concat(PackedStringTable.ReadString(9613), Address.ToString(), PackedStringTable.ReadString(9670), exception.Message));
                }
            }


            /// <summary>
            /// Turns payload bytes back into entry strings according to kind, following the same
            /// case layout as EncodeValues. Empty data gives an empty list without error.
            /// Successful branches set decoded, and if it does not end up true after the switch,
            /// the method throws with the address. The outer catch wraps that exception again, so
            /// callers get no partial list.
            /// </summary>
            private List<String> DecodeValues(byte[] data, bool reverseByteOrder)
            {

                try
                {
                    List<String> result = new List<String>();
                    String text = String.Empty;
                    // decoded starts from a PackedDataReader flag and is changed only by the
                    // branches below. A conversion that fails just breaks out and leaves the flag
                    // as it started.
                    bool decoded = PackedDataReader.ReadInt32(2684) != 0;
                    if (data.Length == 0)
                    {
                        return result;
                    }
                    ushort type = kind;
                    switch (type - PackedDataReader.ReadInt32(2688))
                    {
                        case 13:
                            // ReverseRange is handed data itself before conversion; the array
                            // paths further down copy each element into its own buffer first.
                            if (!reverseByteOrder)
                            {
                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2700),
                                    (uint)
                                    (typeConverter.GetTypeSize(kind) - PackedDataReader.ReadInt32(2704)), data);
                            }
                            if (!typeConverter.ConvertToType(data, kind, ref text))
                            {
                                break;
                            }
                            // The converter's text is parsed with the thread culture, as
                            // double.Parse without a provider does. The rounded value is stored
                            // with InvariantCulture, the format EncodeValues case 13 parses.
                            result.Add(
                                Math.Round(double.Parse(text), PackedDataReader.ReadInt32(2708)).ToString(CultureInfo.InvariantCulture));
                            decoded = PackedDataReader.ReadInt32(2712) != 0;
                            break;
                        case 8:
                            {
                                if (!reverseByteOrder)
                                {
                                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2716),
                                        (uint)
                                        (typeConverter.GetTypeSize(kind) - PackedDataReader.ReadInt32(2720)), data);
                                }
                                if (!typeConverter.ConvertToType(data, kind, ref text))
                                {
                                    break;
                                }
                                // This division by Math.Pow of two PackedDataReader doubles is the
                                // counterpart of the multiplication in EncodeValues case 8. The
                                // result is rounded and formatted with numberFormat, so the entry
                                // uses the configured decimal separator.
                                double scaledValue =
                                    double.Parse(text) /
                                    Math.Pow(PackedDataReader.ReadDouble(2724), PackedDataReader.ReadDouble(2732));
                                scaledValue =
                                    Math.Round(scaledValue, PackedDataReader.ReadInt32(2740));
                                text =
                                    scaledValue.ToString(numberFormat);
                                result.Add(text);
                                decoded = PackedDataReader.ReadInt32(2744) != 0;
                                break;
                            }
                        case 0:
                        case 1:
                        case 2:
                        case 4:
                        case 5:
                        case 6:
                        case 15:
                            if (!reverseByteOrder && kind != PackedDataReader.ReadInt32(2796))
                            {
                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2800),
                                     (uint)
                                     (typeConverter.GetTypeSize(kind) - PackedDataReader.ReadInt32(2804)), data);
                            }
                            if (!typeConverter.ConvertToType(data, kind, ref text))
                            {
                                break;
                            }
                            result.Add(text);
                            decoded = PackedDataReader.ReadInt32(2808) != 0;
                            break;
                        case 14:
                            {
                                // terminator starts at a PackedDataReader value and becomes the
                                // index of the first zero byte. Bytes from that zero onward are
                                // dropped, so a string shorter than its field decodes without
                                // padding.
                                int terminator = PackedDataReader.ReadInt32(2824);
                                for (int index = PackedDataReader.ReadInt32(2828);
                                    index < data.Length;
                                    index += PackedDataReader.ReadInt32(2832))
                                {
                                    if (data[index] == 0)
                                    {
                                        terminator = index;
                                        break;
                                    }
                                }
                                byte[] characters = new byte[terminator];
                                Array.Copy(data, PackedDataReader.ReadInt32(2836), characters, PackedDataReader.ReadInt32(2840), characters.Length);
                                if (!typeConverter.ConvertToType(characters, kind, ref text))
                                {
                                    break;
                                }
                                result.Add(text);
                                decoded = PackedDataReader.ReadInt32(2844) != 0;
                                break;
                            }
                        case 3:
                        case 7:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                            // Kinds without a decoder are still accepted. A message naming the
                            // kind is reported through options at a severity read from
                            // PackedDataReader, and the bytes are appended as text, each formatted
                            // with a PackedStringTable format string, into a single entry.
                            options.ReportMessage(String.Concat(options.GetText(PackedStringTable.ReadString(9727)), PackedStringTable.ReadString(341), kind.ToString()), (MessageSeverity)PackedDataReader.ReadInt32(2876));
                            for (int index = PackedDataReader.ReadInt32(2880); index < data.Length; index += PackedDataReader.ReadInt32(2884))
                            {
                                text += data[index].ToString(PackedStringTable.ReadString(6812));
                            }
                            result.Add(text);
                            decoded = PackedDataReader.ReadInt32(2888) != 0;
                            break;
                        default:
                            switch (type - PackedDataReader.ReadInt32(2692))
                            {
                                case 0:
                                    // This kind keeps the raw bytes: each is formatted with the
                                    // PackedStringTable format string and appended to one entry,
                                    // and no message is reported.
                                    for (int index = PackedDataReader.ReadInt32(2812); index < data.Length; index += PackedDataReader.ReadInt32(2816))
                                    {
                                        text += data[index].ToString(PackedStringTable.ReadString(6812));
                                    }
                                    result.Add(text);
                                    decoded = PackedDataReader.ReadInt32(2820) != 0;
                                    break;
                                case 1:
                                case 5:
                                case 9:
                                    options.ReportMessage(String.Concat(options.GetText(PackedStringTable.ReadString(9727)), PackedStringTable.ReadString(341), kind.ToString()), (MessageSeverity)PackedDataReader.ReadInt32(2876));
                                    for (int index = PackedDataReader.ReadInt32(2880); index < data.Length; index += PackedDataReader.ReadInt32(2884))
                                    {
                                        text += data[index].ToString(PackedStringTable.ReadString(6812));
                                    }
                                    result.Add(text);
                                    decoded = PackedDataReader.ReadInt32(2888) != 0;
                                    break;
                                case 2:
                                case 3:
                                case 4:
                                case 6:
                                case 7:
                                case 8:
                                    {
                                        int elementIndex = PackedDataReader.ReadInt32(2848);
                                        decoded = PackedDataReader.ReadInt32(2872) != 0;
                                        // The element count is data.Length divided by the element
                                        // size using integer division, so trailing bytes are
                                        // ignored: 10 bytes of 4-byte elements give 2 entries, and
                                        // the last 2 bytes are dropped.
                                        while (elementIndex < data.Length / typeConverter.GetTypeSize(typeConverter.GetElementType(kind)))
                                        {
                                            // Each element is copied into its own array before
                                            // reversal, so data itself is not passed to
                                            // ReverseRange on this path.
                                            byte[] element = new byte[typeConverter.GetTypeSize(typeConverter.GetElementType(kind))];
                                            Array.Copy(data, elementIndex * element.Length, element, PackedDataReader.ReadInt32(2852), element.Length);
                                            if (!reverseByteOrder)
                                            {
                                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2856),
                                                    (uint)(element.Length - PackedDataReader.ReadInt32(2860)), element);
                                            }
                                            if (typeConverter.ConvertToType(element, typeConverter.GetElementType(kind), ref text))
                                            {
                                                result.Add(text);
                                            }
                                            else
                                            {
                                                // This break leaves the while loop, and decoded
                                                // stays false for the check after the switch.
                                                decoded = PackedDataReader.ReadInt32(2864) != 0;
                                                break;
                                            }
                                            elementIndex += PackedDataReader.ReadInt32(2868);
                                        }
                                        break;
                                    }
                                case 10:
                                    {
                                        int elementIndex = PackedDataReader.ReadInt32(2748);
                                        // Same walk as the plain array case, but each converted
                                        // element is divided by a Math.Pow value, rounded and
                                        // formatted with numberFormat, the counterpart of
                                        // EncodeValues case 10. A rejected element stops the loop
                                        // and sets decoded from PackedDataReader.
                                        decoded = PackedDataReader.ReadInt32(2792) != 0;
                                        while (elementIndex < data.Length / typeConverter.GetTypeSize(typeConverter.GetElementType(kind)))
                                        {
                                            byte[] element = new byte[typeConverter.GetTypeSize(typeConverter.GetElementType(kind))];
                                            Array.Copy(data, elementIndex * element.Length, element, PackedDataReader.ReadInt32(2752), element.Length);
                                            if (!reverseByteOrder)
                                            {
                                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2756),
                                                    (uint)(element.Length - PackedDataReader.ReadInt32(2760)), element);
                                            }
                                            if (typeConverter.ConvertToType(element, typeConverter.GetElementType(kind), ref text))
                                            {
                                                double scaledValue = double.Parse(text) /
                                                    Math.Pow(PackedDataReader.ReadDouble(2764), PackedDataReader.ReadDouble(2772));
                                                scaledValue = Math.Round(scaledValue, PackedDataReader.ReadInt32(2780));
                                                text = scaledValue.ToString(numberFormat);
                                                result.Add(text);
                                            }
                                            else
                                            {
                                                decoded = PackedDataReader.ReadInt32(2784) != 0;
                                                break;
                                            }
                                            elementIndex += PackedDataReader.ReadInt32(2788);
                                        }
                                        break;
                                    }
                                default:
                                    switch (type - PackedDataReader.ReadInt32(2696))
                                    {
                                        case 0:
                                            if (!reverseByteOrder && kind != PackedDataReader.ReadInt32(2796))
                                            {
                                                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2800),
                                                     (uint)
                                                     (typeConverter.GetTypeSize(kind) - PackedDataReader.ReadInt32(2804)), data);
                                            }
                                            if (!typeConverter.ConvertToType(data, kind, ref text))
                                            {
                                                break;
                                            }
                                            result.Add(text);
                                            decoded = PackedDataReader.ReadInt32(2808) != 0;
                                            break;
                                        case 1:
                                        case 4:
                                            // These kinds return at once with an empty list,
                                            // skipping the decoded check below.
                                            return result;
                                        default:
                                            options.ReportMessage(String.Concat(options.GetText(PackedStringTable.ReadString(9727)), PackedStringTable.ReadString(341), kind.ToString()), (MessageSeverity)PackedDataReader.ReadInt32(2876));
                                            for (int index = PackedDataReader.ReadInt32(2880); index < data.Length; index += PackedDataReader.ReadInt32(2884))
                                            {
                                                text += data[index].ToString(PackedStringTable.ReadString(6812));
                                            }
                                            result.Add(text);
                                            decoded = PackedDataReader.ReadInt32(2888) != 0;
                                            break;
                                    }
                                    break;
                            }
                            break;
                    }
                    if (!decoded)
                    {
                        throw new Exception(
                            String.Concat(PackedStringTable.ReadString(9613),
                                Address.ToString(), PackedStringTable.ReadString(9752)));
                    }
                    return result;

                }
                catch (Exception exception)
                {
                    // The caught exception's Message is kept in the new text, so a failure from
                    // the decoded check carries both prefixes.
                    throw new Exception(String.Concat(PackedStringTable.ReadString(9807),
                        exception.Message));
                }
            }
            /// <summary>
            /// Tests the checksum stored from the header against the node's current content. The
            /// frame is rebuilt, the stored checksum bytes are written into it, and
            /// InternetChecksum.Validate decides. The two kinds tested first return a fixed result
            /// without building anything. Because the frame is re-encoded from entries, this tests
            /// the decoded values rather than the received bytes directly.
            /// </summary>
            public bool VerifyFrame(bool reverseByteOrder)
            {
                if (Kind == PackedDataReader.ReadInt32(2892) ||
                    Kind == PackedDataReader.ReadInt32(2896))
                {
                    // Valid data for struct. No function available
                    return PackedDataReader.ReadInt32(2900) != 0;
                }
                byte[] frame = BuildFrame(reverseByteOrder);
                frame[PackedDataReader.ReadInt32(2904)] = (byte)(checksum >> PackedDataReader.ReadInt32(2908));
                frame[PackedDataReader.ReadInt32(2912)] = (byte)checksum;
                if (reverseByteOrder)
                {
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2916), (uint)PackedDataReader.ReadInt32(2920),
                        frame);
                }
                if (InternetChecksum.Validate(frame))
                {
                    return PackedDataReader.ReadInt32(2924) != 0;
                }
                return PackedDataReader.ReadInt32(2928) != 0;
            }
            /// <summary>
            /// Preorder walk: the sink processes this node, then receives each entry in order, and
            /// then each child is visited the same way in list order.
            /// </summary>
            public void AcceptVisitor(IDebugSink sink)
            {
                sink.Process(this);
                foreach (string entry in Entries)
                {
                    sink.Report(entry);
                }
                for (int index = PackedDataReader.ReadInt32(2932);
                    index < Children.Count;
                    index += PackedDataReader.ReadInt32(2936))
                {
                    Children[index].AcceptVisitor(sink);
                }
            }

            /// <summary>
            /// Processes this node, then its children from last to first, recursively; unlike
            /// AcceptVisitor it reports no entries.
            /// </summary>
            public void AcceptVisitorReverse(IDebugSink sink)
            {
                sink.Process(this);
                for (int index = Children.Count - PackedDataReader.ReadInt32(2940);
                    index >= PackedDataReader.ReadInt32(2948);
                    index -= PackedDataReader.ReadInt32(2944))
                {
                    Children[index].AcceptVisitorReverse(sink);
                }
            }
            /// <summary>
            /// Replaces oldNode wherever it appears below this node, matching by reference because
            /// ProtocolNode declares no == operator. Each child is searched before it is compared,
            /// so newNode's own subtree is not searched, and no Parent is updated.
            /// </summary>
            public void ReplaceChild(ProtocolNode newNode, ProtocolNode oldNode)
            {
                for (int index = PackedDataReader.ReadInt32(2952);
                    index < Children.Count;
                    index += PackedDataReader.ReadInt32(2956))
                {
                    Children[index].ReplaceChild(newNode, oldNode);
                    if (Children[index] == oldNode)
                    {
                        Children[index] = newNode;
                    }
                }
            }
            /// <summary>
            /// True when this node has the same Address and ContentEquals holds; otherwise the
            /// children are searched depth first. A node with the same address but different
            /// content does not end the search, so a descendant can still match.
            /// </summary>
            public bool MatchesNode(ProtocolNode other)
            {
                if ((Address == other.Address) )
                {
                    if (ContentEquals(other))
                    {
                        return PackedDataReader.ReadInt32(2960) != 0;
                    }
                }
                for (int index = PackedDataReader.ReadInt32(2964);
                    index < Children.Count;
                    index += PackedDataReader.ReadInt32(2972))
                {
                    if (Children[index].MatchesNode(other))
                    {
                        return PackedDataReader.ReadInt32(2968) != 0;
                    }
                }
                return PackedDataReader.ReadInt32(2976) != 0;
            }
            /// <summary>
            /// Depth-first preorder search that returns the first node with the address and null
            /// when none matches. A node of one kind read from PackedDataReader is skipped, but its
            /// children are still searched.
            /// </summary>
            public ProtocolNode FindByAddress(ushort nodeAddress)
            {
                if (Address == nodeAddress)
                {
                    if (Kind != PackedDataReader.ReadInt32(2980))
                    {
                        return this;
                    }
                }
                for (int index = PackedDataReader.ReadInt32(2984);
                    index < Children.Count;
                    index += PackedDataReader.ReadInt32(2988))
                {
                    ProtocolNode found =
                        Children[index].FindByAddress(
                            nodeAddress);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
            /// <summary>
            /// Same as FindByAddress, but children are searched last to first, so with duplicate
            /// addresses in different subtrees it can return a different node. The node itself is
            /// still checked before its children.
            /// </summary>
            public ProtocolNode FindByAddressReverse(ushort nodeAddress)
            {
                if (Address == nodeAddress)
                {
                    if (Kind != PackedDataReader.ReadInt32(2992))
                    {
                        return this;
                    }
                }
                for (int index = Children.Count - PackedDataReader.ReadInt32(2996);
                    index >= PackedDataReader.ReadInt32(3004);
                    index -= PackedDataReader.ReadInt32(3000))
                {
                    ProtocolNode found =
                        Children[index].FindByAddressReverse(
                            nodeAddress);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
            /// <summary>
            /// Looks only at direct children, in order, and applies no kind filter, unlike
            /// FindByAddress.
            /// </summary>
            public ProtocolNode FindChildByAddress(ushort nodeAddress)
            {
                foreach (ProtocolNode child in Children)
                {
                    if (child.Address == nodeAddress)
                    {
                        return child;
                    }
                }
                return null;
            }
            /// <summary>
            /// Matches by Address, not by reference, and walks from the end, so with duplicate
            /// addresses only the last such child is removed. Throws if no child has the address;
            /// the removed node's Parent is left as it was.
            /// </summary>
            public void RemoveChild(ProtocolNode node)
            {
                bool removed = PackedDataReader.ReadInt32(3008) != 0;
                for (int index = children.Count - PackedDataReader.ReadInt32(3012);
                    index >= PackedDataReader.ReadInt32(3024);
                    index -= PackedDataReader.ReadInt32(3020))
                {
                    if (children[index].Address ==
                        node.Address)
                    {
                        children.RemoveAt(index);
                        removed = PackedDataReader.ReadInt32(3016) != 0;
                        break;
                    }
                }
                if (!removed)
                {
                    throw new Exception(PackedStringTable.ReadString(9868));
                }
            }

            /// <summary>
            /// Appends without checking kind or duplicate addresses, and does not set the child's
            /// Parent.
            /// </summary>
            public void AddChild(ProtocolNode child)
            {
                children.Add(child);
            }


            /// <summary>
            /// Appends to the current entries list; the order of calls sets the order in which
            /// entries are encoded.
            /// </summary>
            public void AddEntry(string entry)
            {
                entries.Add(entry);
            }


            /// <summary>
            /// Unlike the Children property, this throws unless Kind is one of the two values
            /// tested here.
            /// </summary>
            public List<ProtocolNode> GetChildList()
            {
                if (Kind == PackedDataReader.ReadInt32(3028) ||
                    Kind == PackedDataReader.ReadInt32(3032))
                {
                    return children;
                }
                throw new Exception(PackedStringTable.ReadString(9909));
            }
            /// <summary>
            /// Free space left in the declared size: DataSize less an offset, then less each
            /// child's DataSize for the two kinds tested, or less the encoded entries' length
            /// otherwise. The ushort subtraction wraps, so an overfull node reports a large value
            /// rather than a negative one.
            /// </summary>
            public ushort GetRemainingSize()
            {
                ushort remaining = (ushort)(DataSize - PackedDataReader.ReadInt32(3036));
                if (Kind == PackedDataReader.ReadInt32(3040) ||
                    Kind == PackedDataReader.ReadInt32(3044))
                {
                    for (int index = PackedDataReader.ReadInt32(3048);
                        index < Children.Count;
                        index += PackedDataReader.ReadInt32(3052))
                    {
                        remaining -=
                            Children[index].
                                DataSize;
                    }
                    return remaining;
                }
                remaining -= (ushort)EncodeEntries(PackedDataReader.ReadInt32(3056) != 0).Length;
                return remaining;
            }
            /// <summary>
            /// Returns the last child only when this node is one of the two kinds tested and that
            /// child has one specific kind. Every other case, including no children, gives null.
            /// </summary>
            public ProtocolNode GetLastChild()
            {
                if (Kind == PackedDataReader.ReadInt32(3060) ||
                    Kind == PackedDataReader.ReadInt32(3064))
                {
                    if (Children.Count != 0)
                    {
                        if (
                            Children[Children.Count - PackedDataReader.ReadInt32(3068)
                                ].Kind == PackedDataReader.ReadInt32(3072))
                        {
                            return
                                Children[Children.Count - PackedDataReader.ReadInt32(3076)]
                                ;
                        }
                    }
                }
                return null;
            }
            /// <summary>
            /// entries is assigned only after DecodeValues returns, so a decoding failure throws
            /// and leaves the previous entries in place.
            /// </summary>
            public void LoadEntries(byte[] data, bool reverseByteOrder)
            {
                entries = DecodeValues(data, reverseByteOrder);
            }

            /// <summary>
            /// When both nodes have one specific kind, equality means the same Address and equal
            /// entry lists. Otherwise both nodes are fully serialized with ToBytes, which can throw
            /// on size or checksum failures, and compared byte by byte. Because the header is part
            /// of each frame, address and kind take part in that comparison too.
            /// </summary>
            public bool ContentEquals(ProtocolNode other)
            {
                if (Kind == PackedDataReader.ReadInt32(3080))
                {
                    if (other.Kind == PackedDataReader.ReadInt32(3084))
                    {
                        return Address != other.Address ? PackedDataReader.ReadInt32(3088) != 0 : 
                            EntriesEqual(other);
                    }
                }
                byte[] otherBytes = other.ToBytes(PackedDataReader.ReadInt32(3092) != 0);
                byte[] ownBytes = ToBytes(PackedDataReader.ReadInt32(3096) != 0);

                if (ownBytes.Length != otherBytes.Length)
                {
                    return PackedDataReader.ReadInt32(3100) != 0;
                }
                for (int index = PackedDataReader.ReadInt32(3104); index < ownBytes.Length; index += PackedDataReader.ReadInt32(3112))
                {
                    if (ownBytes[index] !=
                        otherBytes[index])
                    {
                        return PackedDataReader.ReadInt32(3108) != 0;
                    }
                }
                return PackedDataReader.ReadInt32(3116) != 0;
            }

            /// <summary>
            /// Compares entry counts first, then each entry in order with string inequality, which
            /// is ordinal and case-sensitive.
            /// </summary>
            private bool EntriesEqual(ProtocolNode other)
            {
                if (Entries.Count != other.Entries.Count)
                {
                    return PackedDataReader.ReadInt32(3120) != 0;
                }
                for (int index = PackedDataReader.ReadInt32(3124);
                    index < Entries.Count;
                    index += PackedDataReader.ReadInt32(3132))
                {
                    if (Entries[index] !=
                        other.Entries[index])
                    {
                        return PackedDataReader.ReadInt32(3128) != 0;
                    }
                }
                return PackedDataReader.ReadInt32(3136) != 0;
            }

            /// <summary>
            /// Public serializer. Except for the two kinds tested here, the checksum is computed
            /// over the frame as BuildFrame produced it and then written at two PackedDataReader
            /// positions, followed by the size check and a Validate pass. The stored checksum field
            /// is never changed. Nodes of the two tested kinds come back with no checksum and no
            /// size check.
            /// </summary>
            public byte[] ToBytes(bool reverseByteOrder)
            {
                byte[] tmpdata = BuildFrame(reverseByteOrder);
                if (
                    !(Kind == PackedDataReader.ReadInt32(3140) ||
                      Kind == PackedDataReader.ReadInt32(3144)))
                {
                    ushort tmp = InternetChecksum.ComputeChecksum(tmpdata);
                    tmpdata[PackedDataReader.ReadInt32(3148)] = (byte)(tmp >> PackedDataReader.ReadInt32(3152));
                    tmpdata[PackedDataReader.ReadInt32(3156)] = (byte)tmp;
                    // Check that structure length match to header length by querying length
                    // Throws information which data is faulty
                    CheckSize();
                    if (!InternetChecksum.Validate(tmpdata))
                    {
                        throw new Exception(PackedStringTable.ReadString(9962));
                    }

                }
                return tmpdata;
            }

            /// <summary>
            /// Checksum over BuildFrame output as it stands, without writing checksum bytes first.
            /// For the two kinds tested, the frame is still built, so encoding errors still throw,
            /// but a fixed value is returned.
            /// </summary>
            public ushort GetChecksum(bool reverseByteOrder)
            {
                byte[] frame = BuildFrame(reverseByteOrder);
                if (Kind == PackedDataReader.ReadInt32(3160) ||
                    Kind == PackedDataReader.ReadInt32(3164))
                {
                    // Valid data for struct. No function available
                    return (ushort)PackedDataReader.ReadInt32(3168);
                }
                return InternetChecksum.ComputeChecksum(frame);
            }

            /// <summary>
            /// Returns the checksum stored from the header. When reverseByteOrder is true, its two
            /// bytes are recombined through PackedDataReader masks and shifts; no frame is built.
            /// </summary>
            public ushort SwapBytes(bool reverseByteOrder)
            {
                ushort value = checksum;
                if (reverseByteOrder)
                {
                    value = (ushort)(((checksum & PackedDataReader.ReadInt32(3172)) >> PackedDataReader.ReadInt32(3176)) +
                                                    ((checksum & PackedDataReader.ReadInt32(3180)) << PackedDataReader.ReadInt32(3184)));
                }
                return value;
            }

            public ushort Address
            {
                get
                {
                    return address;
                }
                set
                {
                    address = value;
                }
            }

            public ushort Kind
            {
                get
                {
                    return kind;
                }
                set
                {
                    kind = value;
                }
            }
            /// <summary>
            /// The getter never returns dataSize directly. A zero value is replaced by
            /// CalculateSize, and either result passes through ApplyAlignment, so for the aligned
            /// kind a stored size is also rounded up on every read.
            /// </summary>
            public ushort DataSize
            {
                get
                {
                    if (dataSize == 0)
                        return ApplyAlignment(CalculateSize());
                    return ApplyAlignment(dataSize);
                }
                set
                {
                    dataSize = value;
                }
            }
            /// <summary>
            /// Derived from DataSize minus an offset, so it follows alignment and content
            /// recalculation; it has no setter.
            /// </summary>
            public ushort PayloadSize
            {
                get
                {
                    return (ushort)(DataSize - PackedDataReader.ReadInt32(3188));
                }
            }
            /// <summary>
            /// The setter adds an offset and stores the sum through DataSize. Because the getter
            /// aligns again, reading BodySize back can give a larger value than the one set.
            /// </summary>
            public ushort BodySize
            {
                get
                {
                    return (ushort)(DataSize - PackedDataReader.ReadInt32(3196));
                }
                set
                {
                    DataSize = (ushort)(value + PackedDataReader.ReadInt32(3192));
                }
            }

            /// <summary>
            /// Virtual, so a derived class may override it; the base version reads and writes the
            /// timestamp field.
            /// </summary>
            public virtual uint Timestamp
            {
                get
                {
                    return timestamp;
                }
                set
                {
                    timestamp = value;
                }
            }
            public string Label
            {
                get
                {
                    return label;
                }
                set
                {
                    label = value;
                }
            }
            public string Description
            {
                get
                {
                    return description;
                }
                set
                {
                    description = value;
                }
            }
            public string Notes
            {
                get
                {
                    return notes;
                }
                set
                {
                    notes = value;
                }
            }

            public string Tag
            {
                get
                {
                    return tag;
                }
                set
                {
                    tag = value;
                }
            }
            /// <summary>
            /// Returns the live list, so callers can add or remove children for any kind, without
            /// the checks made by RemoveChild or GetChildList.
            /// </summary>
            public List<ProtocolNode> Children
            {
                get
                {
                    return children;
                }
            }

            /// <summary>
            /// The setter replaces the list object that sizing and encoding read; AddEntry then
            /// appends to the new list.
            /// </summary>
            public List<string> Entries
            {
                get
                {
                    return entries;
                }
                set
                {
                    entries = value;
                }
            }

            /// <summary>
            /// Plain reference: nothing in this class updates it when children are added, removed
            /// or replaced.
            /// </summary>
            public ProtocolNode Parent
            {
                get
                {
                    return parent;
                }
                set
                {
                    parent = value;
                }
            }

            /// <summary>
            /// The setter rejects 0 because ApplyAlignment computes size % Alignment, which would
            /// throw DivideByZeroException. The field's initial value does not pass through this
            /// check.
            /// </summary>
            public byte Alignment
            {
                get
                {
                    return alignment;
                }
                set
                {
                    if (value == 0)
                    {
                        throw new Exception(PackedStringTable.ReadString(10156));
                    }
                    alignment = value;
                }
            }
        }
    }
