using System.Collections.Generic;
using MultiMonitor.VM.Core;

namespace MultiMonitor.VM.Conversion
{
    /// <summary>
    /// The converters a signal can be shown with; the selected one presents the values.
    /// </summary>
    public class ConverterChain<TType, TOwner> : ValueConverter<TType, TOwner>
    {
        private readonly IList<IBaseValueConverter<TType, TOwner>> converters;
        private int selectedIndex;

        public ConverterChain(IList<IBaseValueConverter<TType, TOwner>> converters, int selectedIndex)
        {
            this.converters = converters;
            this.selectedIndex = selectedIndex;
        }

        public IList<IBaseValueConverter<TType, TOwner>> Converters
        {
            get { return converters; }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                NotifyPropertyChanged(() => SelectedIndex);
            }
        }

        public override string Present(TType value, TOwner owner)
        {
            return converters[selectedIndex].Present(value, owner);
        }
    }
}
