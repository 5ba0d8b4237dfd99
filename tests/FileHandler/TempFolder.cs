using System;
using System.Collections.Generic;
using System.IO;
using VFC.CommInterfaces;

namespace DCT.Tests.FileHandler
{
    /// <summary>
    /// A fresh folder under the temp path, removed on dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fh_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Keeps the formatted errors the archive classes log.
    /// </summary>
    internal sealed class RecordingLog : ILog
    {
        public readonly List<string> Errors = new List<string>();

        public void ErrorWithFormat(string format, params object[] args)
        {
            Errors.Add(string.Format(format, args));
        }
    }
}
