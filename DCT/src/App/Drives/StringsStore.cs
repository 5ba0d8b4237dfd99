namespace App.Drives
{
    /// <summary>
    /// The messages TrendDataCollector logs when an export step fails.
    /// </summary>
    internal static class StringsStore
    {
        public const string DataNeededIsNull = "No export writer given.";
        public const string ReadyForProcessingFailed = "The export writer {0} could not be opened.";
        public const string UnexpectedException = "Export failed: {0}";
        public const string OmfRepairAssistanceDataInitalizationFailed = "The chart settings could not be written.";
        public const string ChooseDevice = "A device could not be written.";
        public const string ChoosenDevice = " Device: {0}";
        public const string ChooseSignal = "The signal {0} could not be written.";
        public const string OmfRepairAssistanceDataNoBreakPointsAdding = "The break points could not be written.";
        public const string OmfRepairAssistanceDataNoSignalValuesAdding = "The signal values could not be written.";
    }
}
