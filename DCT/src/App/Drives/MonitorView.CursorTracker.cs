/*
 * Moves focus between text boxes by returning the neighbour of a given box within one of two
 * ordered lists.
 */
using System;
namespace App.Drives
{
  public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector
  {
    internal partial class CursorTracker
    {
      /// <summary>
      /// Looks the target up by reference in primaryTextBoxes first, then in leftTextBoxes, and
      /// returns the next or previous box from the list whose check succeeds; a null target, or
      /// neither check succeeding, yields null.
      /// </summary>
      public global::System.Windows.Controls.TextBox FindTextBox(global::System.Windows.Controls.TextBox target, bool next)
      {
        int d;
        if (target != null)
        {
          d = primaryTextBoxes.FindIndex(box => box == target);
          if (d != ConstantPool.ReadInt32(22243))
          {
            if (next)
            {
              return GetNextTextBox(primaryTextBoxes, d);
            }
            else
            {
              return GetPreviousTextBox(primaryTextBoxes, d);
            }
          }
          d = leftTextBoxes.FindIndex(box => box == target);
          if (d != ConstantPool.ReadInt32(22247))
          {
            if (next)
            {
              return GetNextTextBox(leftTextBoxes, d);
            }
            else
            {
              return GetPreviousTextBox(leftTextBoxes, d);
            }
          }
        }
        return null;
      }
      private global::System.Windows.Controls.TextBox GetPreviousTextBox(global::System.Collections.Generic.List<global::System.Windows.Controls.TextBox> textBoxes, int index)
      {
        // Returns the box at a pooled offset before index only when index lies between a pooled
        // lower bound and the list count; otherwise null.
        if (index > ConstantPool.ReadInt32(22251))
        {
          if (index < textBoxes.Count)
          {
            return textBoxes[index - ConstantPool.ReadInt32(22255)];
          }
        }
        return null;
      }
      private global::System.Windows.Controls.TextBox GetNextTextBox(global::System.Collections.Generic.List<global::System.Windows.Controls.TextBox> textBoxes, int index)
      {
        // Mirrors the backward case: index must be at least a pooled bound and below the count
        // minus a pooled constant before the forward offset is applied.
        if (index >= ConstantPool.ReadInt32(22259))
        {
          if (index < textBoxes.Count - ConstantPool.ReadInt32(22263))
          {
            return textBoxes[index + ConstantPool.ReadInt32(22267)];
          }
        }
        return null;
      }
    }
    public enum ColumnSettings
    {
      Current2,
      Previous,
      Next,
    }
  }
}
