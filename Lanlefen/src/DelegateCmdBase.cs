using System;
using System.Windows.Input;


namespace Lanlefen
{
    /// <summary>
    /// Base of the delegate commands; WPF asks CanExecute again whenever the CommandManager
    /// suggests a requery.
    /// </summary>
    public abstract class DelegateCmdBase : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);
    }

    /// <summary>
    /// A command that ignores its parameter.
    /// </summary>
    public class DelegateCmdNoParam : DelegateCmdBase
    {
        protected Action Action { get; }

        public DelegateCmdNoParam(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Action = action;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            Action.Invoke();
        }
    }

    /// <summary>
    /// A command taking any parameter.
    /// </summary>
    public class DelegateCmd : DelegateCmd<object>
    {
        public DelegateCmd(Action<object> action) : base(action)
        {
        }
    }
}
