/*
 * Describes a chain of choices: devices first, then the signal types for a device, then the
 * signals for a device and type, and finally creating a signal from the three selected values.
 */
using System.Collections.Generic;
using Utils.Core.IO.Monitoring.Enums;
using Utils.GUI.Common.Controls.ViewModels;

namespace MultiMonitor.VM.Core
{
    public interface ISignalSelectionProvider<TDevice, TSignal>
    {
        IList<ValueSelectorVM<SignalType>> GetTypes(TDevice drive);
        IList<ValueSelectorVM<TDevice>> GetDevices();
        IList<ValueSelectorVM<TSignal>> GetSignals(TDevice drive,SignalType type);
        void CreateSignal(ValueSelectorVM<TDevice> device, ValueSelectorVM<SignalType> type, ValueSelectorVM<TSignal> signal);
    }
}
