/*
 * Extends signal selection with three lookups that take a SignalContext and return the type,
 * device or signal selector for that signal.
 */
using Callbacks;
using Utils.GUI.Common.Controls.ViewModels;

namespace MultiMonitor.VM.Core
{
    public interface ISignalEditorProvider<TDevice, TSignal> : ISignalSelectionProvider<TDevice, TSignal>
    {
        ValueSelectorVM<global::Utils.Core.IO.Monitoring.Enums.SignalType> GetSignalType(SignalContext s);
        ValueSelectorVM<TDevice> GetSignalDevice(SignalContext s);
        ValueSelectorVM<TSignal> GetSignalSignal(SignalContext s);
    }
}
