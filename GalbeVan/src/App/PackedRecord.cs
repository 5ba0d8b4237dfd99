/*
 * Decodes one fixed-size record from a byte buffer into an offset built from three bytes and flags
 * built from two. Each byte is shifted by a stored count and summed; RecordSet creates one of
 * these for each slice of its input.
 */
namespace App {
 public class PackedRecord {
  private uint offset;
  private ushort flags;
  public PackedRecord(byte[]
   data) {
   offset = ((uint)data[ResourceReader.ReadInt32(11273)]) << ResourceReader.ReadInt32(11277);
   offset += ((uint)data[ResourceReader.ReadInt32(11281)]) << ResourceReader.ReadInt32(11285);
   offset += data[ResourceReader.ReadInt32(11289)];
   flags = (ushort)(data[ResourceReader.ReadInt32(11293)] << ResourceReader.ReadInt32(11297));
   flags += data[ResourceReader.ReadInt32(11301)];
  }
  public uint Offset {
   get {
    return offset;
   }
  }
  public ushort Flags {
   get {
    return flags;
   }
  }
 }
}
