/*
 * Parses a fixed-layout header from a raw byte array into read-only numeric fields. The
 * constructor does all the work in one pass. It checks the array length, then assembles a format
 * version from two bytes and rejects versions above a limit. After that it builds the remaining
 * multi-byte fields the same way. Every byte position, shift count and limit comes from
 * ResourceReader.ReadInt32, so those stored values set the layout; the properties only return what
 * the constructor stored.
 */
namespace App {
 internal class ImageHeader {
  private ushort formatVersion;
  private byte entryCount;
  private uint checksum;
  private uint timestamp;
  private ushort majorRevision;
  private ushort minorRevision;
  private uint fileSize;
  public ImageHeader(byte[]
   data) {
   // The stored minimum is cast to byte, so it can only be 0 to 255. It is checked before any
   // indexed read, so input shorter than it throws with a message instead of being parsed.
   minimumLength = (byte)ResourceReader.ReadInt32(11389);
   if (data.Length < minimumLength) {
    throw new System.Exception(StringResources.ReadString(17809));
   }
   // Each multi-byte field starts at zero and is built with +=. A byte is widened, shifted left by
   // its stored count and added, and the last byte is added unshifted. For example, bytes 0x01 and
   // 0x02 with a shift of 8 give 0x0102.
   formatVersion += (ushort)(((ushort)data[ResourceReader.ReadInt32(11393)]) << ResourceReader.ReadInt32(11397));
   formatVersion += data[ResourceReader.ReadInt32(11401)];
   // The version is checked before any other field is read, so a version above the limit stops
   // parsing with a formatted message that includes the value.
   if (formatVersion > ResourceReader.ReadInt32(11405)) {
    throw new System.Exception(string.Format(StringResources.ReadString(17862), formatVersion));
   }
   // A single byte, copied as is.
   entryCount = data[ResourceReader.ReadInt32(11409)];
   checksum += ((uint)data[ResourceReader.ReadInt32(11413)]) << ResourceReader.ReadInt32(11417);
   checksum += ((uint)data[ResourceReader.ReadInt32(11421)]) << ResourceReader.ReadInt32(11425);
   checksum += ((uint)data[ResourceReader.ReadInt32(11429)]) << ResourceReader.ReadInt32(11433);
   checksum += data[ResourceReader.ReadInt32(11437)];
   timestamp += ((uint)data[ResourceReader.ReadInt32(11441)]) << ResourceReader.ReadInt32(11445);
   timestamp += ((uint)data[ResourceReader.ReadInt32(11449)]) << ResourceReader.ReadInt32(11453);
   timestamp += ((uint)data[ResourceReader.ReadInt32(11457)]) << ResourceReader.ReadInt32(11461);
   timestamp += data[ResourceReader.ReadInt32(11465)];
   majorRevision += (ushort)(((ushort)data[ResourceReader.ReadInt32(11469)]) << ResourceReader.ReadInt32(11473));
   majorRevision += data[ResourceReader.ReadInt32(11477)];
   minorRevision += (ushort)(((ushort)data[ResourceReader.ReadInt32(11481)]) << ResourceReader.ReadInt32(11485));
   minorRevision += data[ResourceReader.ReadInt32(11489)];
   fileSize += ((uint)data[ResourceReader.ReadInt32(11493)]) << ResourceReader.ReadInt32(11497);
   fileSize += ((uint)data[ResourceReader.ReadInt32(11501)]) << ResourceReader.ReadInt32(11505);
   fileSize += ((uint)data[ResourceReader.ReadInt32(11509)]) << ResourceReader.ReadInt32(11513);
   fileSize += data[ResourceReader.ReadInt32(11517)];
  }
  private byte minimumLength;
  public ushort FormatVersion {
   get {
    return formatVersion;
   }
  }
  public byte EntryCount {
   get {
    return entryCount;
   }
  }
  public uint Checksum {
   get {
    return checksum;
   }
  }
  public uint Timestamp {
   get {
    return timestamp;
   }
  }
  public ushort MinorRevision {
   get {
    return minorRevision;
   }
  }
  public ushort MajorRevision {
   get {
    return majorRevision;
   }
  }
  public uint FileSize {
   get {
    return fileSize;
   }
  }
 }
}
