/*
 * Draws and drives a WPF chart overlay: rulers, a rubber-band zoom rectangle, grid and sample
 * lines, splitters, notes and series labels, all painted over the element that the chart view
 * supplies. Mouse handlers move it between interaction modes: press starts a ruler drag or a
 * lasso, move updates the ruler position or lasso corner, and release applies the lasso zoom to
 * the owning Monitor's axes. Render reads the same Monitor state (axes, rulers, notes, lines) on
 * each repaint and converts axis units to pixels with the linear map pixel = (value - RangeStart)
 * / (range / width). Most numbers, including mode values, pen widths and offsets, come from
 * ResourceReader and StringTable rather than literals, so behaviour depends on those tables.
 */
namespace Charting {
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Collections.Generic;
    using System.Globalization;

    internal class RulerCanvas {
        /// <summary>
        /// Mode values from ResourceReader are cast to this enum, so the explicit integer values
        /// must stay fixed for those casts to land on the intended members.
        /// </summary>
        internal enum InteractionMode : int {
            None = 0,
            Pan = 1,
            Lasso = 2,
            Drag = 3,
            Zoom = 4
        }

        /// <summary>
        /// StringTable index of the text placed between the second ruler's label and its
        /// delta/frequency readout in Render.
        /// </summary>
        private const int DeltaSeparatorIndex = 20;

        /// <summary>
        /// Source of all chart state used here: axes, rulers keyed by ScaleMode, notes, lines and
        /// sample values; also receives snapshots before zooms.
        /// </summary>
        private Monitor.Monitor monitor;

        /// <summary>
        /// Its brush is replaced on every Render from monitor.GridLineColor, so only its width and
        /// dash style persist from construction.
        /// </summary>
        private System.Windows.Media.Pen gridPen;

        /// <summary>
        /// Like gridPen, its brush is rebuilt each Render from monitor.SeparatorColor; used for the
        /// splitter lines.
        /// </summary>
        private System.Windows.Media.Pen separatorPen;

        private System.Windows.Media.SolidColorBrush lassoFillBrush;

        private System.Windows.Media.Pen lassoPen;

        /// <summary>
        /// Used instead of lassoPen while the lasso rectangle is still below the size thresholds in
        /// Render.
        /// </summary>
        private System.Windows.Media.Pen smallLassoPen;

        /// <summary>
        /// Lasso corners in element pixel coordinates; both are reset to the press point on mouse
        /// down, and only lassoEnd follows the mouse.
        /// </summary>
        private System.Windows.Point lassoStart;

        private System.Windows.Point lassoEnd;

        private System.Windows.Media.Typeface typeface;

        private System.Windows.Media.Pen rulerPen;

        /// <summary>
        /// Ruler currently being moved; set on mouse down after a hit and cleared on release or
        /// lost capture.
        /// </summary>
        private Ruler draggedRuler;

        private FrameworkElement element;

        /// <summary>
        /// Set by HitTestRuler on every call, so it reflects only the last ruler tested; Render
        /// highlights it ahead of draggedRuler.
        /// </summary>
        private Ruler hoveredRuler;

        private bool verticalRulersEnabled;

        private bool horizontalRulersEnabled;

        private RulerCanvas.InteractionMode currentMode;

        private bool lassoToolEnabled;

        private bool lineNumberingEnabled;

        /// <summary>
        /// The element is taken from the chart view before ApplySettings runs, and the mode, lasso
        /// flag and ruler flags are read from ResourceReader before the mouse handlers are
        /// attached, so the first event sees initialised state.
        /// </summary>
        public RulerCanvas(IChartView chartView, Monitor.Monitor owner) {
            this.gridPen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.LightGray, ResourceReader.ReadDouble(1560));
            this.separatorPen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.SandyBrown, ResourceReader.ReadDouble(1568));
            this.lassoFillBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            this.lassoPen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black), ResourceReader.ReadDouble(1576));
            this.smallLassoPen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray), ResourceReader.ReadDouble(1584));
            this.lassoStart = default(System.Windows.Point);
            this.lassoEnd = default(System.Windows.Point);
            this.typeface = new System.Windows.Media.Typeface(StringTable.ReadString(54));
            this.rulerPen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black), ResourceReader.ReadDouble(1592));
            this.element = chartView.AsElement();
            chartView.ApplySettings(this);
            this.monitor = owner;
            this.CurrentMode = (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(1600);
            this.IsLassoToolEnable = (ResourceReader.ReadInt32(1604) != 0);
            // Dash styles are assigned after the pens are built; Render only swaps brushes, so
            // these styles stay for the canvas's lifetime.
            this.lassoPen.DashStyle = System.Windows.Media.DashStyles.DashDot;
            this.smallLassoPen.DashStyle = System.Windows.Media.DashStyles.DashDot;
            this.separatorPen.DashStyle = System.Windows.Media.DashStyles.Dash;
            this.gridPen.DashStyle = System.Windows.Media.DashStyles.Dash;
            this.EnableVerticalRulers = (ResourceReader.ReadInt32(1608) != 0);
            this.EnableHorizontalRulers = (ResourceReader.ReadInt32(1612) != 0);
            // Handlers stay attached to the element for the canvas's lifetime; the element's mouse
            // events are the only input path into this class.
            element.MouseMove += OnMouseMove;
            element.MouseLeftButtonDown += OnMouseLeftButtonDown;
            element.MouseLeftButtonUp += OnMouseLeftButtonUp;
            element.MouseWheel += OnMouseWheel;
            element.LostMouseCapture += OnLostMouseCapture;
        }

        public bool EnableVerticalRulers {
            get {
                return this.verticalRulersEnabled;
            }
            set {
                this.verticalRulersEnabled = value;
            }
        }

        public bool EnableHorizontalRulers {
            get {
                return this.horizontalRulersEnabled;
            }
            set {
                this.horizontalRulersEnabled = value;
            }
        }

        /// <summary>
        /// The setter is private, so the mode only changes through the constructor, SetLassoEnabled
        /// and the mouse handlers.
        /// </summary>
        internal RulerCanvas.InteractionMode CurrentMode {
            get {
                return this.currentMode;
            }
            private set {
                this.currentMode = value;
            }
        }

        internal bool IsLassoToolEnable {
            get {
                return this.lassoToolEnabled;
            }
            private set {
                this.lassoToolEnabled = value;
            }
        }

        internal bool EnabledLineNumbering {
            get {
                return this.lineNumberingEnabled;
            }
            set {
                this.lineNumberingEnabled = value;
            }
        }

        /// <summary>
        /// Besides drawing ruler lines, its Thickness is the margin OnMouseMove uses to keep a
        /// dragged ruler just inside the plot.
        /// </summary>
        public System.Windows.Media.Pen RulerPen {
            get {
                return this.rulerPen;
            }
        }

        /// <summary>
        /// Tests the point against the ruler's bounds in element coordinates; a Rect.Empty bounds
        /// counts as a miss. Both outcomes update hoveredRuler and request a repaint, and each
        /// returns a boolean read from ResourceReader rather than a literal true or false.
        /// </summary>
        protected bool HitTestRuler(Ruler ruler, System.Windows.Point point) {
            System.Windows.Rect bounds = ruler.GetBounds(element);
            if ((bounds != System.Windows.Rect.Empty)) {
                if (bounds.Contains(point)) {
                    hoveredRuler = ruler;
                    element.InvalidateVisual();
                    return (ResourceReader.ReadInt32(616) != 0);
                }
            }
            hoveredRuler = null;
            element.InvalidateVisual();
            return (ResourceReader.ReadInt32(620) != 0);
        }

        /// <summary>
        /// Records the flag and then switches the mode: if the current mode matches either of two
        /// configured modes it moves to one target, otherwise to another. The cursor and visual are
        /// refreshed so the change shows at once.
        /// </summary>
        internal void SetLassoEnabled(bool enabled) {
            this.IsLassoToolEnable = enabled;
            if ((this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(624))
                        || (this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(628))) {
                this.CurrentMode = (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(632);
            }
            else {
                this.CurrentMode = (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(636);
            }
            UpdateCursor();
            element.InvalidateVisual();
        }

        /// <summary>
        /// A cross cursor is shown for two configured modes and an arrow otherwise; OnMouseMove
        /// calls this first and may then override it with a resize cursor over a ruler.
        /// </summary>
        private void UpdateCursor() {
            if ((this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(640))
                        || (this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(644))) {
                element.Cursor = System.Windows.Input.Cursors.Cross;
            }
            else {
                element.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
        }

        /// <summary>
        /// Clears any drag so a capture lost mid-drag or mid-lasso cannot leave a ruler attached to
        /// the mouse. In WPF, ReleaseMouseCapture raises this event as well, so it also runs during
        /// OnMouseLeftButtonUp.
        /// </summary>
        private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e) {
            this.CurrentMode = (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(648);
            draggedRuler = null;
            element.InvalidateVisual();
        }

        /// <summary>
        /// The lasso zoom is evaluated before ReleaseMouseCapture, because releasing capture runs
        /// OnLostMouseCapture, which resets CurrentMode and would make the mode test fail.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if ((this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(652))) {
                // Normalises the two corners so that dragging in any direction gives a rectangle
                // with non-negative width and height.
                System.Windows.Rect selection = new System.Windows.Rect(System.Math.Min(lassoStart.X, lassoEnd.X), System.Math.Min(lassoStart.Y, lassoEnd.Y), System.Math.Abs((lassoStart.X - lassoEnd.X)), System.Math.Abs((lassoStart.Y - lassoEnd.Y)));
                // Selections that are too thin in either dimension are ignored, so a plain click
                // does not zoom.
                if ((selection.Height > ResourceReader.ReadDouble(656))) {
                    if ((selection.Width > ResourceReader.ReadDouble(664))) {
                        // A snapshot is taken before the axes change, so the previous view is kept
                        // in the Monitor.
                        monitor.TakeSnapshot();
                        double xRange = (monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart);
                        double pixelsPerUnit;
                        double startOffset;
                        double width;
                        double yRange;
                        double ratio;
                        double newMaximum;
                        System.Windows.Size size = element.RenderSize;
                        // Example: width 800 px over range 100..300 gives 4 px per unit; a
                        // selection with Left 200 and Width 100 gives startOffset 50 and width 25,
                        // so the new range is 150..175.
                        pixelsPerUnit = (size.Width / xRange);
                        startOffset = (selection.Left / pixelsPerUnit);
                        width = (selection.Width / pixelsPerUnit);
                        monitor.XAxis.RangeStart = (monitor.XAxis.RangeStart + startOffset);
                        // Uses the already updated RangeStart, so this order makes RangeEnd equal
                        // to the new start plus the selected width.
                        monitor.XAxis.RangeEnd = (monitor.XAxis.RangeStart + width);
                        // Each Y axis is zoomed in proportion to the selection's vertical
                        // fractions. With 0..100, height 400, Top 100 and Bottom 300, the ratios
                        // are 0.25 and 0.75, giving Maximum 75 and Minimum 25.
                        foreach (VerticalAxis axis in monitor.YAxises) {
                            yRange = (axis.Maximum - axis.Minimum);
                            ratio = (selection.Top / element.RenderSize.Height);
                            newMaximum = (axis.Maximum - (yRange * ratio));
                            ratio = (selection.Bottom / element.RenderSize.Height);
                            // Minimum is derived from the old Maximum, so it must be set before
                            // Maximum is overwritten by newMaximum.
                            axis.Minimum = (axis.Maximum - (yRange * ratio));
                            axis.Maximum = newMaximum;
                        }
                    }
                }
            }
            // Release runs OnLostMouseCapture, and the mode set just below then overrides the mode
            // that handler wrote.
            element.ReleaseMouseCapture();
            // After any press-drag-release, the mode returns to a lasso-ready value or a plain
            // value, depending on whether the lasso tool is enabled.
            if (IsLassoToolEnable) {
                this.CurrentMode = (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(672);
            }
            else {
                this.CurrentMode = (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(676);
            }
            draggedRuler = null;
            UpdateCursor();
            element.InvalidateVisual();
        }

        /// <summary>
        /// Ruler picking happens only when idle (None) or in one other configured mode; in any
        /// other mode the press only starts a new lasso from this point.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if ((this.CurrentMode == RulerCanvas.InteractionMode.None)
                        || (this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(680))) {
                draggedRuler = null;
                // Each enabled pair of rulers is tested in turn and a later hit overwrites
                // draggedRuler. HitTestRuler also resets hoveredRuler on a miss, so after the
                // sequence it reflects only the last ruler tested.
                if (EnableVerticalRulers) {
                    if (HitTestRuler(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(684)], e.GetPosition(element))) {
                        draggedRuler = monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(688)];
                    }
                    if (HitTestRuler(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(692)], e.GetPosition(element))) {
                        draggedRuler = monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(696)];
                    }
                }
                if (EnableHorizontalRulers) {
                    if (HitTestRuler(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(700)], e.GetPosition(element))) {
                        draggedRuler = monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(704)];
                    }
                    if (HitTestRuler(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(708)], e.GetPosition(element))) {
                        draggedRuler = monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(712)];
                    }
                }
                // A hit starts a drag at once and captures the mouse, so the lasso corners are not
                // reset and later moves go to the ruler.
                if ((this.draggedRuler != null)) {
                    this.CurrentMode = (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(716);
                    element.CaptureMouse();
                    return;
                }
                // With no ruler hit, one configured mode is switched to another before the lasso
                // corners are recorded.
                if ((this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(720))) {
                    this.CurrentMode = (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(724);
                }
            }
            this.lassoStart = e.GetPosition(element);
            this.lassoEnd = e.GetPosition(element);
            // Capture keeps move and release events coming even when the pointer leaves the
            // element during a lasso or drag.
            element.CaptureMouse();
        }

        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            UpdateCursor();
            System.Windows.Point position = e.GetPosition(element);
            // In lasso mode only the moving corner changes and a repaint shows the rubber band;
            // ruler dragging and hover cursors are skipped.
            if ((this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(728))) {
                lassoEnd = position;
                element.InvalidateVisual();
            }
            else {
                if ((this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(732))
                            && (draggedRuler != null)) {
                    double xRange = (monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart);
                    double pixelsPerUnit;
                    double newY;
                    double newX;
                    System.Windows.Size size = element.RenderSize;
                    // Pixels per X unit are needed only for vertical rulers, whose Position is in
                    // axis units; horizontal rulers keep Position in pixels.
                    pixelsPerUnit = (size.Width / xRange);
                    if (draggedRuler.IsHorizontal) {
                        System.Windows.Point point = e.GetPosition(element);
                        newY = point.Y;
                        // The Y position is clamped so the line stays on screen: below the bottom
                        // edge it stops one pen width above the edge, and near the top it snaps to
                        // one pen width.
                        if ((newY > (element.RenderSize.Height - rulerPen.Thickness))) {
                            newY = (element.RenderSize.Height - rulerPen.Thickness);
                        }
                        else {
                            if ((newY < (ResourceReader.ReadDouble(736) + (ResourceReader.ReadDouble(744) * rulerPen.Thickness)))) {
                                newY = rulerPen.Thickness;
                            }
                        }
                        draggedRuler.Position = newY;
                        // Drags the paired horizontal ruler along when this one crosses it, so the
                        // two rulers never swap order.
                        if (((int)this.draggedRuler.Type == ResourceReader.ReadInt32(752))) {
                            if ((this.draggedRuler.Position > monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(756)].Position)) {
                                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(760)].Position = draggedRuler.Position;
                            }
                        }
                        else {
                            if ((this.draggedRuler.Position < monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(764)].Position)) {
                                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(768)].Position = draggedRuler.Position;
                            }
                        }
                    }
                    else {
                        // Converts the pointer to axis units, for example x 400 at 4 px per unit
                        // over start 100 gives 200. Outside the range it is pulled back one pen
                        // width inside, for example x 820 gives 305, which becomes 300 minus
                        // thickness/4.
                        newX = (e.GetPosition(element).X / pixelsPerUnit);
                        newX = (newX + monitor.XAxis.RangeStart);
                        if ((newX > monitor.XAxis.RangeEnd)) {
                            newX = (monitor.XAxis.RangeEnd - (rulerPen.Thickness / pixelsPerUnit));
                        }
                        else {
                            if ((newX < monitor.XAxis.RangeStart)) {
                                newX = (monitor.XAxis.RangeStart + (rulerPen.Thickness / pixelsPerUnit));
                            }
                        }
                        draggedRuler.Position = newX;
                        // SetRange runs after each move, so the ruler always carries the current
                        // visible X range along with its position.
                        draggedRuler.SetRange(monitor.XAxis.RangeStart, monitor.XAxis.RangeEnd);
                        // A type-0 ruler pushes its partner ahead when it moves past it, and the
                        // other type pushes back, so the vertical pair keeps its order; the
                        // partner also gets the current range.
                        if (((int)this.draggedRuler.Type == 0)) {
                            if ((this.draggedRuler.Position > monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(772)].Position)) {
                                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(776)].Position = draggedRuler.Position;
                                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(780)].SetRange(monitor.XAxis.RangeStart, monitor.XAxis.RangeEnd);
                            }
                        }
                        else {
                            if ((this.draggedRuler.Position < monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(784)].Position)) {
                                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(788)].Position = draggedRuler.Position;
                                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(792)].SetRange(monitor.XAxis.RangeStart, monitor.XAxis.RangeEnd);
                            }
                        }
                    }
                    // Listeners are notified on every move step, not only at the end of the drag.
                    monitor.RaiseRulerPositionChanged(draggedRuler);
                    element.InvalidateVisual();
                }
                // Resize cursors override the one UpdateCursor set: west-east over a vertical
                // ruler, north-south over a horizontal one. The horizontal pair is tested only
                // when neither vertical ruler is hit.
                if (EnableVerticalRulers
                            && (HitTestRuler(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(796)], position)
                            || HitTestRuler(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(800)], position))) {
                    element.Cursor = System.Windows.Input.Cursors.SizeWE;
                }
                else if (EnableHorizontalRulers) {
                    if ((HitTestRuler(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(804)], position)
                                || HitTestRuler(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(808)], position))) {
                        element.Cursor = System.Windows.Input.Cursors.SizeNS;
                    }
                }
            }
            // Runs in every mode, so after a drag or hover lassoEnd already holds the latest
            // pointer when the next lasso starts.
            this.lassoEnd = position;
        }

        /// <summary>
        /// Paints in a fixed order: grid, sample lines, lasso, rulers and labels, highlight,
        /// splitters, notes and line labels. Later items draw on top, and everything is clipped to
        /// the element size pushed at the start.
        /// </summary>
        public void Render(System.Windows.Media.DrawingContext drawingContext) {
            // New brushes on every call let colour changes on the Monitor show on the next repaint
            // without extra notification.
            this.gridPen.Brush = new System.Windows.Media.SolidColorBrush(monitor.GridLineColor);
            this.separatorPen.Brush = new System.Windows.Media.SolidColorBrush(monitor.SeparatorColor);
            System.Windows.Size size = element.RenderSize;
            drawingContext.PushClip(new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(ResourceReader.ReadDouble(812), ResourceReader.ReadDouble(820), size.Width, size.Height)));
            foreach (double gridLinePosition in monitor.XAxis.GridLinePositions) {
                // Grid positions are used directly as pixel X values, so XAxis must supply them
                // already converted to pixels.
                float gridX = ((float)(gridLinePosition));
                drawingContext.DrawLine(this.gridPen, new System.Windows.Point(gridX, ResourceReader.ReadDouble(828)), new System.Windows.Point(gridX, size.Height));
            }
            // For each series, every selected sample value becomes a dotted horizontal line across
            // the full width, using that series' chart range. Example: 0..100 over 400 px is 0.25
            // units per pixel, so value 25 is drawn at y = 400 - 100 = 300.
            foreach (System.Collections.Generic.KeyValuePair<DataSeries, System.Collections.Generic.List<double>> entry in monitor.lineSamples) {
                int sampleIndex = ResourceReader.ReadInt32(836);
                while ((sampleIndex < entry.Value.Count)) {
                    double sampleValue = entry.Value[sampleIndex];
                    System.Windows.Media.Pen samplePen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(entry.Key.LineColor), ResourceReader.ReadDouble(840));
                    samplePen.DashStyle = System.Windows.Media.DashStyles.Dot;
                    double sampleRange = (entry.Key.Chart.Maximum - entry.Key.Chart.Minimum);
                    double sampleUnitsPerPixel = (sampleRange / size.Height);
                    double sampleOffset = ((sampleValue - entry.Key.Chart.Minimum)
                                / sampleUnitsPerPixel);
                    drawingContext.DrawLine(samplePen, new System.Windows.Point(ResourceReader.ReadDouble(848), (size.Height - sampleOffset)), new System.Windows.Point(size.Width, (size.Height - sampleOffset)));
                    sampleIndex = (sampleIndex + ResourceReader.ReadInt32(856));
                }
            }
            // The lasso is drawn only in the configured lasso mode; the pen changes with size,
            // following the same height-then-width test shape used on mouse up.
            if ((this.CurrentMode == (RulerCanvas.InteractionMode)ResourceReader.ReadInt32(860))) {
                System.Windows.Rect lassoRect = new System.Windows.Rect(System.Math.Min(lassoStart.X, lassoEnd.X), System.Math.Min(lassoStart.Y, lassoEnd.Y), System.Math.Abs((lassoStart.X - lassoEnd.X)), System.Math.Abs((lassoStart.Y - lassoEnd.Y)));
                if ((lassoRect.Height > ResourceReader.ReadDouble(864))) {
                    if ((lassoRect.Width > ResourceReader.ReadDouble(872))) {
                        drawingContext.DrawRectangle(this.lassoFillBrush, this.lassoPen, lassoRect);
                    }
                    else {
                        drawingContext.DrawRectangle(this.lassoFillBrush, this.smallLassoPen, lassoRect);
                    }
                }
                else {
                    drawingContext.DrawRectangle(this.lassoFillBrush, this.smallLassoPen, lassoRect);
                }
            }
            if (EnableVerticalRulers) {
                // Vertical ruler LinePosition is recomputed here from Position, so
                // ComputeRulerValue and other LinePosition readers see values as of the last
                // repaint.
                double rulerXRange = (monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart);
                double rulerUnitsPerPixel = (rulerXRange / size.Width);
                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(880)].LinePosition = ((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(884)].Position - monitor.XAxis.RangeStart) / rulerUnitsPerPixel);
                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(888)].LinePosition = ((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(892)].Position - monitor.XAxis.RangeStart) / rulerUnitsPerPixel);
                // The delta readout is hidden or shown by a default from ResourceReader, and the
                // choice changes when the two rulers fall under different X-axis offsets.
                bool hideDelta = (ResourceReader.ReadInt32(896) != 0);
                if ((monitor.XAxis.GetOffset(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(900)].Position) != monitor.XAxis.GetOffset(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(904)].Position))) {
                    hideDelta = (ResourceReader.ReadInt32(908) != 0);
                }
                // A ruler outside the visible X range is neither drawn nor labelled, though its
                // Position is kept.
                if ((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(912)].Position >= monitor.XAxis.RangeStart)) {
                    if ((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(916)].Position <= monitor.XAxis.RangeEnd)) {
                        drawingContext.DrawLine(rulerPen, new System.Windows.Point(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(920)].LinePosition, ResourceReader.ReadDouble(924)), new System.Windows.Point(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(932)].LinePosition, size.Height));
                        string firstLabel;
                        if ((monitor.XAxis.ShowLabels)) {
                            System.DateTime firstTime = monitor.XAxis.GetTime(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(936)].Position);
                            // With time labels on, the label is the base time for that position
                            // plus Position and the axis offset in seconds; otherwise the raw
                            // position is printed with a StringTable format.
                            System.DateTime firstLabelTime = firstTime.AddSeconds((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(940)].Position + monitor.XAxis.GetOffset(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(944)].Position)));
                            firstLabel = firstLabelTime.ToLongTimeString();
                        }
                        else {
                            firstLabel = monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(948)].Position.ToString(StringTable.ReadString(1));
                        }
                        System.Windows.Media.FormattedText firstText = new System.Windows.Media.FormattedText(firstLabel, System.Globalization.CultureInfo.CurrentCulture, (System.Windows.FlowDirection)ResourceReader.ReadInt32(952), typeface, ResourceReader.ReadDouble(956), System.Windows.Media.Brushes.Black);
                        firstText.TextAlignment = (System.Windows.TextAlignment)ResourceReader.ReadInt32(964);
                        // The first label is aligned with a configured TextAlignment and shifted
                        // left of its line by a fixed amount; the second label is placed to the
                        // right of its line.
                        drawingContext.DrawText(firstText, new System.Windows.Point((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(968)].LinePosition - ResourceReader.ReadDouble(972)), ResourceReader.ReadDouble(980)));
                    }
                }
                if ((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(988)].Position >= monitor.XAxis.RangeStart)) {
                    if ((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(992)].Position <= monitor.XAxis.RangeEnd)) {
                        drawingContext.DrawLine(rulerPen, new System.Windows.Point(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(996)].LinePosition, ResourceReader.ReadDouble(1000)), new System.Windows.Point(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1008)].LinePosition, size.Height));
                        string secondLabel;
                        if ((monitor.XAxis.ShowLabels)) {
                            System.DateTime secondTime = monitor.XAxis.GetTime(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1012)].Position).AddSeconds((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1016)].Position + monitor.XAxis.GetOffset(monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1020)].Position)));
                            secondLabel = secondTime.ToLongTimeString();
                        }
                        else {
                            secondLabel = monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1024)].Position.ToString(StringTable.ReadString(1));
                        }
                        // When shown, the delta between the two rulers is appended to the second
                        // label, together with a frequency derived from it.
                        if ((hideDelta == false)) {
                            TimeAxisControl.TickUnit unit = monitor.XAxis.LabelMode;
                            // One label mode is mapped to another before the delta is scaled; only
                            // the default TickUnit divides the delta by a configured factor.
                            if (((int)unit == ResourceReader.ReadInt32(1028))) {
                                unit = (TimeAxisControl.TickUnit)ResourceReader.ReadInt32(1032);
                            }
                            double delta = (monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1036)].Position - monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1040)].Position);
                            if ((unit == default(TimeAxisControl.TickUnit))) {
                                delta = (delta / ResourceReader.ReadDouble(1044));
                            }
                            double frequency = ResourceReader.ReadDouble(1052);
                            string deltaSuffix = StringTable.ReadString(12);
                            // The frequency is computed only for a delta above a threshold, which
                            // avoids dividing by zero or tiny deltas; below a second threshold the
                            // delta is rescaled and shown with a different suffix.
                            if ((delta > ResourceReader.ReadDouble(1060))) {
                                frequency = (ResourceReader.ReadDouble(1068) / delta);
                                if ((delta < ResourceReader.ReadDouble(1076))) {
                                    delta = (delta * ResourceReader.ReadDouble(1084));
                                    deltaSuffix = StringTable.ReadString(15);
                                }
                            }
                            string rulerLabel = secondLabel;
                            // The label is assembled from StringTable fragments, characters built
                            // from integer codes and formatted numbers, in slots chosen by index
                            // values from ResourceReader.
                            string[] parts = new string[ResourceReader.ReadInt32(1092)];
                            parts[ResourceReader.ReadInt32(1096)] = rulerLabel;
                            parts[ResourceReader.ReadInt32(1100)] = StringTable.ReadString(DeltaSeparatorIndex);
                            parts[ResourceReader.ReadInt32(1104)] = System.Convert.ToChar(ResourceReader.ReadInt32(1108)).ToString();
                            parts[ResourceReader.ReadInt32(1112)] = StringTable.ReadString(27);
                            parts[ResourceReader.ReadInt32(1116)] = frequency.ToString(StringTable.ReadString(1));
                            parts[ResourceReader.ReadInt32(1120)] = StringTable.ReadString(32);
                            parts[ResourceReader.ReadInt32(1124)] = System.Convert.ToChar(ResourceReader.ReadInt32(1128)).ToString();
                            parts[ResourceReader.ReadInt32(1132)] = StringTable.ReadString(27);
                            parts[ResourceReader.ReadInt32(1136)] = delta.ToString((StringTable.ReadString(41) + deltaSuffix));
                            secondLabel = string.Concat(parts);
                        }
                        System.Windows.Media.FormattedText secondText = new System.Windows.Media.FormattedText(secondLabel, System.Globalization.CultureInfo.CurrentCulture, (System.Windows.FlowDirection)ResourceReader.ReadInt32(1140), typeface, ResourceReader.ReadDouble(1144), System.Windows.Media.Brushes.Black);
                        secondText.TextAlignment = (System.Windows.TextAlignment)ResourceReader.ReadInt32(1152);
                        drawingContext.DrawText(secondText, new System.Windows.Point((monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1156)].LinePosition + ResourceReader.ReadDouble(1160)), ResourceReader.ReadDouble(1168)));
                    }
                }
            }
            if (EnableHorizontalRulers) {
                // Horizontal rulers store Position in pixels, so LinePosition is a plain copy and
                // the lines span the full width at that Y.
                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1176)].LinePosition = monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1180)].Position;
                monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1184)].LinePosition = monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1188)].Position;
                drawingContext.DrawLine(rulerPen, new System.Windows.Point(ResourceReader.ReadDouble(1192), monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1200)].Position), new System.Windows.Point(size.Width, monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1204)].Position));
                drawingContext.DrawLine(rulerPen, new System.Windows.Point(ResourceReader.ReadDouble(1208), monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1216)].Position), new System.Windows.Point(size.Width, monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1220)].Position));
            }
            // A hovered ruler is highlighted ahead of a dragged one, so at most one ruler is
            // highlighted per frame.
            if ((hoveredRuler != null)) {
                hoveredRuler.DrawHighlight(drawingContext, element);
            }
            else {
                if ((draggedRuler != null)) {
                    draggedRuler.DrawHighlight(drawingContext, element);
                }
            }
            // Each splitter's X is mapped from axis units to pixels, drawn as a dashed full-height
            // line, and labelled with rotated text. The transform is pushed and popped around each
            // label so the rotation does not reach later drawing.
            for (int splitterIndex = ResourceReader.ReadInt32(1224); (splitterIndex < monitor.XAxis.Splitters.Count); splitterIndex = (splitterIndex + ResourceReader.ReadInt32(1300))) {
                double splitterRange = (monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart);
                double splitterUnitsPerPixel = (splitterRange / size.Width);
                double splitterX = ((monitor.XAxis.Splitters[splitterIndex].Position - monitor.XAxis.RangeStart)
                            / splitterUnitsPerPixel);
                System.Windows.Media.FormattedText splitterText = new System.Windows.Media.FormattedText(monitor.XAxis.Splitters[splitterIndex].Description, System.Globalization.CultureInfo.CurrentCulture, (System.Windows.FlowDirection)ResourceReader.ReadInt32(1228), typeface, ResourceReader.ReadDouble(1232), System.Windows.Media.Brushes.Black);
                splitterText.TextAlignment = (System.Windows.TextAlignment)ResourceReader.ReadInt32(1240);
                System.Windows.Media.RotateTransform rotation = new System.Windows.Media.RotateTransform(ResourceReader.ReadDouble(1244), ResourceReader.ReadDouble(1252), ResourceReader.ReadDouble(1260));
                drawingContext.DrawLine(this.separatorPen, new System.Windows.Point(splitterX, ResourceReader.ReadDouble(1268)), new System.Windows.Point(splitterX, size.Height));
                System.Windows.Media.TransformGroup transform = new System.Windows.Media.TransformGroup();
                transform.Children.Add(rotation);
                transform.Children.Add(new System.Windows.Media.TranslateTransform(splitterX, ResourceReader.ReadDouble(1276)));
                drawingContext.PushTransform(transform);
                drawingContext.DrawText(splitterText, new System.Windows.Point(ResourceReader.ReadDouble(1284), ResourceReader.ReadDouble(1292)));
                drawingContext.Pop();
            }
            // Note X uses the X axis mapping and note Y uses one chosen Y axis. A short leader
            // line ends at the note point, and the text is offset from it; Y is flipped because
            // pixel Y grows downward.
            foreach (Note note in monitor.Notes) {
                System.Windows.Media.FormattedText noteText = new System.Windows.Media.FormattedText(note.NoteText, System.Globalization.CultureInfo.CurrentCulture, (System.Windows.FlowDirection)ResourceReader.ReadInt32(1304), typeface, ResourceReader.ReadDouble(1308), System.Windows.Media.Brushes.Black);
                noteText.TextAlignment = (System.Windows.TextAlignment)ResourceReader.ReadInt32(1316);
                double noteXRange = (monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart);
                double noteXUnitsPerPixel = (noteXRange / size.Width);
                double noteX = ((note.Position.X - monitor.XAxis.RangeStart)
                            / noteXUnitsPerPixel);
                double noteYRange = (monitor.YAxises[ResourceReader.ReadInt32(1320)].Maximum - monitor.YAxises[ResourceReader.ReadInt32(1324)].Minimum);
                double noteYUnitsPerPixel = (noteYRange / size.Height);
                double noteY = ((note.Position.Y - monitor.YAxises[ResourceReader.ReadInt32(1328)].Minimum)
                            / noteYUnitsPerPixel);
                drawingContext.DrawLine(new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, ResourceReader.ReadDouble(1332)), new System.Windows.Point((noteX - ResourceReader.ReadDouble(1340)), (size.Height - noteY - ResourceReader.ReadDouble(1348))), new System.Windows.Point(noteX, (size.Height - noteY)));
                drawingContext.DrawText(noteText, new System.Windows.Point((noteX - ResourceReader.ReadDouble(1356)), (size.Height - noteY - ResourceReader.ReadDouble(1364))));
            }
            // For each visible series, labels are stepped at equal fractions of the visible X
            // range. Each series is shifted sideways by an amount based on its index, so labels of
            // neighbouring series are offset from each other.
            if (EnabledLineNumbering) {
                for (int lineIndex = ResourceReader.ReadInt32(1372); (lineIndex < monitor.Lines.Count); lineIndex = (lineIndex + ResourceReader.ReadInt32(1460))) {
                    DataSeries series = monitor.Lines[lineIndex];
                    if (series.Visible) {
                        double labelOffset = ((lineIndex + ResourceReader.ReadInt32(1376))
                                    * ResourceReader.ReadInt32(1380));
                        double lineXRange = (monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart);
                        double labelStep = (lineXRange / ResourceReader.ReadDouble(1384));
                        // The default label is the line index plus an offset; a PrintSymbol longer
                        // than a configured length replaces it.
                        string label = (lineIndex + ResourceReader.ReadInt32(1392)).ToString();
                        if ((series.PrintSymbol.Length > ResourceReader.ReadInt32(1396))) {
                            label = series.PrintSymbol;
                        }
                        System.Windows.Media.FormattedText labelText = new System.Windows.Media.FormattedText(label, System.Globalization.CultureInfo.CurrentCulture, (System.Windows.FlowDirection)ResourceReader.ReadInt32(1400), typeface, ResourceReader.ReadDouble(1404), System.Windows.Media.Brushes.Black);
                        labelText.TextAlignment = (System.Windows.TextAlignment)ResourceReader.ReadInt32(1412);
                        for (int stepIndex = ResourceReader.ReadInt32(1416); (stepIndex < ResourceReader.ReadInt32(1456)); stepIndex = (stepIndex + ResourceReader.ReadInt32(1452))) {
                            double labelX = (monitor.XAxis.RangeStart
                                        + (stepIndex * labelStep));
                            // Steps outside the series' own X extent are skipped, as are steps
                            // when either extent equals a configured sentinel value, so only
                            // sampled parts of the series get labels.
                            if ((series.SmallestX.Equals(ResourceReader.ReadDouble(1420)) && series.LargestX.Equals(ResourceReader.ReadDouble(1428)))) {
                                continue;
                            }
                            if ((labelX < series.SmallestX)) {
                                continue;
                            }
                            if ((labelX > series.LargestX)) {
                                continue;
                            }
                            if ((series.LargestX == ResourceReader.ReadDouble(1436))) {
                                continue;
                            }
                            if ((series.SmallestX == ResourceReader.ReadDouble(1444))) {
                                continue;
                            }
                            // GetLinePixel supplies the series value at labelX, which is then
                            // mapped through the series chart range to a pixel Y, just like the
                            // sample lines.
                            double labelValue = monitor.GetLinePixel(series, labelX);
                            double lineUnitsPerPixel = (lineXRange / size.Width);
                            double pixelX = ((labelX - monitor.XAxis.RangeStart)
                                        / lineUnitsPerPixel);
                            double lineYRange = (series.Chart.Maximum - series.Chart.Minimum);
                            double lineYUnitsPerPixel = (lineYRange / size.Height);
                            double pixelY = ((labelValue - series.Chart.Minimum)
                                        / lineYUnitsPerPixel);
                            drawingContext.DrawText(labelText, new System.Windows.Point((pixelX + labelOffset), (size.Height - pixelY)));
                        }
                    }
                }
            }
            // Matches the PushClip at the start; every other push in Render is popped inside its
            // own loop, so this leaves the context balanced.
            drawingContext.Pop();
        }

        /// <summary>
        /// Snapshots the view, then fits the axes to the rulers. X is widened around the vertical
        /// pair by a configured multiple of their spacing on each side, and each Y axis is cut to
        /// the band between the horizontal rulers' pixel positions with the same math as the lasso
        /// zoom.
        /// </summary>
        internal void FitAxesToRulers() {
            monitor.TakeSnapshot();
            if (EnableVerticalRulers) {
                // A negative spacing, when the rulers are out of order, would flip the padding;
                // the push logic in OnMouseMove keeps the pair ordered while dragging.
                double rulerSpacing = (monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1464)].Position - monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1468)].Position);
                monitor.XAxis.RangeStart = (monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1472)].Position - (rulerSpacing * ResourceReader.ReadDouble(1476)));
                monitor.XAxis.RangeEnd = (monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1484)].Position + (rulerSpacing * ResourceReader.ReadDouble(1488)));
            }
            if (EnableHorizontalRulers) {
                foreach (VerticalAxis axis in monitor.YAxises) {
                    double yRange = (axis.Maximum - axis.Minimum);
                    // Uses LinePosition, which Render copies from Position, so the result matches
                    // what was last drawn.
                    double ratio = (monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1496)].LinePosition / element.RenderSize.Height);
                    double newMaximum = (axis.Maximum - (yRange * ratio));
                    ratio = (monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1500)].LinePosition / element.RenderSize.Height);
                    axis.Minimum = (axis.Maximum - (yRange * ratio));
                    axis.Maximum = newMaximum;
                }
            }
            element.InvalidateVisual();
        }

        /// <summary>
        /// Converts the ruler's pixel line to a value on the series' chart scale by inverting the
        /// pixel map. Example: Chart 0..50, height 500 and LinePosition 100 give 50 - 50 * 0.2 =
        /// 40.
        /// </summary>
        internal double ComputeRulerValue(Ruler ruler, DataSeries series) {
            double yRange = (series.Chart.Maximum - series.Chart.Minimum);
            double ratio = (ruler.LinePosition / element.RenderSize.Height);
            return (series.Chart.Maximum - (yRange * ratio));
        }

        /// <summary>
        /// Places the two horizontal rulers at configured fractions measured from the top and from
        /// the bottom of the element height, in pixels, then repaints.
        /// </summary>
        internal void ResetHorizontalRulers() {
            monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1504)].Position =
                element.RenderSize.Height * ResourceReader.ReadDouble(1508);
            monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1516)].Position =
                (element.RenderSize.Height - (element.RenderSize.Height * ResourceReader.ReadDouble(1520)));
            element.InvalidateVisual();
        }

        /// <summary>
        /// Places the vertical rulers at configured fractions inside the current X range, one from
        /// each end, and refreshes their stored range so later drags and labels use the same span.
        /// </summary>
        internal void ResetVerticalRulers() {
            monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1528)].Position = (monitor.XAxis.RangeStart
                        + ((monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart)
                        * ResourceReader.ReadDouble(1532)));
            monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1540)].Position = (monitor.XAxis.RangeEnd
                        - ((monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart)
                        * ResourceReader.ReadDouble(1544)));
            monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1552)].SetRange(monitor.XAxis.RangeStart, monitor.XAxis.RangeEnd);
            monitor.Rulers[(ScaleMode)ResourceReader.ReadInt32(1556)].SetRange(monitor.XAxis.RangeStart, monitor.XAxis.RangeEnd);
            element.InvalidateVisual();
        }

        /// <summary>
        /// Resets both pairs, horizontal first; the two resets do not depend on each other, so the
        /// order has no effect on the result.
        /// </summary>
        internal void ResetRulers() {
            ResetHorizontalRulers();
            ResetVerticalRulers();
        }
    }
}
