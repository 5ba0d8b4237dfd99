using System.ComponentModel;
using MultiMonitor.VM.Core;
using Utils.GUI.Common.MVVM;

namespace MultiMonitor.VM.ValueConvert
{
    /// <summary>
    /// One value of an owner as display text, formatted by the owner's converter.
    /// </summary>
    public abstract class ValueConverterVmBase<TType, TOwner> : ModelBase
    {
        private readonly TOwner owner;
        private readonly ValueConverter<TType, TOwner> converter;

        protected ValueConverterVmBase(TOwner owner, ValueConverter<TType, TOwner> converter)
        {
            this.owner = owner;
            this.converter = converter;
            // Another converter chosen changes the text.
            converter.PropertyChanged += OnConverterChanged;
        }

        public string Formatted
        {
            get { return converter.Present(GetValue(), owner); }
        }

        protected abstract TType GetValue();

        private void OnConverterChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(() => Formatted);
        }
    }
}
