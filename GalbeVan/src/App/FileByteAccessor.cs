/*
 * Reads and writes byte ranges of one file by loading the whole file into memory on every call.
 * ReadRange and WriteRange both get the bytes through GetBufferFromFile, check the range against
 * the file length and the caller's array, then copy. WriteRange also writes the whole patched
 * buffer back over the file.
 */
using System;
using System.IO;

namespace App
{
    public class FileByteAccessor
    {
        private string filePath;

        public FileByteAccessor(string path)
        {
            filePath = path;
        }

        // Buffer is read from file every time
        private byte[] GetBufferFromFile(string path)
        {
            try
            {
                FileStream file_stream = new FileStream(path, (FileMode)ResourceReader.ReadInt32(7941));
                // The buffer is sized from the stream length, so it reflects the file as it is
                // now; an empty file gives an empty array.
                byte[] buffer = new byte[file_stream.Length];
                for (int i = ResourceReader.ReadInt32(7945); i < file_stream.Length; i += ResourceReader.ReadInt32(7949))
                {
                    buffer[i] = (byte)file_stream.ReadByte();
                }
                file_stream.Close();
                return buffer;
            }
            catch (System.Exception e)
            {
                // Any failure here, including an open error, is replaced by a new exception whose
                // message is a resource prefix followed by the original message.
                throw new System.Exception(StringResources.ReadString(9602) + e.Message);
            }
        }

        public void ReadRange(uint address, uint count, byte[] data)
        {
            try
            {
                byte[] buffer = GetBufferFromFile(filePath);

                // Both checks run inside the try, so their exceptions are caught below and
                // rethrown with a second prefix. For a 100-byte file, address 90 and count 20 give
                // 110 and fail here.
                if (address + count > buffer.Length)
                {
                    throw new System.Exception(StringResources.ReadString(9661));
                }
                if (count > data.Length)
                {
                    throw new System.Exception(StringResources.ReadString(9714));
                }

                // j tracks the position in data separately from i, which starts at the file offset
                // address.
                int j = ResourceReader.ReadInt32(7953);
                for (int i = (int)address; i < count + address; i += ResourceReader.ReadInt32(7961))
                {
                    data[j] = buffer[i];
                    j += ResourceReader.ReadInt32(7957);
                }
            }
            catch (Exception e)
            {
                throw new Exception(StringResources.ReadString(9797) + e.Message);
            }
        }

        public void WriteRange(uint address, uint count, byte[] data)
        {
            try
            {
                byte[] buffer = GetBufferFromFile(filePath);

                if (address + count > buffer.Length)
                {
                    throw new System.Exception(StringResources.ReadString(9661));
                }
                if (count > data.Length)
                {
                    throw new System.Exception(StringResources.ReadString(9714));
                }

                for (int i = ResourceReader.ReadInt32(7965); i < count; i += ResourceReader.ReadInt32(7969))
                {
                    // Only count bytes of the in-memory copy are replaced; the rest of the content
                    // stays as read.
                    buffer[(int)address + i] = data[i];
                }

                FileStream file_stream = new FileStream(filePath, (FileMode)ResourceReader.ReadInt32(7973));
                // The whole buffer is written back, not just the changed range.
                file_stream.Write(buffer, ResourceReader.ReadInt32(7977), buffer.Length);
                Array.Clear(buffer, ResourceReader.ReadInt32(7981), buffer.Length);
                file_stream.Close();
            }
            catch (Exception e)
            {
                throw new Exception(StringResources.ReadString(9850) + e.Message);
            }
        }
    }
}
