using System;
using System.Windows.Input;

namespace App.Drives
{
    public class RelayCommand : ICommand
    {
      #region Properties

      readonly Action<object> _execute;
      readonly Predicate<object> _canExecute;
      #endregion
      #region Constructors

      /// <summary>
      /// Creates a new command that can always execute.
      /// </summary>
      /// <param name="execute">The execution logic.</param>
      public RelayCommand(Action<object> execute)
              : this(execute, null)
      {
      }

      /// <summary>
      /// Creates a new command with conditional execution.
      /// </summary>
      /// <param name="execute">The execution logic.</param>
      /// <param name="canExecute">The execution status logic.</param>
      public RelayCommand(Action<object> execute, Predicate<object> canExecute)
      {
        if (execute == null)
          throw new ArgumentNullException("execute");

        _execute = execute;
        _canExecute = canExecute;
      }
      #endregion
      #region ICommand Members

      [System.Diagnostics.DebuggerStepThrough]
      public bool CanExecute(object parameter)
      {
        // A null predicate means the command is always enabled.
        return _canExecute == null ? true : _canExecute(parameter);
      }

      /// <summary>
      /// Subscribers are handed to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
      /// its own input events and no explicit raise method is needed.
      /// </summary>
      public event EventHandler CanExecuteChanged
      {
        add
        {
          CommandManager.RequerySuggested += value;
        }
        remove
        {
          CommandManager.RequerySuggested -= value;
        }
      }

      public void Execute(object parameter)
      {
        _execute(parameter);
      }
      #endregion
    }
}
