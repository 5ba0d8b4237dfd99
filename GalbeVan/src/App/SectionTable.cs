/*
 * Holds a base address and a list of SectionEntry objects cut from a byte array. The caller's
 * entry size decides which SectionEntry layout each slice gets.
 */
namespace App {
 internal class SectionTable {
  private uint baseAddress;
  private System.Collections.Generic.List<SectionEntry> sections = new System.Collections.Generic.List<SectionEntry>();
  /// <summary>
  /// The constructor always overwrites this default with its argument before use.
  /// </summary>
  private byte entrySize = (byte)ResourceReader.ReadInt32(11305);
  public SectionTable(byte[]
   data, byte sizeOfEntry, uint startAddress) {
   BaseAddress = startAddress;
   int offset = ResourceReader.ReadInt32(11309);
   entrySize = sizeOfEntry;
   // A sizeOfEntry of zero makes this modulo throw DivideByZeroException. A length that is not a
   // multiple of it throws with a message.
   if (data.Length % entrySize != 0) {
    throw new System.Exception(StringResources.ReadString(17762));
   }
   // One buffer is reused for every slice; SectionEntry keeps only the numbers it decodes.
   byte[] buffer = new byte[(int)entrySize];
   while (offset < data.Length) {
    System.Array.Copy(data, offset, buffer, ResourceReader.ReadInt32(11313), buffer.Length);
    SectionEntry entry = new SectionEntry(buffer);
    sections.Add(entry);
    offset += entrySize;
   }
  }
  public System.Collections.Generic.List<SectionEntry> Sections {
   get {
    return sections;
   }
  }
  public uint BaseAddress {
   get {
    return baseAddress;
   }
   private set {
    baseAddress = value;
   }
  }
 }
}
