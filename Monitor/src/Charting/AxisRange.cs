/*
 * Holds a mutable minimum and maximum for one axis; nothing keeps Min at or below Max.
 */
using System.Windows;
using System.Windows.Controls;

namespace Charting {
  public class AxisRange {
    public AxisRange(double min, double max) {
      Min = min;
      Max = max;
    }
    double min;
    public double Min {
      get {
        return min;
      }
      set {
        min = value;
      }
    }
    double max;
    public double Max {
      get {
        return max;
      }
      set {
        max = value;
      }
    }
  }
}
