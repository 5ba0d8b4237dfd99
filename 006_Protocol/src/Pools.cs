using System;
using System.IO;
using System.Resources;

namespace Protocol
{
    /// <summary>
    /// The numbers of this library's packed table. The table is not in this assembly, so every
    /// read throws MissingManifestResourceException.
    /// </summary>
    internal static class PackedDataReader
    {
        internal static int ReadInt32(int position)
        {
            throw new MissingManifestResourceException("The packed table of Protocol is not available (value " + position + ").");
        }

        internal static double ReadDouble(int position)
        {
            throw new MissingManifestResourceException("The packed table of Protocol is not available (value " + position + ").");
        }
    }

    /// <summary>
    /// The strings of this library's packed table; not available, as PackedDataReader.
    /// </summary>
    internal static class PackedStringTable
    {
        internal static string ReadString(int position)
        {
            throw new MissingManifestResourceException("The packed strings of Protocol are not available (string " + position + ").");
        }
    }

    internal static class InstanceHolder06
    {
        internal static void Invoke(Array source, Array target, int length)
        {
            Array.Copy(source, target, length);
        }
    }

    internal static class InstanceHolder07
    {
        internal static string Invoke(string first, string second)
        {
            return string.Concat(first, second);
        }
    }

    internal static class InstanceHolder20
    {
        internal static FileStream Invoke(string path, FileMode mode)
        {
            return new FileStream(path, mode);
        }
    }

    internal static class InstanceHolder28
    {
        internal static Exception Invoke(string message)
        {
            return new Exception(message);
        }
    }

    internal static class InstanceHolder59
    {
        internal static void Invoke(Array array, int index, int length)
        {
            Array.Clear(array, index, length);
        }
    }

    internal static class InstanceHolder63
    {
        internal static void Invoke(Array source, long sourceIndex, Array target, long targetIndex, long length)
        {
            Array.Copy(source, sourceIndex, target, targetIndex, length);
        }
    }

    internal static class Marker10
    {
        internal static int Call(Stream stream)
        {
            return stream.ReadByte();
        }
    }

    internal static class SharedHolder19
    {
        internal static long Call(Stream stream)
        {
            return stream.Length;
        }
    }

    internal static class SharedHolder23
    {
        internal static void Call(Stream stream, byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }
    }

    internal static class SharedHolder43
    {
        internal static string Call(Exception e)
        {
            return e.Message;
        }
    }

    internal static class SharedHolder61
    {
        internal static void Call(Stream stream)
        {
            stream.Close();
        }
    }
}
