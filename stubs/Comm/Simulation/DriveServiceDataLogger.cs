// Stand-in for a drive: the data logger and the file system of the simulated drive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommUtils;
using EMI;

namespace DriveSimulation
{
    public partial class DriveService
    {
        private byte m_nextLoggerHandle = 1;

        public const string LogFileName = "logdata";
        public const string LogFileExtension = ".vbn";
        public const string SettingsFileName = "settings";
        public const string SettingsFileExtension = ".vdb";
        public const string MetadataFileName = "metadata";

        private byte DataLogger(EMIService service, WireReader a, WireWriter p)
        {
            SimDataLogger logger = m_image.DataLogger;
            switch (service)
            {
                case EMIService.DataLoggerOpen:
                    {
                        if (a.Byte() != 1)
                        {
                            return EMIResult.NotFound;
                        }
                        byte handle = m_nextLoggerHandle++;
                        logger.OpenHandles.Add(handle);
                        p.Byte(handle);
                        return EMIResult.OK;
                    }
                case EMIService.DataLoggerGetVersion:
                    p.Byte(logger.Version).Byte(logger.Revision);
                    return EMIResult.OK;
            }
            byte h = a.Byte();
            if (!logger.OpenHandles.Contains(h))
            {
                return EMIResult.HandleNotFound;
            }
            switch (service)
            {
                case EMIService.DataLoggerClose:
                    logger.OpenHandles.Remove(h);
                    return EMIResult.OK;
                case EMIService.DataLoggerGetPath:
                    switch (a.Byte())
                    {
                        case 1: p.Text(logger.CurrentSettingsPath); return EMIResult.OK;
                        case 2: p.Text(logger.UserSettingsPath); return EMIResult.OK;
                        case 3: p.Text(logger.SavedFiles == 0 ? logger.Directory : LogPath(logger.LatestFile)); return EMIResult.OK;
                    }
                    return EMIResult.BadRequest;
                case EMIService.DataLoggerGetStatusInfo:
                    return LoggerStatus(a.Byte(), p);
                case EMIService.DataLoggerControl:
                    return LoggerControl(a.Byte(), a.Byte());
            }
            return EMIResult.UnknownService;
        }

        /// <summary>Status word: bit 0 running; bits 1-2 trigger state of buffer 1 (1 waiting, 3
        /// triggered); bits 5-6 buffer 1 state (1 running, 2 frozen).</summary>
        private ushort StatusWord()
        {
            SimDataLogger logger = m_image.DataLogger;
            int status = 0;
            if (logger.Running)
            {
                status |= 0x1;
                status |= (logger.Triggered ? 3 : 1) << 1;
                status |= 1 << 5;
            }
            else if (logger.Triggered)
            {
                status |= 3 << 1;
                status |= 2 << 5;
            }
            return (ushort)status;
        }

        private byte LoggerStatus(int infoType, WireWriter p)
        {
            SimDataLogger logger = m_image.DataLogger;
            switch (infoType)
            {
                case 1:
                    p.UInt16(StatusWord());
                    return EMIResult.OK;
                case 2:
                    {
                        p.UInt16(StatusWord()).Byte(logger.Signals.Count);
                        foreach (SimDataLoggerSignal signal in logger.Signals)
                        {
                            int type;
                            byte[] value;
                            if (!m_image.TryGetValue(signal.Module, signal.Table, signal.Row, out type, out value))
                            {
                                type = (int)IECDataTypes.UINT16;
                                value = new byte[2];
                            }
                            p.Byte(signal.Index).UInt16(type).Bytes(BigEndian(value, type));
                        }
                        return EMIResult.OK;
                    }
                case 3:
                    p.UInt32(logger.Interval).UInt32(logger.Multiple);
                    return EMIResult.OK;
                case 4:
                    p.Byte(logger.SavedFiles).Byte(logger.LatestFile).Byte(logger.MaxFiles);
                    return EMIResult.OK;
                case 5:
                    p.UInt32(0).UInt32(logger.Interval * logger.Multiple);
                    return EMIResult.OK;
            }
            return EMIResult.BadRequest;
        }

        /// <summary>1 default settings, 2 stop, 3 start, 4 delete files, 5 reset settings, 6 force
        /// trigger, 7 lock log file n, 8 release log file n.</summary>
        private byte LoggerControl(int command, int parameter)
        {
            SimDataLogger logger = m_image.DataLogger;
            switch (command)
            {
                case 1:
                    m_image.Files.Remove(logger.UserSettingsPath);
                    CopyFile(logger.DefaultSettingsPath, logger.CurrentSettingsPath);
                    return EMIResult.OK;
                case 2:
                    logger.Running = false;
                    return EMIResult.OK;
                case 3:
                    // Starting takes the user's settings when they were sent.
                    CopyFile(logger.UserSettingsPath, logger.CurrentSettingsPath);
                    if (!m_image.Files.ContainsKey(logger.CurrentSettingsPath))
                    {
                        return EMIResult.NotFound;
                    }
                    logger.Running = true;
                    logger.Triggered = false;
                    return EMIResult.OK;
                case 4:
                    if (logger.Running)
                    {
                        return EMIResult.Busy;
                    }
                    foreach (string path in m_image.Files.Keys.Where(IsLogFile).ToList())
                    {
                        m_image.Files.Remove(path);
                    }
                    logger.SavedFiles = 0;
                    logger.LatestFile = 0;
                    logger.LockedFiles.Clear();
                    return EMIResult.OK;
                case 5:
                    logger.Running = false;
                    m_image.Files.Remove(logger.UserSettingsPath);
                    CopyFile(logger.DefaultSettingsPath, logger.CurrentSettingsPath);
                    return EMIResult.OK;
                case 6:
                    if (!logger.Running)
                    {
                        return EMIResult.Busy;
                    }
                    logger.Triggered = true;
                    logger.Running = false;
                    SaveLog();
                    return EMIResult.OK;
                case 7:
                case 8:
                    if (!m_image.Files.ContainsKey(LogPath(parameter)))
                    {
                        return EMIResult.NotFound;
                    }
                    if (command == 7) logger.LockedFiles.Add(parameter); else logger.LockedFiles.Remove(parameter);
                    return EMIResult.OK;
            }
            return EMIResult.BadRequest;
        }

        /// <summary>A triggered recording becomes the next log file of the ring of MaxFiles files,
        /// with the settings it was recorded with and its metadata beside it.</summary>
        private void SaveLog()
        {
            SimDataLogger logger = m_image.DataLogger;
            int number = logger.LatestFile % logger.MaxFiles + 1;
            byte[] template;
            m_image.Files.TryGetValue(logger.LogTemplatePath, out template);
            m_image.Files[LogPath(number)] = (byte[])(template ?? new byte[0]).Clone();
            CopyFile(logger.CurrentSettingsPath, logger.Directory + SettingsFileName + number + SettingsFileExtension);
            CopyFile(logger.MetadataTemplatePath, logger.Directory + MetadataFileName + number + SettingsFileExtension);
            logger.LatestFile = (byte)number;
            logger.SavedFiles = (byte)Math.Min(logger.MaxFiles, logger.SavedFiles + 1);
        }

        private string LogPath(int number)
        {
            return m_image.DataLogger.Directory + LogFileName + number + LogFileExtension;
        }

        private bool IsLogFile(string path)
        {
            string directory = m_image.DataLogger.Directory;
            return path.StartsWith(directory, StringComparison.OrdinalIgnoreCase)
                && (path.Substring(directory.Length).StartsWith(LogFileName, StringComparison.OrdinalIgnoreCase)
                    || path.Substring(directory.Length).StartsWith(SettingsFileName, StringComparison.OrdinalIgnoreCase)
                    || path.Substring(directory.Length).StartsWith(MetadataFileName, StringComparison.OrdinalIgnoreCase));
        }

        private void CopyFile(string from, string to)
        {
            byte[] content;
            if (m_image.Files.TryGetValue(from, out content))
            {
                m_image.Files[to] = (byte[])content.Clone();
            }
        }

        private byte FileService(EMIService service, WireReader a, WireWriter p)
        {
            string path = a.Text();
            byte[] content;
            switch (service)
            {
                case EMIService.FileRead:
                    {
                        uint offset = a.UInt32();
                        int max = a.UInt16();
                        if (!m_image.Files.TryGetValue(path, out content))
                        {
                            return EMIResult.NotFound;
                        }
                        int length = (int)Math.Max(0, Math.Min(max, content.Length - (long)offset));
                        p.UInt32((uint)content.Length).Block(content.Skip((int)offset).Take(length).ToArray());
                        return EMIResult.OK;
                    }
                case EMIService.FileWrite:
                    {
                        uint offset = a.UInt32();
                        uint total = a.UInt32();
                        byte[] chunk = a.Block();
                        if (!m_image.Files.TryGetValue(path, out content) || offset == 0)
                        {
                            content = new byte[total];
                        }
                        if (content.Length != total || offset + chunk.Length > total)
                        {
                            return EMIResult.BadRequest;
                        }
                        Array.Copy(chunk, 0, content, offset, chunk.Length);
                        m_image.Files[path] = content;
                        return EMIResult.OK;
                    }
                case EMIService.FileDirList:
                    {
                        string directory = path.EndsWith("/") ? path : path + "/";
                        List<string> names = m_image.Files.Keys
                            .Where(k => k.StartsWith(directory, StringComparison.OrdinalIgnoreCase) && k.IndexOf('/', directory.Length) < 0)
                            .Select(k => k.Substring(directory.Length))
                            .OrderBy(k => k, StringComparer.OrdinalIgnoreCase)
                            .ToList();
                        // An entry is the name and, after a tab, the size in bytes: the data
                        // logger cuts each entry after the file extension.
                        p.UInt16(names.Count);
                        foreach (string name in names)
                        {
                            p.Text(name + "\t" + m_image.Files[directory + name].Length);
                        }
                        return EMIResult.OK;
                    }
                case EMIService.FileDelete:
                    {
                        int number;
                        string file = path.Substring(path.LastIndexOf('/') + 1);
                        if (file.StartsWith(LogFileName) && int.TryParse(new string(file.Where(char.IsDigit).ToArray()), out number)
                            && m_image.DataLogger.LockedFiles.Contains(number))
                        {
                            return EMIResult.Busy;
                        }
                        return m_image.Files.Remove(path) ? EMIResult.OK : EMIResult.NotFound;
                    }
            }
            return EMIResult.UnknownService;
        }
    }
}
