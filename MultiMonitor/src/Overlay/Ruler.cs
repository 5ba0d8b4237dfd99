/*
 * Models one ruler line on an overlay edge (left, right, top or bottom), holding a data value,
 * that value as a fraction of a range, and a drawing offset. UpdateRelativePosition must run
 * before GetRelativePosition to carry a value from one range into another.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Utils.GUI.Common.MVVM;

namespace MultiMonitor.Overlay
{
	public class Ruler : ModelBase
	{
		#region Constructors and Init

		/// <summary>
		/// Top and Bottom rulers are horizontal; Left and Right are vertical.
		/// </summary>
		public Ruler(RulerType type)
		{
			Type = type;
			if (type == RulerType.Bottom || type == RulerType.Top)
			{
				IsHorizontal = true;
			}
			else
			{
				IsHorizontal = false;
			}
		}
		#endregion

		#region Public properties
		public RulerType Type
		{
			get { return _Type; }
			private set { _Type = value; }
		}

		public bool IsHorizontal
		{
			get { return _IsHorizontal; }
			private set { _IsHorizontal = value; }
		}

		public double Position
		{
			get { return _Position; }
			set
			{
				_Position = value;
				NotifyPropertyChanged(() => this.Position);
			}
		}

		public double LinePosition
		{
			get { return _LinePosition; }
			set { _LinePosition = value; }
		}

		double RelativePosition
		{
			get { return _RelativePosition; }
			set { _RelativePosition = value; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Stores Position as a fraction of the range; Position 30 with Min 10, Max 60 gives 20 /
		/// 50 = 0.4. Equal Min and Max divide by zero, giving infinity or NaN.
		/// </summary>
		public void UpdateRelativePosition(double Min, double Max)
		{
			double range = Max - Min;
			double currentValue = Position - Min;
			RelativePosition = currentValue / range;
		}

		/// <summary>
		/// Maps the stored fraction into a new range without changing Position; 0.4 with Min 0, Max
		/// 200 gives 80.
		/// </summary>
		public double GetRelativePosition(double Min, double Max)
		{
			double range = Max - Min;
			double currentValue = range * RelativePosition;
			return currentValue + Min;
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Builds a 5-unit band across the parent's full height or width. Left and Top bands start
		/// 4 units before LinePosition, Right and Bottom bands start 1 unit before it.
		/// </summary>
		public Rect GetOverlayRect(FrameworkElement parent)
		{
			Rect rectToInvalidate = Rect.Empty;
			if (this.Type == RulerType.Left)
			{
				rectToInvalidate = new Rect(LinePosition - 4, 0.0, 5, parent.RenderSize.Height);
			}
			else if (this.Type == RulerType.Right)
			{
				rectToInvalidate = new Rect(LinePosition - 1, 0.0, 5, parent.RenderSize.Height);
			}
			else if (this.Type == RulerType.Top)
			{
				rectToInvalidate = new System.Windows.Rect(0.0, LinePosition - 4, parent.RenderSize.Width, 5);
			}
			else if (this.Type == RulerType.Bottom)
			{
				rectToInvalidate = new Rect(0.0, LinePosition - 1, parent.RenderSize.Width, 5);
			}
			return rectToInvalidate;
		}

		public void HighLight(DrawingContext context, FrameworkElement parent)
		{
			Rect rectToInvalidate = GetOverlayRect(parent);
			// A type matching no edge leaves Rect.Empty, so nothing is drawn.
			if (rectToInvalidate != Rect.Empty)
			{
				SolidColorBrush brush = new SolidColorBrush(Brushes.LightBlue.Color);
				brush.Opacity = 0.5;
				context.DrawRectangle(brush, new Pen(brush, 1), rectToInvalidate);
			}
		} 
		#endregion

		#region Private fields
		double _Position;
		RulerType _Type;
		bool _IsHorizontal;
		double _LinePosition;
		double _RelativePosition;
		#endregion
	}

}
