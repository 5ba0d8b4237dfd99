/*
 * Decodes one section entry whose layout is chosen by buffer length. One stored length selects a
 * form with a two-byte address; another selects a form with a three-byte address. Both forms read
 * one kind byte and a two-byte size.
 */
namespace App {
 internal class SectionEntry {
  private byte kind;
  private uint address;
  private ushort size;
  public SectionEntry(byte[]
   data) {
   if (data.Length == ResourceReader.ReadInt32(11317)) {
    kind = data[ResourceReader.ReadInt32(11321)];
    address = ((uint)data[ResourceReader.ReadInt32(11325)]) << ResourceReader.ReadInt32(11329);
    address += data[ResourceReader.ReadInt32(11333)];
    size = (ushort)(data[ResourceReader.ReadInt32(11337)] << ResourceReader.ReadInt32(11341));
    size += data[ResourceReader.ReadInt32(11345)];
   }
   // This is a separate check, not an else. A length matching neither stored value leaves kind,
   // address and size at zero.
   if (data.Length == ResourceReader.ReadInt32(11349)) {
    kind = data[ResourceReader.ReadInt32(11353)];
    address = ((uint)data[ResourceReader.ReadInt32(11357)]) << ResourceReader.ReadInt32(11361);
    address += ((uint)data[ResourceReader.ReadInt32(11365)]) << ResourceReader.ReadInt32(11369);
    address += data[ResourceReader.ReadInt32(11373)];
    size = (ushort)(data[ResourceReader.ReadInt32(11377)] << ResourceReader.ReadInt32(11381));
    size += data[ResourceReader.ReadInt32(11385)];
   }
  }
  public byte Kind {
   get {
    return kind;
   }
  }
  public uint Address {
   get {
    return address;
   }
  }
  public ushort Size {
   get {
    return size;
   }
  }
 }
}
