/*
 * Declares read-only display strings for labels, captions, units and validation messages. Because
 * it inherits INotifyPropertyChanged, views bound to an implementation can refresh their text when
 * the implementation raises a change for a property.
 */
using System.ComponentModel;

namespace MultiMonitor.Resources
{
    public interface IStrings : INotifyPropertyChanged
    {
        /// <summary>
        /// Every member is get-only, so consumers only read the text and rely on PropertyChanged to
        /// learn when it changes.
        /// </summary>
        string ActualSampleRate { get; }
        string Remove { get; }
        string SampleRate { get; }
        string Visible { get; }
        string Device { get; }
        string Type { get; }
        string Name { get; }
        string AutoScale { get; }
        string BottomRuler { get; }
        string TopRuler { get; }
        string RightRuler { get; }
        string LeftRuler { get; }
        string InvalidValue { get; }
        string ValueOutOfRange { get; }
        string Offset { get; }
        string Id { get; }
        string Index { get; }
        string Actual { get; }
        string Unit { get; }
        string RulerDeltaX { get; }
        string RulerDeltaY { get; }
        string Min { get; }
        string Max { get; }
        string Second { get; }
        string Millisecond { get; }
        string Application { get; }
        string Firmware { get; }
        string MenuParameter { get; }
        string MenuValue { get; }
        string SelectDeviceCaption { get; }
        string SelectTypeCaption { get; }
        string SelectSignalCaption { get; }
    }
}
