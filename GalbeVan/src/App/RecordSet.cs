/*
 * Splits a byte array into equal slices of a stored record size and turns each slice into a
 * PackedRecord, kept in input order.
 */
namespace App {
 public class RecordSet {
  private System.Collections.Generic.List<PackedRecord> records = new System.Collections.Generic.List<PackedRecord>();
  private byte recordSize = (byte)ResourceReader.ReadInt32(11261);
  public RecordSet(byte[]
   data) {
   int offset = ResourceReader.ReadInt32(11265);
   // A trailing partial record throws rather than being read; an empty array passes and yields no
   // records.
   if (data.Length % recordSize != 0) {
    throw new System.Exception(StringResources.ReadString(17713));
   }
   byte[] buffer = new byte[(int)recordSize];
   while (offset < data.Length) {
    System.Array.Copy(data, offset, buffer, ResourceReader.ReadInt32(11269), buffer.Length);
    PackedRecord record = new PackedRecord(buffer);
    records.Add(record);
    offset += recordSize;
   }
  }
  public System.Collections.Generic.List<PackedRecord> Records {
   get {
    return records;
   }
  }
 }
}
