/*
 * Shows a signal type as a menu entry whose displayed name is taken from the text provider. The
 * constructor subscribes to the provider's property change notifications. When the MenuParameter
 * string changes, it raises a Name change so that bindings read the localized text again. Dispose
 * removes that subscription.
 */
using Utils.Core.IO.Monitoring.Enums;

using System;
using System.ComponentModel;
using System.Linq.Expressions;

using MultiMonitor.Resources;

using Utils.GUI.Common.MVVM;
using Utils.Core.GUI.Trending.Data;
using static Utils.GUI.Common.MVVM.PropertyResolver;

namespace App.Drives
{
    internal class MenuValueSelector : LocalizedValueSelectorVM<SignalType>, IDisposable
    {
        private readonly string DefaultNameValue;
        private readonly SignalType CurrentElement;

        internal MenuValueSelector(SignalType E, string Name, IStrings TextProvider) : base(E, Name, TextProvider)
        {
            this.CurrentElement = E;
            this.DefaultNameValue = Name;
            // The subscription lets the provider keep this selector reachable until Dispose
            // unsubscribes it.
            this.strings.PropertyChanged += OnTextProviderChanged;
        }

        private void OnTextProviderChanged(object S, PropertyChangedEventArgs E)
        {
            // Only a MenuParameter change triggers a refresh; it is taken as the signal that the
            // language has changed.
            if (E.PropertyName == GetPropertyName(() => strings.MenuParameter))
            {
                NotifyPropertyChanged(() => Name);
            }
        }

        public override string Name
        {
            get
            {
                switch (CurrentElement)
                {
                    case SignalType.Application:
                        return strings.Application;
                    case SignalType.Firmware:
                        return strings.Firmware;
                    case SignalType.MenuParameter:
                        return strings.MenuParameter;
                    case SignalType.MenuValue:
                        return strings.MenuValue;
                    // Any other signal type shows the name passed to the constructor, and a
                    // language change does not alter that name.
                    default:
                        return DefaultNameValue;
                }
            }
        }

        public void Dispose()
        {
            strings.PropertyChanged -= OnTextProviderChanged;
        }
    }
}
