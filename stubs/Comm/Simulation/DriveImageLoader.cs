// Stand-in for a drive: reads the simulated drive's contents from its XML data file
// (SimulatedDrive.xml, embedded in the Stubs assembly, or a file named by the caller).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CommUtils;

namespace DriveSimulation
{
    public partial class DriveImage
    {
        public const string DefaultResourceName = "DriveSimulation.SimulatedDrive.xml";

        /// <summary>The drive described by the data file that comes with the stand-in.</summary>
        public static DriveImage LoadDefault()
        {
            using (Stream stream = typeof(DriveImage).Assembly.GetManifestResourceStream(DefaultResourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Resource " + DefaultResourceName + " is missing.");
                }
                return Load(stream);
            }
        }

        public static DriveImage LoadFile(string path)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return Load(stream);
            }
        }

        public static DriveImage Load(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            DriveImage image = new DriveImage();
            image.Name = Text(root, "name", image.Name);

            XElement id = root.Element("Identification");
            if (id != null)
            {
                SimIdentification ident = image.Identification;
                ident.PropertiesType = (ushort)Number(id, "propertiesType", 0);
                ident.DeviceType = (ushort)Number(id, "deviceType", 0);
                ident.SerialNumber = Text(id, "serialNumber", string.Empty);
                ident.TestDate = Text(id, "testDate", string.Empty);
                ident.Code = Text(id, "code", string.Empty);
                ident.CCId = (ushort)Number(id, "ccId", 0);
                ident.VBId = (ushort)Number(id, "vbId", 0);
                ident.VSId = (ushort)Number(id, "vsId", 0);
                ident.VBRev = (byte)Number(id, "vbRev", 0);
                ident.VSRev = (byte)Number(id, "vsRev", 0);
                ident.ExtraDataRev = (ushort)Number(id, "extraDataRev", 0);
            }

            foreach (XElement v in root.Elements("Variable"))
            {
                int module = v.Attribute("id") != null ? IDModule : (int)Number(v, "module", 0);
                int table = v.Attribute("id") != null ? (int)Number(v, "id", 0) : (int)Number(v, "table", 0);
                int row = v.Attribute("id") != null ? 0 : (int)Number(v, "row", 0);
                image.AddVariable(module, table, row, Text(v, "name", string.Empty), TypeCode(Text(v, "type", "UINT16")), Text(v, "value", "0"), Text(v, "readOnly", "false") == "true");
            }
            foreach (XElement v in root.Elements("SystemVariable"))
            {
                image.AddVariable(SystemModule, (int)Number(v, "id", 0), 0, Text(v, "name", string.Empty), TypeCode(Text(v, "type", "UINT16")), Text(v, "value", "0"), true);
            }

            foreach (XElement t in root.Elements("Table"))
            {
                SimTable table = new SimTable { Module = (int)Number(t, "module", 0), Table = (int)Number(t, "table", 0) };
                foreach (XElement c in t.Elements("Column"))
                {
                    int type = TypeCode(Text(c, "type", "UINT16"));
                    table.Columns.Add(new SimColumn { Name = Text(c, "name", string.Empty), Type = type, Size = s_converter.GetIECSize(type) });
                }
                foreach (XElement r in t.Elements("Row"))
                {
                    string[] cells = r.Value.Split('|').Select(s => s.Trim()).ToArray();
                    if (cells.Length != table.Columns.Count)
                    {
                        throw new InvalidDataException("Table M" + table.Module + "T" + table.Table + ": a row has " + cells.Length + " cells for " + table.Columns.Count + " columns.");
                    }
                    table.Rows.Add(cells);
                }
                image.Tables[Tuple.Create(table.Module, table.Table)] = table;
            }

            foreach (XElement o in root.Elements("ObjectVersion"))
            {
                image.ObjectVersions[(int)Number(o, "object", 0)] = (int)Number(o, "version", 0);
            }

            XElement faults = root.Element("Faults");
            if (faults != null)
            {
                image.FaultHistoryModule = (int)Number(faults, "historyModule", image.FaultHistoryModule);
                image.FaultHistoryTable = (int)Number(faults, "historyTable", image.FaultHistoryTable);
                foreach (XElement f in faults.Elements())
                {
                    SimFault fault = new SimFault
                    {
                        Code = (byte)Number(f, "code", 0),
                        Class = (byte)Number(f, "class", 0),
                        TypeFlags = (byte)Number(f, "type", 0),
                        Counter = (byte)Number(f, "counter", 1),
                        Text = Text(f, "text", string.Empty),
                        Time = DateTime.ParseExact(Text(f, "time", "2026-01-01T00:00:00"), "s", CultureInfo.InvariantCulture),
                        SpecialCode = (ushort)Number(f, "specialCode", 0),
                        Subcode = (ushort)Number(f, "subcode", 0),
                        DeviceNumber = (byte)Number(f, "device", 0)
                    };
                    if (f.Name.LocalName == "Active")
                    {
                        image.ActiveFaults.Add(fault);
                    }
                    else
                    {
                        image.FaultHistory.Add(fault);
                    }
                }
            }

            XElement pd = root.Element("ProcessData");
            if (pd != null)
            {
                image.ProcessData = new uint[(int)Number(pd, "words", 16)];
                image.ProcessData[PDSpeedReference] = (uint)Number(pd, "speedReference", 0);
            }

            foreach (XElement m in root.Elements("Memory"))
            {
                byte[] memory = image.MemoryOf((byte)Number(m, "type", 0));
                byte[] content = Hex(m.Value);
                Array.Copy(content, 0, memory, (int)Number(m, "address", 0), content.Length);
            }

            XElement dl = root.Element("DataLogger");
            if (dl != null)
            {
                SimDataLogger logger = image.DataLogger;
                logger.Version = (byte)Number(dl, "version", logger.Version);
                logger.Revision = (byte)Number(dl, "revision", logger.Revision);
                logger.Directory = Text(dl, "directory", logger.Directory);
                logger.CurrentSettingsPath = Text(dl, "currentSettings", logger.CurrentSettingsPath);
                logger.UserSettingsPath = Text(dl, "userSettings", logger.UserSettingsPath);
                logger.DefaultSettingsPath = Text(dl, "defaultSettings", logger.DefaultSettingsPath);
                logger.LogTemplatePath = Text(dl, "logTemplate", logger.LogTemplatePath);
                logger.MetadataTemplatePath = Text(dl, "metadataTemplate", logger.MetadataTemplatePath);
                logger.MaxFiles = (byte)Number(dl, "maxFiles", logger.MaxFiles);
                logger.Interval = (uint)Number(dl, "interval", logger.Interval);
                logger.Multiple = (uint)Number(dl, "multiple", logger.Multiple);
                foreach (XElement s in dl.Elements("Signal"))
                {
                    logger.Signals.Add(new SimDataLoggerSignal { Index = (byte)Number(s, "index", 0), Module = (int)Number(s, "module", 0), Table = (int)Number(s, "table", 0), Row = (int)Number(s, "row", 0) });
                }
            }

            XElement micro = root.Element("MicroImage");
            if (micro != null)
            {
                MicroImageLayout layout = new MicroImageLayout
                {
                    FlashHeaderAddress = (uint)Number(micro, "flashHeaderAddress", 0x0100),
                    TableListAddress = (uint)Number(micro, "tableListAddress", 0x0300),
                    ModuleListAddress = (uint)Number(micro, "moduleListAddress", 0x0040),
                    TablesAddress = (uint)Number(micro, "tablesAddress", 0x0400),
                    HeaderVersion = (ushort)Number(micro, "headerVersion", 5)
                };
                foreach (XElement v in micro.Elements("Vbn"))
                {
                    layout.Tables.Add(new MicroVbn { ID = (byte)Number(v, "id", 0), Module = (int)Number(v, "module", 0), Table = (int)Number(v, "table", 0) });
                }
                layout.Build(image);
                image.MicroLayout = layout;
            }

            foreach (XElement f in root.Elements("File"))
            {
                image.Files[Text(f, "path", string.Empty)] = f.Attribute("text") != null
                    ? System.Text.Encoding.UTF8.GetBytes(Text(f, "text", string.Empty))
                    : Hex(f.Value);
            }
            image.UpdateProcess();
            return image;
        }

        public SimVariable AddVariable(int module, int table, int row, string name, int type, string value, bool readOnly)
        {
            byte[] bytes = null;
            if (!s_converter.ConvertToType(value, type, ref bytes))
            {
                throw new InvalidDataException("Variable " + module + "," + table + "," + row + ": '" + value + "' is no " + s_converter.IecToString(type) + ".");
            }
            SimVariable variable = new SimVariable { Module = module, Table = table, Row = row, Name = name, Type = type, Value = bytes, ReadOnly = readOnly };
            Variables[Key(module, table, row)] = variable;
            return variable;
        }

        private static int TypeCode(string text)
        {
            short code = s_converter.IecToShort(text);
            if (code <= 0)
            {
                throw new InvalidDataException("Unknown type '" + text + "'.");
            }
            return code;
        }

        private static string Text(XElement e, string name, string fallback)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? fallback : a.Value;
        }

        private static long Number(XElement e, string name, long fallback)
        {
            XAttribute a = e.Attribute(name);
            if (a == null)
            {
                return fallback;
            }
            string s = a.Value.Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : long.Parse(s, CultureInfo.InvariantCulture);
        }

        private static byte[] Hex(string text)
        {
            string digits = new string((text ?? string.Empty).Where(Uri.IsHexDigit).ToArray());
            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(digits.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }
    }
}
