using System;


namespace Lanlefen
{
    /// <summary>
    /// Availability also depends on the condition, which runs again on every CanExecute call.
    /// </summary>
    public class ConditionalDelegateCmd : DelegateCmdNoParam
    {
        private Func<bool> condition;

        public ConditionalDelegateCmd(Action action, Func<bool> condition) : base(action)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }

            this.condition = condition;
        }

        public override bool CanExecute(object parameter)
        {
            // The condition runs only when the base command already allows execution.
            return base.CanExecute(parameter) && condition.Invoke();
        }
    }


    public class ConditionalDelegateCmd<T> : DelegateCmd<T>
    {
        private Func<T, bool> condition;

        public ConditionalDelegateCmd(Action<T> action, Func<T, bool> condition) : base(action)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }

            this.condition = condition;
        }

        public override bool CanExecute(object parameter)
        {
            // Because of the short-circuit, the cast only sees a T or null; null comes from
            // controls that pass no parameter and gives the type's default.
            return base.CanExecute(parameter) && condition.Invoke(parameter == null ? default(T) : (T) parameter);
        }
    }
}
