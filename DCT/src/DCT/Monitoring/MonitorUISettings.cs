/*
 * Holds the monitor view's display and sampling settings (step options, colors, sample interval
 * and a shared Y range), and the constructor gives each one a default.
 */
using GalbeVan;
using System.Windows.Media;

namespace DCT.Monitoring
{
	/// <summary>
	/// Settings for UI etc.
	/// </summary>
	public class MonitorUISettings
	{
		public enum StepTypes
		{
			None = 0,
			Manual = 1,
			Pulse = 2
		}

		public StepTypes StepType { get; set; }
		public Item StepItem { get; set; }
		public long StepValue { get; set; }
		public long StepInterval { get; set; }
		public bool TimeFromZero { get; set; }

		public Color BackgroundColor { get; set; }
		public Color GridLinesColor { get; set; }
		public Color ColorSeparators { get; set; }

		public int SampleInterval { get; set; }
		public double CommonYMin { get; set; }
		public double CommonYMax { get; set; }

		public MonitorUISettings()
		{
			// Stepping starts switched off with no step item, so StepValue 1 and StepInterval 500
			// are only defaults until a caller sets them.
			StepType = StepTypes.None;
			StepItem = null;
			StepValue = 1;
			StepInterval = 500;
			TimeFromZero = false;

			BackgroundColor = Colors.White;
			GridLinesColor = Colors.DarkGray;
			ColorSeparators = Colors.DarkGray;

			SampleInterval = 500;

			// The shared Y axis starts at a range centered on zero, from -50 to 50.
			CommonYMin = -50.0;
			CommonYMax = 50.0;
		}
		

	} // class MonitorUISettings

} // namespace DCT.Monitoring
