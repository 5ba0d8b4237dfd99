using System;
using System.IO;
using DeviceScan;
using GalbeVan;

namespace DCT.Tests.GalbeVan
{
    /// <summary>
    /// Builds small drive models the way the drive upload builds them: items with one attribute
    /// per table column and a variable attribute that holds the value.
    /// </summary>
    internal static class DriveModelFixture
    {
        internal const string MCode = "MTEST";
        internal const ushort DeviceType = 7;

        /// <summary>
        /// A drive whose target is a known device with parameter passwords.
        /// </summary>
        internal static Drive NewDrive()
        {
            lock (DeviceList.SupportedDevices)
            {
                if (!DeviceList.SupportedDevices.Exists(d => d.MCode == MCode))
                {
                    DeviceList.SupportedDevices.Add(new DeviceIdentification(MCode, DeviceType, 1, "test drive", "Brand", 10, "Micro")
                    {
                        Password = true
                    });
                }
            }
            Drive drive = new Drive(DriveProperties.DriveType.Normal);
            drive.CommunicationSettings.Info = new TargetInfo(10, "Drive 1", "Brand", "Micro", MCode, "S123", 1, DeviceType, 0, 0);
            return drive;
        }

        /// <summary>
        /// A parameter item: ID, name, a variable (IEC type, value), limits, decimals.
        /// </summary>
        internal static Item NewItem(Drive drive, int row, int id, string name, int iecType, string value)
        {
            Item item = new Item(drive, 1, 1, row);
            Add(item, Item.TABLE_COLUMN_NAME_ID, id.ToString());
            Add(item, Item.TABLE_COLUMN_NAME_NAME, name);
            Add(item, Item.TABLE_COLUMN_NAME_LETTER, "P");
            ItemAttribute var = new ItemAttribute(drive, 1, 80, row, Item.TABLE_COLUMN_NAME_VAR);
            var.AddElement(new AttributeValue(drive, 1, 80, row, Item.ATTRIBUTE_NAME_TYPE, iecType.ToString()));
            var.Value = value;
            item.AddElement(var);
            return item;
        }

        internal static ItemAttribute Add(Item item, string name, string value)
        {
            ItemAttribute attribute = new ItemAttribute(item.Drive, item.Module, item.Table, item.Row, name);
            attribute.Value = value;
            item.AddElement(attribute);
            return attribute;
        }
    }

    internal sealed class GalbeVanTempFolder : IDisposable
    {
        public string Path { get; private set; }

        public GalbeVanTempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galbevan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
