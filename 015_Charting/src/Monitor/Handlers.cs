namespace Monitor
{
    public delegate void LineAxisValuesChangedHandler(Line changedLine, double min, double max);
    public delegate void RulerPositionChangedHandler(Ruler changedRuler);
    public delegate void AxisValuesChangedHandler(double min, double max);
    public delegate void PositionChangedHandler(double position);
    public delegate void SplitterMovedHandler(AxisSplitter splitter);
    internal delegate void ScrollbarUpdateHandler();
}
