using System;


namespace Lanlefen
{
    public class DelegateCmd<T> : DelegateCmdBase
    {
        protected Action<T> Action { get; }

        public DelegateCmd(Action<T> action)
        {
            // A null action is rejected up front, so Execute never checks it.
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Action = action;
        }

        public override bool CanExecute(object parameter)
        {
            // no parameter is allowed for a generic delegate command
            // -> this is for controls (e.g. a button) which are bound to the delegate command but provide no parameter;
            // it is not for delegate commands without parameter (these are bound to DelegateCmdNoParam)!
            // furthermore, if the parameter is not typed, the action should not be executed
            return (parameter == null) || (parameter is T);
        }

        public override void Execute(object parameter)
        {
            // The cast relies on CanExecute having accepted the parameter; a parameter of another
            // type throws InvalidCastException here. No parameter gives the type's default.
            Action.Invoke(parameter == null ? default(T) : (T) parameter);
        }
    }
}
