namespace RendaNia.EventReporting
{

    /// <summary>
    /// Both delegates take a single DCTEvent report and share one signature.
    /// </summary>
    public delegate void EventAdded(DCTEvent report);
    public delegate void ReportNowEvent(DCTEvent report);

}
