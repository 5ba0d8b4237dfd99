/*
 * Finds a variable table of a VCX package by its table number and returns either the whole
 * DataTable or a single row of it. FindItem first calls GetItems, so a missing table throws before
 * any row check is made. Row numbers are counted from 1.
 */
using System;
using System.Data;
using FileHandler;

namespace App {
    public class TableProvider : IItemRepository {

        private VCXPackage package;
        public TableProvider(VCXPackage vcxPackage) {
            package = vcxPackage;
        }

        public DataTable GetItems(int moduleIndex, int tableNo
            , bool createNew, Guid selectedModule) {
            if (package.DCTTables != null) {

                foreach (DCTTable table in package.DCTTables) {
                    // The first table with a matching TableNo is returned, so any later table with
                    // the same number is never reached.
                    if (table.TableNo == tableNo) {
                        DataTable dtVariablesTable = table.VBNFile.AsDataTable;
                        return dtVariablesTable;
                    }
                }
            }
            // Reached when DCTTables is null or no table has this number.
            throw new Exception("VarSetGLBStepIO.GetVariablesTable( " + moduleIndex.ToString() + ", modulnumer " +
                tableNo.ToString() + ") :   Das GLB Modul gibt es im DCTTablesModus: nicht.");
        }
        public DataTable GetItems(int moduleIndex, int tableNo
                , bool createNew, Guid selectedModule, bool readOnly) {
            return GetItems(moduleIndex, tableNo, createNew, selectedModule);
        }
        /// <summary>
        ///  Laufindex beginnt bei 1. 
        ///  tableNo : Die nummerierung der Variablensets , startet bei 1
        ///  rowIndex :    Laufindex der Variable ab 1
        /// </summary>
        /// <param name="moduleIndex"></param>
        /// <param name="tableNo"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public DataRow FindItem(int moduleIndex, int tableNo, int rowIndex
                , bool createNew, bool readOnly, Guid selectedModule) {
            DataTable dataTable = GetItems(moduleIndex, tableNo, createNew, selectedModule);


            // Example: a table with 3 rows accepts rowIndex 3 and returns Rows[2], while rowIndex
            // 4 throws here. A rowIndex of 0 or less passes this check and fails in the Rows
            // indexer instead.
            if (dataTable.Rows.Count< rowIndex) {
                throw new Exception("VarSetGLBStepIO.GetSettings( VARSETGLB, row( variable:" + rowIndex.ToString() +
                    "), createNew: False, SelectedModule(Grand Step) = " + moduleIndex.ToString() + ", modulnumer " + tableNo.ToString() +
                    ", DataRow laut Tabelle=" +dataTable.Rows.Count + ", ):    DataRow existiert nicht.");
            }
            // Laufindex beginnt in DataTables bei 0, rowIndex beginnt bei 1.
            return dataTable.Rows[rowIndex - 1];
        }

        public VCXPackage Package => package;
    }
}
