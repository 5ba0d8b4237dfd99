using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Monitor {
  /// <summary>
  /// Static map from name to index; it is never initialised here and stays null until assigned.
  /// </summary>
  class LookupTables {
    internal static Dictionary<String, int> indexByName;
  }
  /// <summary>
  /// How vertical rulers follow a change of the time axis range.
  /// </summary>
  public enum RulerOrientation {
    Value,
    Percent
  }
  /// <summary>
  /// The four rulers of a chart: Left and Right are vertical lines placed on the time axis, Top
  /// and Bottom (also called Upper and Lower) are horizontal lines placed in pixels from the top
  /// of the plot.
  /// </summary>
  public enum RulerType {
    None,
    Left,
    Right,
    Top,
    Bottom,
    Upper = Top,
    Lower = Bottom
  }
  public delegate void SplitterMovedHandler(AxisSplitter splitter);
  internal delegate void ScrollbarUpdateHandler();
  internal delegate void AxisValuesChangedHandler(double min, double max);
  public delegate void LineAxisValuesChangedHandler(Line changedLine, double min, double max);
  public delegate void RulerPositionChangedHandler(Ruler changedRuler);
  public delegate void PositionChangedHandler(double position);
}
