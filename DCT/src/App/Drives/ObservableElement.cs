namespace App.Drives {
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.ComponentModel;
  using System.Linq;
  using GalbeVan;

  /// <summary>
  /// Base for observable wrappers around an Element; subclasses raise change notifications through
  /// the protected OnPropertyChanged overloads.
  /// </summary>
  public abstract class ObservableElement : INotifyPropertyChanged {
    private bool isSelected;

    protected ObservableElement(Element element) { Element = element; }
    public Element Element { get; private set; }
    /// <summary>
    /// With no Element, sorting falls back to a SortKey built from a pooled resource string.
    /// </summary>
    public SortKey SortingIndex { get { return Element == null ? new SortKey(StringPool.GetResourceString(0x4C7)) : Element.SortingIndex; } }
    public abstract String VariableText { get; }
    public bool IsGroup { get { return Element is ItemGroup; } }
    /// <summary>
    /// Notifies on every assignment, even when the new value equals the old one.
    /// </summary>
    public bool IsSelected { get { return isSelected; } set { isSelected = value; OnPropertyChanged(StringPool.GetResourceString(0xF6B9)); } }
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(PropertyChangedEventArgs args) { if (PropertyChanged != null) PropertyChanged(this, args); }
    protected void OnPropertyChanged(String propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
  }

  public class GroupNode : ObservableElement {
    private readonly ItemGroup group;
    private readonly DisplayOptions options;

    public GroupNode(ItemGroup group, DisplayOptions options)
      : base(group) {
      this.group = group;
      this.options = options;
      // Each change the group reports raises two property notifications through
      // OnGroupChildrenChanged, so bound views re-read the derived values.
      this.group.cc2b8f4965fbf3d2986887f051bd24f4b += OnGroupChildrenChanged;
    }

    private void OnGroupChildrenChanged(ItemGroup sender, Element child) {
      OnPropertyChanged(StringPool.GetResourceString(0xF6CE));
      OnPropertyChanged(StringPool.GetResourceString(0xF6E1));
    }
    /// <summary>
    /// With options, the result depends on ShowParameters and ShowValues; without options, the
    /// parameterless overload decides.
    /// </summary>
    private bool HasVisibleChildren { get { return options != null ? group.c6fa6b5414d45f2759f7eda103b266f4e(options.ShowParameters, options.ShowValues) : group.c6fa6b5414d45f2759f7eda103b266f4e(); } }
    public override String VariableText { get { return group == null ? String.Empty : group.UIName; } }
    /// <summary>
    /// Recomputed on each read by counting the children that IsCountedItem accepts.
    /// </summary>
    public int ItemCount { get { return ((Element)group).Children.Count(IsCountedItem); } }

    public bool IsVisible { get { return HasVisibleChildren; } set {} }

    /// <summary>
    /// The &amp;&amp; binds before the ||, so a visible Item counts, and when the config code reads
    /// nonzero every child counts.
    /// </summary>
    private static bool IsCountedItem(Element element) { return element.Visible && element is Item || ConstantPool.ReadConfigCode(0x3E60) != 0; }
  }
}
