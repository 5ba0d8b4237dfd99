/*
 * Declares the callback for a data source view model change within a collection.
 */
using System.Windows;
using MultiMonitor.VM.Core;

namespace MultiMonitor.VM
{
    public delegate void DatasourceVmChanged(PointDataSourceCollection sender, PointDataSourceVM source);
}
