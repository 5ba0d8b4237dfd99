/*
 * Builds a list view whose item table base takes its position and four header lines, then adds
 * four column headers and a layout mode, each read as an integer from resources and cast to the
 * base's enums.
 */
using global::System.Collections.Generic;
using global::System.Windows.Controls;
using global::System.Windows;
using global::System.Windows.Documents;
using global::System.Windows.Media;
using global::System.Windows.Input;
using global::System.Windows.Markup;
using global::System.Collections;
using global::System.Data;
using global::System;
using global::System.Runtime.Versioning;
namespace Printing {
    /// <summary>
    ///     An item table that sets up its four columns and its
    ///     layout mode when it is created.
    /// </summary>
    public class ReportListView : ItemTable {
        public ReportListView(int x, int y, string headerLine1, string headerLine2, string headerLine3, string headerLine4) : base(x, y, headerLine1, headerLine2, headerLine3, headerLine4) {
            try {
                // The four columns are added in the order they are read, after the base
                // constructor has set up the table.
                columns.Add((ItemTable.ColumnHeader)ResourceReader.ReadInt(1136));
                columns.Add((ItemTable.ColumnHeader)ResourceReader.ReadInt(1140));
                columns.Add((ItemTable.ColumnHeader)ResourceReader.ReadInt(1144));
                columns.Add((ItemTable.ColumnHeader)ResourceReader.ReadInt(1148));
                // The layout mode is applied only once all four columns exist.
                ApplyLayoutMode((ItemTable.LayoutMode)ResourceReader.ReadInt(1152));
            }
            catch (Exception ex) {
                // Any failure is rethrown as a plain Exception whose message is a pooled prefix
                // plus the original message; the original exception is not passed on as the inner
                // exception.
                throw new Exception(StringPool.GetString(2102) + ex.Message);
            }
        }
    } // class
} // namespace
