// Stand-in for a drive: the data logger and the file system of the simulated drive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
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
            CheckTrigger();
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

        /// <summary>1 default settings, 2 stop, 3 start with the current settings, 4 delete files,
        /// 5 reset the logger to the current settings as written, 6 force trigger, 7 lock log file
        /// n, 8 release log file n.</summary>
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
                    if (!m_image.Files.ContainsKey(logger.CurrentSettingsPath))
                    {
                        return EMIResult.NotFound;
                    }
                    logger.Running = true;
                    logger.Triggered = false;
                    logger.TriggerValue = null;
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
                    logger.Triggered = false;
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

        /// <summary>While the logger runs, the trigger of its current settings is checked on the
        /// drive's values: the first trigger entry names the signal (1 variable name, 2
        /// "module:table:row", 3 ID), the constants (5) are the levels, a bit mask (7, "0x..") is
        /// applied to the value first, and a fault ID (6) fires while that fault is active. The
        /// operator is the config's; REAL values are compared times 10000, as DCT writes their
        /// levels. When it holds, the recording is triggered as by command 6.</summary>
        private void CheckTrigger()
        {
            SimDataLogger logger = m_image.DataLogger;
            byte[] file;
            if (!logger.Running || !m_image.Files.TryGetValue(logger.CurrentSettingsPath, out file))
            {
                return;
            }
            Dictionary<string, List<Dictionary<string, string>>> tables = ReadSettingsTables(file);
            List<Dictionary<string, string>> triggers, config;
            if (!tables.TryGetValue("DL_TRIGGERS", out triggers) || !tables.TryGetValue("DL_CONFIG", out config))
            {
                return;
            }
            double? value = null;
            long? mask = null;
            List<double> levels = new List<double>();
            bool fault = false;
            foreach (Dictionary<string, string> trigger in triggers)
            {
                string signal = Cell(trigger, "Signal").Trim();
                double level;
                switch (Cell(trigger, "Category"))
                {
                    case "1":
                    case "2":
                    case "3":
                        if (value == null)
                        {
                            value = SignalValue(Cell(trigger, "Category"), signal);
                        }
                        break;
                    case "5":
                        if (double.TryParse(signal, NumberStyles.Float, CultureInfo.InvariantCulture, out level))
                        {
                            levels.Add(level);
                        }
                        break;
                    case "6":
                        fault |= m_image.ActiveFaults.Any(f => f.Code.ToString(CultureInfo.InvariantCulture) == signal);
                        break;
                    case "7":
                        long bits;
                        if (long.TryParse(signal.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? signal.Substring(2) : signal, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bits))
                        {
                            mask = bits;
                        }
                        break;
                }
            }
            if (value != null && mask != null)
            {
                value = (long)value.Value & mask.Value;
            }
            string op = config.Where(r => Cell(r, "Define") == "Operator").Select(r => Cell(r, "Value")).FirstOrDefault();
            bool fired = fault || (value != null && levels.Count > 0 && Holds(op, value.Value, logger.TriggerValue, levels));
            logger.TriggerValue = value;
            if (fired)
            {
                logger.Triggered = true;
                logger.Running = false;
                SaveLog();
            }
        }

        private static bool Holds(string op, double v, double? previous, List<double> levels)
        {
            double l1 = levels[0], l2 = levels.Count > 1 ? levels[1] : l1;
            switch (op)
            {
                case ">=": return v >= l1;
                case ">": return v > l1;
                case "<=": return v <= l1;
                case "<": return v < l1;
                case "==": return v == l1;
                case "!=": return v != l1;
                case "^=": return previous < l1 && v >= l1;
                case "v=": return previous > l1 && v <= l1;
                case ">x>": return v < l1 && v > l2;
                case "<x<": return v > l1 || v < l2;
            }
            return false;
        }

        /// <summary>The value of a trigger signal as a number; null when the drive has no such signal.</summary>
        private double? SignalValue(string category, string signal)
        {
            int type = 0;
            byte[] bytes = null;
            string[] mtr = signal.Split(':');
            int id, module, table, row;
            bool found = category == "1" ? FindByName(signal, out type, out bytes)
                : category == "2" ? mtr.Length == 3 && int.TryParse(mtr[0], out module) && int.TryParse(mtr[1], out table)
                    && int.TryParse(mtr[2], out row) && m_image.TryGetValue(module, table, row, out type, out bytes)
                : int.TryParse(signal, out id) && m_image.TryGetVariableByID(id, out type, out bytes);
            string text = null;
            double value;
            if (!found || !m_converter.ConvertToType(bytes, type, ref text) || !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return null;
            }
            return type == (int)IECDataTypes.REAL ? value * 10000 : value;
        }

        private bool FindByName(string name, out int type, out byte[] value)
        {
            SimVariable variable = m_image.Variables.Values.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
            type = variable != null ? variable.Type : 0;
            value = variable != null ? variable.Value : null;
            return variable != null;
        }

        private static string Cell(Dictionary<string, string> row, string column)
        {
            string cell;
            return row.TryGetValue(column, out cell) ? cell : string.Empty;
        }

        /// <summary>The tables of a settings file: lines of tab-separated cells, each table
        /// opened by a "\$TABLE", name, attribute line and its column names.</summary>
        private static Dictionary<string, List<Dictionary<string, string>>> ReadSettingsTables(byte[] file)
        {
            Dictionary<string, List<Dictionary<string, string>>> tables = new Dictionary<string, List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> rows = null;
            string[] columns = null;
            foreach (string line in Encoding.UTF8.GetString(file).Split('\n'))
            {
                string[] cells = line.TrimEnd('\r').Split('\t');
                if (cells[0] == "\\$TABLE" && cells.Length > 1)
                {
                    rows = new List<Dictionary<string, string>>();
                    tables[cells[1]] = rows;
                    columns = null;
                }
                else if (rows != null && columns == null)
                {
                    columns = cells;
                }
                else if (rows != null && line.Trim().Length > 0)
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        row[columns[i]] = i < cells.Length ? cells[i] : string.Empty;
                    }
                    rows.Add(row);
                }
            }
            return tables;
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
