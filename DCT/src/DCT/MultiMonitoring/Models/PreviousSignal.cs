/*
 * A serializable snapshot of a channel: its device and name, table position, type, decimals, unit
 * and monitor limits, copied from a ChannelSettings object into plain properties.
 */
using System;

namespace DCT.MultiMonitoring.Models
{
	[Serializable]
	public class PreviousSignal
	{
		/// <summary>
		/// Leaves every property at its default. Serializers such as XmlSerializer need a public
		/// parameterless constructor.
		/// </summary>
		public PreviousSignal()
		{
		}

		/// <summary>
		/// Copies twelve values one to one, with VariableID landing in VariableId. A null variable
		/// throws NullReferenceException.
		/// </summary>
		public PreviousSignal(global::App.Drives.ChannelSettings variable)
		{
			this.DeviceName = variable.Device.DeviceName;
			this.Name = variable.Name;
			this.Decimals = variable.Decimals;
			this.DataType = variable.DataType;
			this.VariableModule = variable.VariableModule;
			this.VariableRow = variable.VariableRow;
			this.VariableTable = variable.VariableTable;
			this.VariableId = variable.VariableID;
			this.MonitorMax = variable.MonitorMax;
			this.MonitorMin = variable.MonitorMin;
			this.Unit = variable.Unit;
			this.Type = variable.Type;
		}

		public string DeviceName { get; set; }

		public string Name { get; set; }

		public string Unit { get; set; }

		public uint VariableModule { get; set; }

		public uint VariableTable { get; set; }

		public uint VariableRow { get; set; }

		public uint VariableId { get; set; }

		public global::Utils.Core.IO.Monitoring.Enums.SignalType Type { get; set; }

		public uint Decimals { get; set; }

		public uint DataType { get; set; }

		public double MonitorMin { get; set; }

		public double MonitorMax { get; set; }
	}
}
