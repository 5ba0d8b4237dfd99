/*
 * Declares how callers fetch a data table, or a single row of one, by module and table id, with a
 * stored-tables flag and a session id; VCXCommunicationHandler implements it over one package.
 */
using System;
using System.Data;
using RendaNia;
using RendaNia.EventReporting;
using FileHandler;
using GalbeVan.VCX_RENLATOR;
using GalbeVan.VCXHandling;

namespace GalbeVan
{
    /// <summary>
    /// Interface for DataTable related activities
    /// </summary>
    interface IDataTables
    {
        DataTable GetDataTable(int moduleID, int tableID, bool useStoredTables, Guid sessionID);
        DataTable GetDataTable(int moduleID, int tableID, bool useStoredTables, Guid sessionID, bool loadIndexingTable);
        DataRow GetDataTableRow(int moduleID, int tableID, int rowID, bool useStoredTables, Guid sessionID);
    }
}
