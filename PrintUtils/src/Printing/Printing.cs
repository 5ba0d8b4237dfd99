/*
 * Two table layouts built on ItemTable: one takes a fixed series of columns read from resources,
 * the other takes columns from caller-supplied names. Each passes its six arguments to the base,
 * adds columns, then applies a layout mode read from resources, and rethrows any failure as a
 * plain Exception prefixed with a pooled string.
 */
using System;
using GalbeVan;
using RendaNia;
using Utils.Core.IO.Monitoring;
using System.Collections.Generic;

namespace Printing {
  public class DefaultColumnListView : ItemTable {
    public DefaultColumnListView(int firstValue, int secondValue, string firstText, string secondText, string thirdText, string fourthText) : base(firstValue, secondValue, firstText, secondText, thirdText, fourthText) {
      try {
        // Columns are appended in call order, so reordering these reads reorders the table.
        columns.Add((ColumnHeader)ResourceReader.ReadInt(1712));

        columns.Add((ColumnHeader)ResourceReader.ReadInt(1716));

        columns.Add((ColumnHeader)ResourceReader.ReadInt(1720));

        columns.Add((ColumnHeader)ResourceReader.ReadInt(1724));

        columns.Add((ColumnHeader)ResourceReader.ReadInt(1728));

        columns.Add((ColumnHeader)ResourceReader.ReadInt(1732));

        columns.Add((ColumnHeader)ResourceReader.ReadInt(1736));

        ApplyLayoutMode((LayoutMode)ResourceReader.ReadInt(1740));
      } catch (Exception e) {
        // Only the original message text is kept; the caught exception is not attached as the
        // inner exception.
        throw new Exception(StringPool.GetString(2424) + e.Message);
      }
    }
  }

  public class ColumnNameListView : ItemTable {
    /// <summary>
    /// Permet de générer ce format car une liste de nom de colonnes envoyée par le client
    /// </summary>
    /// <param name="columnNames">Liste des colonnes</param>
    public ColumnNameListView(List<ColumnName> columnNames, int firstValue, int secondValue, string firstText, string secondText, string thirdText, string fourthText) : base(firstValue, secondValue, firstText, secondText, thirdText, fourthText) {
      try {
        // A null list throws here and is wrapped below; an empty list adds no columns.
        foreach (ColumnName columnName in columnNames) {
          // Parsing goes through the name's text, so a name with no matching ColumnHeader member
          // throws ArgumentException and construction fails.
          ColumnHeader columnEnum = (ColumnHeader)Enum.Parse(typeof(ColumnHeader), columnName.ToString());
          columns.Add(columnEnum);
        }
        ApplyLayoutMode((LayoutMode)ResourceReader.ReadInt(1744));
      } catch (Exception e) {
        throw new Exception(StringPool.GetString(2001) + e.Message);
      }
    }
  }
}
