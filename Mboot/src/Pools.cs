using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Bootloader
{
    /// <summary>
    /// The numbers of the "Mboot%" table, read through EmbeddedData.
    /// </summary>
    internal static class IntTable
    {
        internal static int Get(int position)
        {
            return EmbeddedData.ReadInt32(position);
        }
    }

    /// <summary>
    /// The strings of this library. Their table is not in this assembly, so every read throws
    /// MissingManifestResourceException.
    /// </summary>
    internal static class Utils
    {
        internal static string Get(int position)
        {
            throw new MissingManifestResourceException("The string table of Mboot is not available (string " + position + ").");
        }
    }

    internal static class Base64Decoder
    {
        internal static byte[] Decode(string text)
        {
            return Convert.FromBase64String(text);
        }
    }

    internal static class EncodingSource
    {
        internal static Encoding Get()
        {
            return Encoding.UTF8;
        }
    }

    internal static class TextDecoder
    {
        internal static string GetString(Encoding encoding, byte[] bytes, int index, int count)
        {
            return encoding.GetString(bytes, index, count);
        }
    }

    internal static class ResourceSource
    {
        internal static Assembly Get()
        {
            return Assembly.GetExecutingAssembly();
        }
    }

    internal static class StreamFactory
    {
        internal static Stream Open(Assembly assembly, string name)
        {
            return assembly.GetManifestResourceStream(name);
        }
    }

    /// <summary>
    /// Unpacks the embedded table: it throws MissingManifestResourceException when the assembly
    /// does not carry the table and NotSupportedException when it does, as the table is not
    /// unpacked here.
    /// </summary>
    internal static class BlockReader
    {
        internal static byte[] Read(long tag, Stream stream)
        {
            if (stream == null)
            {
                throw new MissingManifestResourceException("The embedded table of Mboot is not in this assembly.");
            }
            throw new NotSupportedException("The embedded table of Mboot cannot be unpacked here.");
        }
    }

    internal static class Int32Converter
    {
        internal static int Read(byte[] data, int position)
        {
            return BitConverter.ToInt32(data, position);
        }
    }

    internal static class Int64Converter
    {
        internal static long Read(byte[] data, int position)
        {
            return BitConverter.ToInt64(data, position);
        }
    }

    internal static class SingleConverter
    {
        internal static float Read(byte[] data, int position)
        {
            return BitConverter.ToSingle(data, position);
        }
    }

    internal static class DoubleConverter
    {
        internal static double Read(byte[] data, int position)
        {
            return BitConverter.ToDouble(data, position);
        }
    }

    internal static class BlockCopier
    {
        internal static void Copy(Array source, int sourceOffset, Array target, int targetOffset, int count)
        {
            Buffer.BlockCopy(source, sourceOffset, target, targetOffset, count);
        }
    }

    internal static class ErrorDetails
    {
        internal static string Describe(Exception e)
        {
            return e.ToString();
        }
    }

    internal static class ErrorLog
    {
        internal static void Write(string text)
        {
            System.Diagnostics.Trace.WriteLine(text);
        }
    }
}
