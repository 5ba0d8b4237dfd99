/*
 * Declares the callback raised when a controllable data source's start time changes, carrying the
 * new time.
 */
using System;
using Utils.Core.GUI.Trending.Data;

namespace MultiMonitor.VM.Core
{
    public delegate void DataSourceStartTimeChangedEvent(IControllableDataSource sender, DateTime startTime);
}
