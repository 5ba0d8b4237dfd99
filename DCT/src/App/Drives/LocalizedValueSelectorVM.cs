/*
 * Extends the value selector view model with a text provider, kept in a protected field so
 * subclasses can look up localized display text.
 */
using System.Linq.Expressions;

using MultiMonitor.Resources;

using Utils.GUI.Common.Controls.ViewModels;
using Utils.GUI.Common.MVVM;

namespace App.Drives
{
    internal class LocalizedValueSelectorVM<T> : ValueSelectorVM<T>
    {
        protected readonly IStrings strings;

        internal LocalizedValueSelectorVM(T TypeValue, string Name, IStrings TextProvider)
            : base(TypeValue, Name)
        {
            this.strings = TextProvider;
        }
    }
}
