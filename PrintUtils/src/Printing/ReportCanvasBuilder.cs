using global::System.Collections.Generic;
using global::System.Windows;
using global::System.Windows.Controls;
using global::System.Windows.Documents;
using global::System.Data;
using global::System;
using global::System.Runtime.Versioning;

namespace Printing {
    /// <summary>
    ///     Helper class that builds a report canvas with a header block,
    ///     the layout's content and a coordinate label.
    /// </summary>
    public class ReportCanvasBuilder {
        // Private attributes
        private PrintLayout layout;
        private Canvas canvas;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ReportCanvasBuilder (List<String> columns, int x, int y, string headerLine1, string headerLine2, string headerLine3, string headerLine4) {
            // Build order matters: header, content, then the coordinate label at (x, y), each
            // drawn onto the same canvas.
            Initialize(columns, x, y, headerLine1, headerLine2, headerLine3, headerLine4);
        }

        private void Initialize(List<string> columns, int x, int y, string headerLine1, string headerLine2, string headerLine3, string headerLine4) {
            // The layout mode is read from stored data at offset 1132 rather than passed in by the
            // caller.
            layout = new PrintLayout((PrintLayout.LayoutMode)ResourceReader.ReadInt(1132), columns);
            canvas = new Canvas();
            // The canvas is passed by ref, so the layout may replace the instance that this
            // builder keeps.
            layout.AddHeaderBlock(ref canvas, headerLine1, headerLine2, headerLine3, headerLine4);
            layout.RenderContent(ref canvas);
            layout.AddCoordinateLabel(ref canvas, x, y);
        }
        /// <summary>
        /// Renders the given DataRow onto the canvas and reports
        /// the layout's result for it.
        /// </summary>
        /// <param name="row">A DataRow containing the source data.</param>
        /// <returns>The layout's result for the row</returns>
        public bool ShouldShowRow(DataRow row) {
            // The return value comes directly from the layout. Rendering happens even when it
            // returns false.
            return layout.RenderDataRow(ref canvas, row);
        }

        /// <summary>
        /// Returns the Canvas object built by the helper class.
        /// </summary>
        public Canvas CanvasSurface {
            // Returns the current canvas, which may have been replaced during Initialize or
            // ShouldShowRow.
            get {
                return canvas;
            }
        }
    } // class
} // namespace
