using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;
using System.Xml.Serialization;
using CommUtils;
using GalbeVan;

namespace DCT.Monitoring
{
	public delegate void ChangedColorEventHandler(object sender);
	public delegate void ChangedLimitsEventHandler(object sender);
	public delegate void ChangedAutoScaleEventHandler(object sender);
	public delegate void ChangedVisibilityEventHandler(object sender);

	/// <summary>
	/// One drive item shown on the monitor: its address, limits, look, trigger and the last value
	/// read. The settings are XML-serialised with the signal group; the line, drive and sampled
	/// values are not.
	/// </summary>
	[Serializable]
	public class MonitorSignal : INotifyPropertyChanged
	{
		[Serializable]
		public enum ShowValueType
		{
			[XmlEnum("Undefined")]
			Undefined = 0,
			[XmlEnum("Decimal")]
			Decimal = 1,
			[XmlEnum("Hexadecimal")]
			Hexadecimal = 2,
			[XmlEnum("Binary")]
			Binary = 3
		}

		[Serializable]
		public enum TriggerTypes
		{
			[XmlEnum("Undefined")]
			Undefined = 0,
			[XmlEnum("Rising")]
			Rising = 1,
			[XmlEnum("Falling")]
			Falling = 2,
			[XmlEnum("Derivate")]
			Derivate = 3
		}

		private string m_name = string.Empty;
		private string m_symbol = string.Empty;
		private uint m_color = 0xFF000000;
		private double m_min;
		private double m_max;
		private bool m_visible = true;
		private bool m_scale;
		private ShowValueType m_showValue = ShowValueType.Decimal;
		private double? m_value;
		private string m_rulerLeft = string.Empty;
		private string m_rulerRight = string.Empty;
		private double m_rulerTop;
		private double m_rulerBottom;

		public event PropertyChangedEventHandler PropertyChanged;
		public event ChangedColorEventHandler EventColorChange;
		public event ChangedLimitsEventHandler EventLimitsChange;
		public event ChangedAutoScaleEventHandler EventAutoScaleChange;
		public event ChangedVisibilityEventHandler EventVisibilityChange;

		/// <summary>
		/// Used by the XML serializer and the trace loader, which set the members one by one.
		/// </summary>
		public MonitorSignal()
		{
			TriggerType = TriggerTypes.Rising;
		}

		/// <summary>
		/// A signal for a drive item; its limits start at the item's minimum and maximum.
		/// </summary>
		public MonitorSignal(Item item, Monitor.Line line)
			: this()
		{
			clsMtr mtr = item.MTR;
			Module = mtr.m_Module;
			Table = mtr.m_Table;
			Row = mtr.m_Row;
			ID = item.ItemID;
			Name = item.ItemName;
			Unit = item.ItemUnit;
			Type = (int)item.Type;
			SignalType = item.Type.ToString();
			DataType = item.ItemIECType;
			EditableDesimals = (byte)item.EditableDecimals;
			VisibleDesimals = (byte)item.EditableDecimals;
			ParentDrive = item.Drive;

			double limit;
			if (double.TryParse(item.ItemMin, NumberStyles.Float, CultureInfo.CurrentCulture, out limit))
				DefaultMinLimit = limit;
			if (double.TryParse(item.ItemMax, NumberStyles.Float, CultureInfo.CurrentCulture, out limit))
				DefaultMaxLimit = limit;
			m_min = DefaultMinLimit;
			m_max = DefaultMaxLimit;
			MonitorMin = DefaultMinLimit;
			MonitorMax = DefaultMaxLimit;

			Line = line;
		}

		#region Address and description

		public int Module { get; set; }
		public int Table { get; set; }
		public int Row { get; set; }
		public int ID { get; set; }
		public int Type { get; set; }
		public int DataType { get; set; }
		public byte EditableDesimals { get; set; }
		public byte VisibleDesimals { get; set; }
		public string Unit { get; set; }
		public string SignalType { get; set; }

		public string Name
		{
			get { return m_name; }
			set { m_name = value; OnPropertyChanged("Name"); }
		}

		public string Symbol
		{
			get { return m_symbol; }
			set { m_symbol = value; OnPropertyChanged("Symbol"); }
		}

		#endregion

		#region Look and limits

		/// <summary>
		/// The line colour; stored in the XML as ColorArgb.
		/// </summary>
		[XmlIgnore]
		public Color Color
		{
			get { return Color.FromArgb((byte)(m_color >> 24), (byte)(m_color >> 16), (byte)(m_color >> 8), (byte)m_color); }
			set
			{
				ColorArgb = ((uint)value.A << 24) | ((uint)value.R << 16) | ((uint)value.G << 8) | value.B;
				if (EventColorChange != null)
					EventColorChange(this);
			}
		}

		public uint ColorArgb
		{
			get { return m_color; }
			set { m_color = value; OnPropertyChanged("Color"); }
		}

		public double DefaultMinLimit { get; set; }
		public double DefaultMaxLimit { get; set; }

		/// <summary>
		/// Limits of the signal's axis.
		/// </summary>
		public double Min
		{
			get { return m_min; }
			set { m_min = value; OnLimitsChanged("Min"); }
		}

		public double Max
		{
			get { return m_max; }
			set { m_max = value; OnLimitsChanged("Max"); }
		}

		/// <summary>
		/// Axis limits read from a trace file.
		/// </summary>
		public double MonitorMin { get; set; }
		public double MonitorMax { get; set; }

		public bool IsVisible
		{
			get { return m_visible; }
			set
			{
				m_visible = value;
				OnPropertyChanged("IsVisible");
				if (EventVisibilityChange != null)
					EventVisibilityChange(this);
			}
		}

		/// <summary>
		/// Autoscale of the signal's axis.
		/// </summary>
		public bool Scale
		{
			get { return m_scale; }
			set
			{
				m_scale = value;
				OnPropertyChanged("Scale");
				if (EventAutoScaleChange != null)
					EventAutoScaleChange(this);
			}
		}

		public bool AuxiliaryLine { get; set; }
		public double Auxiliary1st { get; set; }
		public double Auxiliary2nd { get; set; }

		public ShowValueType ShowValue
		{
			get { return m_showValue; }
			set { m_showValue = value; OnPropertyChanged("Value"); }
		}

		/// <summary>
		/// Puts the axis limits back to the item's minimum and maximum.
		/// </summary>
		public void ResetLimits()
		{
			m_min = DefaultMinLimit;
			m_max = DefaultMaxLimit;
			OnLimitsChanged("Min");
			OnPropertyChanged("Max");
		}

		/// <summary>
		/// Whether a new value is drawn as a step (the old value repeated at the new time first).
		/// Automatic draws steps for everything but measured values.
		/// </summary>
		public bool IsStepNeeded(DCT.Settings.MonitoringOptions.DrawingStyle style)
		{
			switch (style)
			{
				case DCT.Settings.MonitoringOptions.DrawingStyle.Steps:
				case DCT.Settings.MonitoringOptions.DrawingStyle.CenteredSteps:
					return true;
				case DCT.Settings.MonitoringOptions.DrawingStyle.Automatic:
					return Type != (int)Item.ItemType.MonitorSignal;
				default:
					return false;
			}
		}

		#endregion

		#region Trigger

		public bool TriggerEnabled { get; set; }
		public TriggerTypes TriggerType { get; set; }
		public double TriggerLimit { get; set; }
		/// <summary>
		/// Samples the monitor goes on taking after the trigger fires (milliseconds).
		/// </summary>
		public int TriggerPostSamples { get; set; }
		/// <summary>
		/// Time window of the derivate trigger in milliseconds.
		/// </summary>
		public double TriggerDerivateTime { get; set; }

		/// <summary>
		/// Monitor time and value the derivate trigger measures from; null until the first sample.
		/// </summary>
		[XmlIgnore]
		public double? DerivateTime { get; set; }
		[XmlIgnore]
		public double DerivateValue { get; set; }

		#endregion

		#region Sampled value and rulers

		[XmlIgnore]
		public Monitor.Line Line { get; set; }

		[XmlIgnore]
		public Drive ParentDrive { get; set; }

		/// <summary>
		/// The last value read, scaled by the decimals; null before the first sample.
		/// </summary>
		[XmlIgnore]
		public double? ValueWithoutFormating
		{
			get { return m_value; }
		}

		/// <summary>
		/// The last value as shown in the signal list: decimal with the item's decimals, or the
		/// unscaled integer in hexadecimal or binary.
		/// </summary>
		[XmlIgnore]
		public string Value
		{
			get
			{
				if (m_value == null)
					return string.Empty;
				double value = m_value.Value;
				long raw = (long)Math.Round(value * Math.Pow(10, EditableDesimals));
				switch (ShowValue)
				{
					case ShowValueType.Hexadecimal:
						return "0x" + raw.ToString("X");
					case ShowValueType.Binary:
						return Convert.ToString(raw, 2);
					default:
						return value.ToString("F" + EditableDesimals);
				}
			}
		}

		public void SetCurrentValue(double value)
		{
			m_value = value;
			OnPropertyChanged("Value");
		}

		/// <summary>
		/// The signal's value at the left and right rulers, their difference, and the values at
		/// the top and bottom rulers and theirs.
		/// </summary>
		[XmlIgnore]
		public string RulerLeft
		{
			get { return m_rulerLeft; }
			set { m_rulerLeft = value; OnPropertyChanged("RulerLeft"); OnPropertyChanged("RulerDelta"); }
		}

		[XmlIgnore]
		public string RulerRight
		{
			get { return m_rulerRight; }
			set { m_rulerRight = value; OnPropertyChanged("RulerRight"); OnPropertyChanged("RulerDelta"); }
		}

		[XmlIgnore]
		public string RulerDelta
		{
			get
			{
				double left, right;
				if (double.TryParse(m_rulerLeft, out left) && double.TryParse(m_rulerRight, out right))
					return (right - left).ToString();
				return string.Empty;
			}
		}

		[XmlIgnore]
		public double RulerTop
		{
			get { return m_rulerTop; }
			set { m_rulerTop = value; OnPropertyChanged("RulerTop"); OnPropertyChanged("RulerDeltaY"); }
		}

		[XmlIgnore]
		public double RulerBottom
		{
			get { return m_rulerBottom; }
			set { m_rulerBottom = value; OnPropertyChanged("RulerBottom"); OnPropertyChanged("RulerDeltaY"); }
		}

		[XmlIgnore]
		public double RulerDeltaY
		{
			get { return m_rulerTop - m_rulerBottom; }
		}

		#endregion

		private void OnLimitsChanged(string propertyName)
		{
			OnPropertyChanged(propertyName);
			if (EventLimitsChange != null)
				EventLimitsChange(this);
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
