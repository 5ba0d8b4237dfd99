/*
 * Keeps axis ranges in two maps, one keyed by vertical axes and one by horizontal axes, each value
 * an AxisRange. The constructor creates both maps empty, and the setters can replace them,
 * including with null.
 */
using System.Collections.Generic;
using System.Windows;
using Monitor;

namespace Charting {
  class RulerSet {
    public RulerSet() {
      Verticals = new Dictionary<VerticalAxis, AxisRange>();
      Horizontals = new Dictionary<HorizontalAxis, AxisRange>();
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

    Dictionary<HorizontalAxis, AxisRange> horizontals;
    public Dictionary<HorizontalAxis, AxisRange> Horizontals {
      get {
        return horizontals;
      }
      set {
        horizontals = value;
      }
    }
  }
}
