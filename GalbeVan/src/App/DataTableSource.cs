/*
 * Bundles a DataTable with the table id and module id given to the constructor. No member
 * reassigns any of the three afterwards.
 */
using System.Data;

namespace App
{
    public class DataTableSource
    {
        int tableId;
        int moduleId;
        DataTable dataTable;

        public DataTableSource(int tableId, int moduleId, DataTable dataTable)
        {
            this.tableId = tableId;
            this.moduleId = moduleId;
            this.dataTable = dataTable;
        }

        public DataTable Table
        {
            get { return dataTable; }
        }

        /// <summary>
        /// FirstKey is the table id and SecondKey is the module id.
        /// </summary>
        public int FirstKey
        {
            get { return tableId; }
        }

        public int SecondKey
        {
            get { return moduleId; }
        }
    }
}
