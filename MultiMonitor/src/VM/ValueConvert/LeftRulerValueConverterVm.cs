/*
 * Exposes the owning signal's left ruler value to the base value converter view model. It listens
 * to the signal's property changes and raises a change notification for Formatted whenever the
 * signal reports its left ruler value changed.
 */
using System.ComponentModel;
using Callbacks;
using MultiMonitor.VM.Core;
using Utils.GUI.Common.MVVM;

namespace MultiMonitor.VM.ValueConvert
{
    public class LeftRulerValueConverterVm : ValueConverterVmBase<double, SignalContext>
    {
        readonly SignalVM _signalVm;
        internal LeftRulerValueConverterVm(SignalVM owner, ValueConverter<double, SignalContext> converter)
            : base(owner, converter)
        {
            _signalVm = owner;
            _signalVm.PropertyChanged += OnPropertyChanged;
        }

        void OnPropertyChanged(object o, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only a left ruler change re-announces Formatted. Any other property name raised by
            // the signal is ignored.
            if (propertyChangedEventArgs.PropertyName == PropertyResolver.GetPropertyName(() => _signalVm.LeftRulerValue))
                    NotifyPropertyChanged(() => Formatted);            
        }

        protected override double GetValue()
        {
            return _signalVm.LeftRulerValue;
        }
    }
}
