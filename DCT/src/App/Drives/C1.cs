/*
 * Declares the delegate types, enums and interfaces used for callbacks among drive, tab, signal
 * and column code; nothing here runs code. Several delegates share one signature, such as those
 * taking only a sender, only a drive or nothing. They are still distinct types, so a method group
 * converts to any of them, but an instance of one cannot be assigned to another.
 */
namespace App.Drives {
    using DCT.Monitoring;
    using DCT.Monitoring.Enums;
    using StepSettings = DCT.Monitoring.MonitorUISettings;

    public delegate void TabItemCloseHandler(DCT.TabItemWithClose tabItem);

    public delegate void DriveHandler(GalbeVan.Drive parentDrive);

    /// <summary>
    /// ChoiceState and SwitchState both map Off to 0 and On to 1, so a cast through int converts
    /// one to the other.
    /// </summary>
    public enum ChoiceState : int {
        Off = 0,
        On = 1,
    }

    public enum SwitchState : int {
        Off = 0,
        On = 1,
    }

    public delegate void SenderEventHandler(object sender);

    /// <summary>
    /// First is 0, so a Category field left at its default reads as First.
    /// </summary>
    public enum Category : int {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
    }

    public delegate void SenderNotifier(object sender);

    public delegate void DriveNotifier(GalbeVan.Drive parentDrive);

    public interface ItemDescriptor {
        string Name { get; }

        string ID { get; }

        string Index { get; }
    }

    public delegate void PlainCallback();

    public interface IItemLocation {
        string Name { get; }

        string ID { get; }

        string IDText { get; }

        string Path { get; }
    }

    public delegate void RefreshCallback();

    public delegate void SignalPositionHandler(MonitorSignal signal, double X, double Y);

    public delegate void SenderCallback(object sender);

    public delegate void SampleRateHandler(long samplerate);

    public delegate void WidthChangedHandler(double width);

    public delegate void DriveCallback(GalbeVan.Drive parentDrive);

    public delegate void SignalHandler(MonitorSignal signal);

    public interface IMonitorSignalHost {
        void AddSignal(MonitorSignal signal);

        MonitorSignalGroup MonitorSignalGroup { get; }

        Monitor.Monitor MonitorControl { get; }

        /// <summary>
        /// Typed through the StepSettings alias declared above, which names MonitorUISettings.
        /// </summary>
        StepSettings Settings { get; }

        DCT.Settings.MonitoringOptions.DrawingStyle LineDrawStyle { get; }

        /// <summary>
        /// This property has the same type as MonitorSignalGroup, but the interface alone does not
        /// say whether both return the same object.
        /// </summary>
        MonitorSignalGroup SerializableSettings { get; }
    }

    public delegate void SenderSignal(object sender);

    public delegate void ColumnHandler(AutoResizeColumn customGridViewColumn);

    public delegate void CompletionCallback();

    public delegate void SourceHandler(object source);

    public delegate void ResetHandler();
}
