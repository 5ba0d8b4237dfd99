using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Charting {
  /// <summary>
  /// Static map from name to index; it is never initialised here and stays null until assigned.
  /// </summary>
  class LookupTables {
    internal static Dictionary<String, int> indexByName;
  }
  public enum RulerOrientation {
    Horizontal,
    Vertical
  }
  /// <summary>
  /// Scale options an axis may use; Linear is the default value.
  /// </summary>
  public enum ScaleMode {
    Linear,
    Logarithmic,
    Reversed,
    Fixed
  }
  public delegate void SplitterMovedHandler(ChartMarker splitter);
  internal delegate void RefreshHandler();
  internal delegate void RangeChangedHandler(double min, double max);
  public delegate void LineRangeChangedHandler(DataSeries changedLine, double min, double max);
  public delegate void RulerChangedHandler(Ruler changedRuler);
  public delegate void PositionChangedHandler(double position);
}
