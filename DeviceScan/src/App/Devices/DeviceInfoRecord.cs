/*
 * Holds a device descriptor laid out for interop marshaling, with inline fixed-length arrays for
 * text and payload beside numeric version, size and status fields.
 */
namespace App.Devices
{
    public struct DeviceInfoRecord
    {
        public ushort MajorVersion;
        public ushort MinorVersion;
        /// <summary>
        /// The marshaler stores this array inline as exactly 20 elements, so a longer name does not
        /// fit.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 20)]
        public char[] Name;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
        public char[] Code;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 20)]
        public char[] Description;
        public ushort Flags;
        public ushort Revision;
        public ushort Reserved;
        public byte Kind;
        public byte Status;
        public ushort Width;
        public ushort Height;
        /// <summary>
        /// The payload always marshals as 64 inline bytes.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Payload;
    }
}
