using System;
using System.Windows.Threading;

namespace Utils.GUI.Common.MVVM
{
    /// <summary>
    /// View model bound to the dispatcher of the thread that created it; property changes raised on
    /// another thread are passed to that dispatcher.
    /// </summary>
    public abstract class DispatcherViewModelBase : ModelBase
    {
        private readonly Dispatcher dispatcher;

        protected DispatcherViewModelBase()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        protected Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }

        protected override void NotifyChanged(string propertyName)
        {
            if (dispatcher.CheckAccess())
                base.NotifyChanged(propertyName);
            else
                dispatcher.BeginInvoke(new Action<string>(base.NotifyChanged), propertyName);
        }
    }
}
