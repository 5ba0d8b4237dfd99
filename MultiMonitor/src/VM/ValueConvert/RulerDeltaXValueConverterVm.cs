using System.ComponentModel;
using Callbacks;
using MultiMonitor.VM.Core;
using Utils.GUI.Common.MVVM;

namespace MultiMonitor.VM.ValueConvert
{
    /// <summary>
    /// Difference of the signal's right and left ruler readings as formatted text.
    /// </summary>
    public class RulerDeltaXValueConverterVm : ValueConverterVmBase<double, SignalContext>
    {
        readonly SignalVM _signalVm;
        internal RulerDeltaXValueConverterVm(SignalVM owner, ValueConverter<double, SignalContext> converter)
            : base(owner, converter)
        {
            _signalVm = owner;
            _signalVm.PropertyChanged += OnPropertyChanged;
        }

        void OnPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyResolver.GetPropertyName(() => _signalVm.LeftRulerValue)
                || e.PropertyName == PropertyResolver.GetPropertyName(() => _signalVm.RightRulerValue))
                NotifyPropertyChanged(() => Formatted);
        }

        protected override double GetValue()
        {
            return _signalVm.RightRulerValue - _signalVm.LeftRulerValue;
        }
    }
}
