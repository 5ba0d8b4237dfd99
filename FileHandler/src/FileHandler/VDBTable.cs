/*
 * Builds an in-memory DataTable from lists of column names and cell values, tagged with a
 * read-only integer attribute. Columns must be added before rows, because each row is checked
 * against the current column count.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace FileHandler
{
    public class VDBTable : System.Data.DataTable
    {
        private int _attribute;

        public VDBTable(string name, int attribute)
        {
            TableName = name;
            _attribute = attribute;
        }
        /// <summary>
        /// Any failure, such as a duplicate column name, is rethrown as a plain Exception with a
        /// load-error prefix, and columns added before it remain.
        /// </summary>
        public void AddColumns(List<string> columnNames)
        {
            try
            {
                foreach (var name in columnNames)
                {
                    var col = Columns.Add(name);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error loading VDB translation file: " + e.Message);
            }
        }

        public void AddRowCells(List<string> cellValues)
        {
            try
            {
                var row = NewRow();
                Rows.Add(row);
                var index = Rows.IndexOf(row);

                // With fewer values than columns the trailing cells stay DBNull, so three columns
                // and values a, b leave the third empty. The row is already in the table if this
                // check fails.
                if (cellValues.Count <= Columns.Count)
                {
                    for (var cell = 0; cell < cellValues.Count; cell = cell + 1)
                    {
                        Rows[index][cell] = cellValues[cell];
                    }
                }
                else
                {
                    throw new Exception("Error correlating number or columns with number of cell values.");
                }

            }
            catch (Exception e)
            {
                throw new Exception("Error loading VDB translation row values: " + e.Message);
            }

        }

        public int Attribute
        {
            get { return _attribute; }
        }
    }
}
