namespace RendaNia.EventReporting
{

    /// <summary>
    /// Both delegates take a single CALRILIOEvent report and share one signature.
    /// </summary>
    public delegate void EventAdded(CALRILIOEvent report);
    public delegate void ReportNowEvent(CALRILIOEvent report);

}
