using Utils.GUI.Common.MVVM;

namespace MultiMonitor.VM.Core
{
    /// <summary>
    /// Turns values of an owner into display text; raises PropertyChanged when the way it does
    /// so changes.
    /// </summary>
    public abstract class ValueConverter<TType, TOwner> : ModelBase
    {
        public abstract string Present(TType value, TOwner owner);
    }
}
