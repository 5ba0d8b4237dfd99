/*
 * Serves data tables from the one VCX package it is given at construction. A table lookup scans
 * the package's DCT tables and returns the VBN file of the first one whose table number equals the
 * requested table id, as a DataTable. Only the table number selects the table; the module id
 * appears only in the error message. Row lookups go through the same table lookup, and both throw
 * when nothing is found.
 */
using System;
using System.Windows;
using System.Data;
using VFC.SERIAL;
using RendaNia;
using FileHandler;
using System.Linq;
using VFC.NET.CommunicationInterfaces.Serial;
using RendaNia.EventReporting;

namespace GalbeVan
{
    public class VCXCommunicationHandler : IDataTables
    {
        FileHandler.VCXPackage m_vcxPackage;

        public VCXCommunicationHandler(FileHandler.VCXPackage file)
        {
            m_vcxPackage = file;
        }

        /// <summary>
        /// A null DCTTables list ends in the same not-found exception as an unmatched table id.
        /// </summary>
        public DataTable GetDataTable(int moduleID, int tableID, bool UseStoredTables, Guid sessionID)
        {
            DataTable result;

            if (m_vcxPackage.DCTTables != null)
            {
                foreach (var DCTTable in m_vcxPackage.DCTTables)
                {
                    if (DCTTable.TableNo == tableID)
                    {
                        result = DCTTable.VBNFile.AsDataTable;
                        return result;
                    }
                }
            }

            throw new Exception("Table, module ID " + moduleID + ", table ID " + tableID + " could not be found!");
        }

        public DataTable GetDataTable(int moduleID, int tableID, bool useStoredTables, Guid sessionID, bool loadIndexingTable)
        {
            return GetDataTable(moduleID, tableID, useStoredTables, sessionID);
        }

        /// <summary>
        /// rowID is 1-based: rowID 3 on a five-row table returns Rows[2], and rowID 6 throws the
        /// exception below before indexing.
        /// </summary>
        public DataRow GetDataTableRow(int moduleID, int tableID, int rowID, bool UseStoredTables, Guid sessionID)
        {
            DataTable table = GetDataTable(moduleID, tableID, UseStoredTables, sessionID);

            if (table.Rows.Count < rowID)
            {
                throw new Exception("Row number " + rowID + " not found. Table, module ID " + moduleID + ", table ID " + tableID  + " rowcount is " + table.Rows.Count + ".");
            }

            return table.Rows[rowID - 1];
        }

        public FileHandler.VCXPackage Package
        {
            get { return m_vcxPackage; }
        }
    }
}
