using System.Collections.Generic;
using System.Windows;

namespace Charting {
  /// <summary>
  /// Holds one range per vertical axis and per time axis; both maps start empty.
  /// </summary>
  class RulerSet {
    public RulerSet() {
      Verticals = new Dictionary<VerticalAxis, AxisRange>();
      Horizontals = new Dictionary<TimeAxisControl, AxisRange>();
    }

    Dictionary<VerticalAxis, AxisRange> verticals;
    public Dictionary<VerticalAxis, AxisRange> Verticals {
      get {
        return verticals;
      }
      set {
        verticals = value;
      }
    }

    Dictionary<TimeAxisControl, AxisRange> horizontals;
    public Dictionary<TimeAxisControl, AxisRange> Horizontals {
      get {
        return horizontals;
      }
      set {
        horizontals = value;
      }
    }
  }
}
