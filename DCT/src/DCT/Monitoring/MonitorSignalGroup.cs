using System;
using System.Collections.ObjectModel;
using GalbeVan;

namespace DCT.Monitoring
{
	/// <summary>
	/// The signals of a drive's monitor with their sampling interval and the target they were
	/// chosen for; XML-serialised to keep the last signal list.
	/// </summary>
	[Serializable]
	public class MonitorSignalGroup
	{
		public MonitorSignalGroup()
		{
			MonitorSignals = new ObservableCollection<MonitorSignal>();
			SamplingInterval = 500;
		}

		public MonitorSignalGroup(TargetInfo targetInfo)
			: this()
		{
			TargetInfo = targetInfo;
		}

		public ObservableCollection<MonitorSignal> MonitorSignals { get; set; }

		/// <summary>
		/// Milliseconds between samples.
		/// </summary>
		public int SamplingInterval { get; set; }

		public TargetInfo TargetInfo { get; set; }
	}
}
