/*
 * Copies a stream into a byte array of at most a given length and then closes the stream. This is
 * the one buffering step used when package tables and VCX file content are read.
 */
using System;
using System.IO;

namespace FileHandler
{
    public class StreamConverter
    {
        public StreamConverter()
        {
        }

        /// <summary>
        /// Read may return fewer bytes than asked, so it loops until the array is full or Read
        /// returns 0. With length 10 and a 6-byte stream, the result is trimmed to 6 bytes. A
        /// negative length makes the array allocation throw.
        /// </summary>
        public byte[]  GetFileAsByteArray(Stream stream, int length)
        {
            if (length > int.MaxValue)
            {
                throw new Exception("File is too big");
            }

            byte[] fileByteArray = new byte[length];
            int totalPosition = 0;
            int position;
            while ((totalPosition < fileByteArray.Length) && ((position = stream.Read(fileByteArray, totalPosition, fileByteArray.Length - totalPosition)) > 0))
            {
                totalPosition += position;
            }

            if (totalPosition < fileByteArray.Length)
            {
                byte[] tmpByteArray = new byte[totalPosition];
                Array.Copy(fileByteArray, tmpByteArray, tmpByteArray.Length);
                fileByteArray = tmpByteArray;
            }
            stream.Close();
            return fileByteArray;
        }
    }
}
