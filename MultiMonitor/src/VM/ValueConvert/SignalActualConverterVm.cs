using System.ComponentModel;
using Callbacks;
using MultiMonitor.VM.Core;
using Utils.GUI.Common.MVVM;

namespace MultiMonitor.VM.ValueConvert
{
    /// <summary>
    /// The signal's live value as formatted text.
    /// </summary>
    public class SignalActualConverterVm : ValueConverterVmBase<double, SignalContext>
    {
        readonly SignalVM _signalVm;
        internal SignalActualConverterVm(SignalVM owner, ValueConverter<double, SignalContext> converter)
            : base(owner, converter)
        {
            _signalVm = owner;
            _signalVm.PropertyChanged += OnPropertyChanged;
        }

        void OnPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyResolver.GetPropertyName(() => _signalVm.ActualValueOnline))
                NotifyPropertyChanged(() => Formatted);
        }

        protected override double GetValue()
        {
            return _signalVm.ActualValueOnline;
        }
    }
}
