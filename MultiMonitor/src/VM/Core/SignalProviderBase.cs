using System.Collections.Generic;
using System.Linq;
using Callbacks;
using MultiMonitor.VM;
using MultiMonitor.VM.Core;
using Utils.Core.IO.Monitoring.Enums;
using Utils.GUI.Common.Controls.ViewModels;

namespace MultiMonitor.VM.Core
{
    /// <summary>
    /// Offers the devices, signal types and signals to pick from, and finds the choices an
    /// existing signal was made from.
    /// </summary>
    public abstract class SignalProviderBase<TDevice, TSignal> : ISignalEditorProvider<TDevice, TSignal>
    {
        public abstract IList<ValueSelectorVM<SignalType>> GetTypes(TDevice drive);

        public abstract IList<ValueSelectorVM<TDevice>> GetDevices();

        public abstract IList<ValueSelectorVM<TSignal>> GetSignals(TDevice drive, SignalType type);

        public abstract void CreateSignal(ValueSelectorVM<TDevice> device, ValueSelectorVM<SignalType> type, ValueSelectorVM<TSignal> signal);

        /// <summary>
        /// The choices each created signal was made from, so editing it shows them again.
        /// </summary>
        private readonly Dictionary<SignalContext, object[]> choices = new Dictionary<SignalContext, object[]>();

        protected void AddSignalToCache(SignalContext signal, ValueSelectorVM<TDevice> device, ValueSelectorVM<SignalType> type, ValueSelectorVM<TSignal> selection)
        {
            choices[signal] = new object[] { device, type, selection };
        }

        protected void RemoveSignalFromCache(SignalContext signal)
        {
            choices.Remove(signal);
        }

        private object Cached(SignalContext s, int index)
        {
            object[] made;
            SignalContext original = s is SignalVM vm ? vm.Original : s;
            return choices.TryGetValue(original, out made) ? made[index] : null;
        }

        public virtual ValueSelectorVM<TDevice> GetSignalDevice(SignalContext s)
        {
            if (Cached(s, 0) != null)
                return (ValueSelectorVM<TDevice>)Cached(s, 0);
            IDevice device = OriginalDevice(s);
            return GetDevices().FirstOrDefault(d => ReferenceEquals(d.Value, device));
        }

        public virtual ValueSelectorVM<SignalType> GetSignalType(SignalContext s)
        {
            if (Cached(s, 1) != null)
                return (ValueSelectorVM<SignalType>)Cached(s, 1);
            ValueSelectorVM<TDevice> device = GetSignalDevice(s);
            if (device == null)
                return null;
            return GetTypes(device.Value).FirstOrDefault(t => t.Value == s.Type);
        }

        public virtual ValueSelectorVM<TSignal> GetSignalSignal(SignalContext s)
        {
            if (Cached(s, 2) != null)
                return (ValueSelectorVM<TSignal>)Cached(s, 2);
            ValueSelectorVM<TDevice> device = GetSignalDevice(s);
            if (device == null)
                return null;
            SignalContext original = s is SignalVM vm ? vm.Original : s;
            return GetSignals(device.Value, s.Type).FirstOrDefault(v => ReferenceEquals(v.Value, original) || v.Name == s.Name);
        }

        private static IDevice OriginalDevice(SignalContext s)
        {
            DeviceVm deviceVm = s.Device as DeviceVm;
            return deviceVm != null ? deviceVm.Original : s.Device;
        }
    }
}
