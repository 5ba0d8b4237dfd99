using System;
using System.IO;

namespace Core
{

  /// <summary>
  /// Reads a number of bytes from a stream
  /// </summary>
  public class StreamBytesReader {

    /// <summary>
    /// Constructor
    /// </summary>
    public StreamBytesReader() {
    }

    /// <summary>
    /// Reads up to the given number of bytes from the stream and closes it
    /// </summary>
    /// <param name="stream">Stream to read from</param>
    /// <param name="length">Number of bytes to read</param>
    /// <returns>The bytes read</returns>
    public byte[] ReadBytes(Stream stream, int length) {
      // A negative length throws OverflowException when allocating the buffer.
      byte[] buffer = new byte[length];
      int offset = 0;
      int read = 0;
      // Read may return fewer bytes than requested, so the loop continues until the buffer is full
      // or Read returns zero at the end of the stream.
      while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0) {
        offset += read;
      }
      // If the stream ends early, the result is trimmed to the bytes actually read; for example,
      // 100 requested and 60 available gives a 60 byte array.
      if (offset < buffer.Length) {
        byte[] shortened = new byte[offset];
        Array.Copy(buffer, shortened, shortened.Length);
        buffer = shortened;
      }
      // The stream is closed on every normal return, but not when Read throws.
      stream.Close();
      return buffer;
    }
  }
}
