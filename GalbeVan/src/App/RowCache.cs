/*
 * Stores DataRows under a 64-bit key built from a value ID, node ID and sub-index, and prints
 * counts of the distinct IDs and tables it has seen. SetRow fills the Hashtable, and PrintSummary
 * decodes the keys again to group and count them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;

namespace App
{
    /// <summary>
    /// A small helper class to print the list of already "read" parameters
    /// </summary>
    public class RowCache
    {
        /// <summary>
        /// Keys pack valueID into bits 48–63, nodeID into bits 32–47 and subIndex into bits 0–15,
        /// leaving bits 16–31 zero. For example, valueID 1, nodeID 2 and subIndex 3 give
        /// 0x0001000200000003.
        /// </summary>
        private Hashtable listOfRows = new Hashtable();

        public void SetRow(ushort valueID, ushort nodeID, ushort subIndex, DataRow row)
        {
            // Hashtable.Add throws on an existing key, so any earlier row for the same triple is
            // removed first and the newest row wins.
            if (this.listOfRows.ContainsKey(((ulong)valueID << 48) + ((ulong)nodeID << 32) + subIndex))
                this.listOfRows.Remove((((ulong)valueID << 48) + ((ulong)nodeID << 32) + subIndex));
            this.listOfRows.Add(((ulong)valueID << 48) + ((ulong)nodeID << 32) + subIndex, row);
        }

        public DataRow FindRow(ushort valueID, ushort nodeID, ushort subIndex)
        {
            return null;
        }


        public void PrintSummary()
        {
            List<ushort> distRowID = new List<ushort>();
            List<uint> distTableID = new List<uint>();
            ushort NumberOfTables = 0;
            ushort NumberOfFields = 0;
            List<DataTable> tableList = new List<DataTable>();
            
            foreach (ulong key in this.listOfRows.Keys)
            {
                // This counts every stored key, so it ends up as the number of rows held, not the
                // number of tables.
                NumberOfTables += 1;
                
                ushort v = (ushort)(key >> 48);
               
                // Shifting by 32 and casting to uint keeps both valueID and nodeID. In the example
                // key the result is 0x00010002, so each distinct value/node pair counts once.
                uint n = (uint)(key >> 32);
                ushort i = (ushort)(key);
                if (!distRowID.Contains((ushort)(v)))
                {
                    distRowID.Add((ushort)(v));
                }
                if (!distTableID.Contains((uint)(n)))
                {
                    // Only the first row seen for each value/node pair adds its table. Enumeration
                    // order of a Hashtable is not defined, so which row that is can vary.
                    tableList.Add(((DataRow)this.listOfRows[key]).Table);
                    distTableID.Add((uint)(n));
                    Console.WriteLine("current parameter : " + (ushort)(v) + " sub " + (ushort)(i));
                }
            }
            foreach (DataTable dtTbl in tableList)
            {
                // Columns are summed per collected entry, so a DataTable reached through several
                // pairs adds its columns each time.
                foreach (DataColumn dc in dtTbl.Columns)
                {
                    NumberOfFields += 1;
                }
            }
            // The leading carriage return rewrites the current console line. The "rows" figure is
            // the count of value/node pairs, and the "tables" figure is the count of distinct
            // value IDs.
            Console.Write("\rcurrent parameter " + NumberOfTables + " Found different rows : " + distTableID.Count 
                + " Found different tables : " + distRowID.Count + " different Fields are changed on these tables  " + NumberOfFields );
            
        }
    }
}
