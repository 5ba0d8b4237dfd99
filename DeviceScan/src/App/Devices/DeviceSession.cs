/*
 * Reads device data over a Channel through a Protocol object built on each call, passing the
 * stored protocol version when one is set. TryReadCommand sends one command, trims and sizes the
 * reply, and marshals it into a DeviceInfoRecord with six fields byte-swapped. FindDevice queries
 * the device only for "ITCP", then returns the first matching entry from a caller-supplied
 * identification list. The decode helpers cut text at the first NUL.
 */
using CommInterfaces;
using CommUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace App.Devices
{
	public class DeviceSession
	{
		private Channel channel;
		/// <summary>
		/// When null, Protocol is built from the channel alone; otherwise the version is passed as
		/// well.
		/// </summary>
		private int? protocolVersion;
		public DeviceSession(Channel channel) : this(channel, null)
		{
		}
		public DeviceSession(Channel channel, int? protocolVersion)
		{
			this.channel = channel;
			this.protocolVersion = protocolVersion;
		}
		public bool TryReadStatus(out DeviceInfoRecord info)
		{
			// Delegates with command value 40.
			return TryReadCommand(40, out info);
		}
		public bool TryReadCommand(byte command, out DeviceInfoRecord info)
		{
			// Any exception from building the protocol, reading or marshalling falls through to
			// the default record and false.
			try
			{
				Protocol protocol;
				if (this.protocolVersion.HasValue)
				{
					protocol = new Protocol(this.channel, this.protocolVersion.Value);
				}
				else
				{
					protocol = new Protocol(this.channel);
				}
				List<byte> list = new List<byte>();
				if (protocol.c7b8305355e174a0d250aa06b52b06503(command, out list))
				{
					// Replies of 133 bytes or fewer give false; a 140-byte reply fills a 133-byte
					// buffer from reply bytes 1 to 133.
					if (list.Count > 133)
					{
						// The buffer is seven bytes shorter than the reply, and every index is
						// filled from the reply byte one position later; the first reply byte is
						// not part of the record.
						byte[] array = new byte[-7 + list.Count];
						for (int i = 0; i < array.Length; i++)
						{
							array[i] = list.ElementAt(i + 1);
						}
						info = default(DeviceInfoRecord);
						int recordSize = Marshal.SizeOf(typeof(DeviceInfoRecord));
						byte[] record = new byte[recordSize];
						// Pads with zeros or truncates to exactly the struct size, so the
						// marshalled block never reads past the buffer.
						Array.Copy(array, record, Math.Min(array.Length, recordSize));
						IntPtr ptr = Marshal.AllocHGlobal(recordSize);
						Marshal.Copy(record, 0, ptr, recordSize);
						info = (DeviceInfoRecord)Marshal.PtrToStructure(ptr, typeof(DeviceInfoRecord));
						Marshal.FreeHGlobal(ptr);
						// Each swap reverses the two bytes, so 0x1234 becomes 0x3412; other fields
						// keep their marshalled order.
						info.Flags = this.SwapBytes(info.Flags);
						info.MinorVersion = this.SwapBytes(info.MinorVersion);
						info.Width = this.SwapBytes(info.Width);
						info.MajorVersion = this.SwapBytes(info.MajorVersion);
						info.Revision = this.SwapBytes(info.Revision);
						info.Reserved = this.SwapBytes(info.Reserved);
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			info = default(DeviceInfoRecord);
			return false;
		}
		public bool FindDevice(List<DeviceScan.DeviceIdentification> devices, string protocolName, ushort deviceType, out int address, out string deviceName, out string fullName, out string baseName, out int deviceClass, out int code, out int subCode)
		{
			address = 0;
			deviceName = string.Empty;
			code = 0;
			subCode = 0;
			bool flag = false;
			if (protocolName == "ITCP")
			{
				Protocol protocol;
				if (this.protocolVersion.HasValue)
				{
					protocol = new Protocol(this.channel, this.protocolVersion.Value);
				}
				else
				{
					protocol = new Protocol(this.channel);
				}
				List<DataItem> list = new List<DataItem>();
				List<IECDataTypes> list2 = new List<IECDataTypes>();
				List<byte[]> list3 = new List<byte[]>();
				List<DataItem> list4 = new List<DataItem>();
				list.Add(new DataItem(0, IECDataTypes.ANY_STR, 0));
				list.Add(new DataItem(1, IECDataTypes.UDINT, 0));
				Protocol nameReader = protocol;
				List<string> list5 = new List<string>();
				list5.Add("ReorderFileIndicator");
				list5.Add("Namur_Health");
				// The two named items join the request only if this lookup succeeds; items 0 and 1
				// are always requested.
				if (nameReader.c95a9604ffc4e2cae20a87948da34c8d2(list5, out list4))
				{
					list.AddRange(list4);
				}
				if (protocol.c196cafae0282e20a606e973f00aed21e(list, out list2, out list3))
				{
					// Element 0 is the name and element 1 the address, converted to text by its
					// reported type and then parsed; a failed parse leaves address 0.
					deviceName = this.DecodeBytes(list3.ElementAt(0));
					CommUtils.IECTypeConverter converter = new CommUtils.IECTypeConverter();
					string data = string.Empty;
					converter.ConvertToType(list3.ElementAt(1), (int)list2.ElementAt(1), ref data);
					int.TryParse(data, out address);
					if (list3.Count > 2)
					{
						string data2 = string.Empty;
						converter.ConvertToType(list3.ElementAt(2), (int)list2.ElementAt(2), ref data2);
						int.TryParse(data2, out code);
					}
					if (list3.Count > 3)
					{
						string data3 = string.Empty;
						converter.ConvertToType(list3.ElementAt(3), (int)list2.ElementAt(3), ref data3);
						int.TryParse(data3, out subCode);
						// A nonzero fourth value makes the loop match on code and subcode instead
						// of the address range.
						if (subCode != 0)
						{
							flag = true;
						}
					}
				}
			}
			// The first entry whose protocol name and device type match, and then either code and
			// subcode or the address range, wins.
			foreach (DeviceScan.DeviceIdentification current in devices)
			{
				if (current.c00009e23bae4f737c0217dc1be378073.Equals(protocolName))
				{
					if (current.c27d771601cb705fbfa1eb880d0c3aa80 == deviceType)
					{
						if (flag)
						{
							if (current.ca703b3f5b4389724a56dbb01dbf72508 == code)
							{
								if (current.cacf27fd89ac2d36c8f23bce9345c2946 != subCode)
								{
									continue;
								}
								// The name read from the device takes precedence, and the entry's
								// name is used only when that one is empty.
								if (string.IsNullOrEmpty(deviceName))
								{
									deviceName = current.c107ee9aa9bf6da860cd12cb2056708c8;
								}
								// Joins the two entry strings with "10" between them, so "A" and
								// "B" give "A10B".
								fullName = string.Concat(current.cffb0ba4258b1b081eef059f0b18bd43a, "10", current.cb3f685d0394e0468c52f9bf4d06b9eb3);
								baseName = current.cffb0ba4258b1b081eef059f0b18bd43a;
								deviceClass = current.cae369a59362014d70f9cd3b7ee4e3881;
								flag = true;
								return flag;
							}
						}
						else
						{
							if (current.IsAddressInRange(address))
							{
								if (string.IsNullOrEmpty(deviceName))
								{
									deviceName = current.c107ee9aa9bf6da860cd12cb2056708c8;
								}
								fullName = string.Concat(current.cffb0ba4258b1b081eef059f0b18bd43a, "10", current.cb3f685d0394e0468c52f9bf4d06b9eb3);
								baseName = current.cffb0ba4258b1b081eef059f0b18bd43a;
								deviceClass = current.cae369a59362014d70f9cd3b7ee4e3881;
								flag = true;
								return flag;
							}
						}
					}
				}
			}
			// With no match the name outputs and the class are cleared, including a name read from
			// the device, while address, code and subCode keep their read values.
			deviceName = string.Empty;
			fullName = string.Empty;
			baseName = string.Empty;
			deviceClass = 0;
			return false;
		}
		/// <summary>
		/// BitConverter follows host order, but reversing the two bytes swaps them on any host.
		/// </summary>
		private ushort SwapBytes(ushort value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			return BitConverter.ToUInt16(bytes, 0);
		}
		public string DecodeChars(char[] data)
		{
			string text = new string(data);
			if (text.Contains('\0'))
			{
				return text.Substring(0, text.IndexOf('\0'));
			}
			return text;
		}
		/// <summary>
		/// Decodes as ASCII and cuts at the first NUL, so "AB\0C" gives "AB".
		/// </summary>
		public string DecodeBytes(byte[] data)
		{
			string text = Encoding.ASCII.GetString(data);
			if (text.Contains('\0'))
			{
				return text.Substring(0, text.IndexOf('\0'));
			}
			return text;
		}
	}
}
