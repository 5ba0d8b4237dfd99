using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;

using CommUtils;

namespace GalbeVan
{
    #region MTR storage
    /// <summary>
    /// Stores MTR rows that flow away from MTR utility.
    /// </summary>
    public class MTRStorage
    {
        #region Fields
        /// <summary>
        /// All MTR rows are stored in the same table (collection).
        /// </summary>
        private Hashtable m_MTRTable = new Hashtable();
        #endregion

        #region Functions
        #region Public
        /// <summary>
        /// Set an MTR row according to following key.
        /// </summary>
        /// <param name="module">Module number.</param>
        /// <param name="table">Table number.</param>
        /// <param name="row">Row number.</param>
        /// <param name="dataRow">DataRow representing wanted MTR row. Can be null.</param>
        public void SetRow(UInt16 module, UInt16 table, UInt16 row, DataRow dataRow)
        {
            // The key packs module into bits 32 and up, table into bits 16-31 and row into bits
            // 0-15, so no two distinct triples collide; for example module 1, table 2, row 3 gives
            // 0x1_0002_0003.
            if (m_MTRTable.ContainsKey((((ulong)module << 32) + ((ulong)table << 16) + row)))
            {
                // Hashtable.Add throws on an existing key, so an existing entry is removed first;
                // the net effect is that a later call replaces the row.
                m_MTRTable.Remove((((ulong)module << 32) + ((ulong)table << 16) + row));
            }
            m_MTRTable.Add((((ulong)module << 32) + ((ulong)table << 16) + row), dataRow);
        }

        /// <summary>
        /// Return an MTR row according to following key.
        /// </summary>
        /// <param name="module">Module number.</param>
        /// <param name="table">Table number.</param>
        /// <param name="row">Row number.</param>
        /// <returns>Wanted MTR row represented in a DataRow.</returns>
        public DataRow GetRow(UInt16 module, UInt16 table, UInt16 row)
        {
            // Returns null when the key was never set, as well as when it was set with a null row.
            return (DataRow)m_MTRTable[(((ulong)module << 32) + ((ulong)table << 16) + row)];
        }
        #endregion

        #region Private


        /// <summary>
        /// Temporary method for debugging.
        /// </summary>
        public void DEBUGCount()
        {
            List<UInt16> modules = new List<UInt16>();
            List<UInt32> tables = new List<UInt32>();
            UInt16 rows = 0;
            UInt16 columns = 0;
            List<DataTable> dataTables = new List<DataTable>();
            foreach (UInt64 key in m_MTRTable.Keys)
            {
                rows++;
                UInt16 mod = (UInt16)(key >> 32);
                // Unlike tabl, this keeps the module bits too, so the same table number under two
                // modules counts as two tables.
                UInt32 table = (UInt32)(key >> 16);
                UInt16 tabl = (UInt16)(key >> 16);
                if (!modules.Contains(mod))
                    modules.Add(mod);
                if (!tables.Contains(table))
                {
                    // This throws if the stored row is null, because SetRow accepts null rows.
                    dataTables.Add((((DataRow)m_MTRTable[key])).Table);
                    tables.Add(table);
                    System.Console.WriteLine("M " + mod + " T " + tabl);
                }
            }
            foreach (DataTable tbl in dataTables)
            {
                foreach (object o in tbl.Columns)
                {
                    columns++;
                }
            }
            System.Console.Write("MTR storage contains " + rows + " rows, " + tables.Count + " tables, " + modules.Count + " modules, " + columns + " table columns.");

        }
        #endregion
        #endregion
    }
    #endregion
}
