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
        private readonly ViewModelDispatcher dispatcher;

        protected DispatcherViewModelBase()
        {
            dispatcher = new ViewModelDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }

        protected ViewModelDispatcher Dispatcher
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

    /// <summary>
    /// Queues work on a view model's dispatcher at normal priority.
    /// </summary>
    public class ViewModelDispatcher
    {
        private readonly Dispatcher dispatcher;

        public ViewModelDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public bool CheckAccess()
        {
            return dispatcher.CheckAccess();
        }

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            if (args == null || args.Length == 0)
                return dispatcher.BeginInvoke(DispatcherPriority.Normal, method);
            if (args.Length == 1)
                return dispatcher.BeginInvoke(DispatcherPriority.Normal, method, args[0]);
            object[] rest = new object[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            return dispatcher.BeginInvoke(DispatcherPriority.Normal, method, args[0], rest);
        }
    }
}
