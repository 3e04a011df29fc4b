using System;
using System.Threading;

namespace Lanlefen
{
    /// <summary>
    /// A quantified value of type T that can be kept in step with a device. A user change (through
    /// Value text or QuantifiedValue) is passed to the handlers registered with SettingsHelper,
    /// except under SynchStrategies.None; under SynchAndWaitForResynch and Asynchronous the value
    /// stays busy until the device reports back through SynchFromExtern, which never calls the
    /// handlers.
    /// </summary>
    public abstract class QuantifiedValueT<T> : QuantifiedValue where T : struct
    {
        private readonly ManualResetEventSlim resynched = new ManualResetEventSlim(true);
        private T quantifiedValue;
        private string invalidText;
        private string error;

        protected QuantifiedValueT(string title, T value, SynchStrategies synchStrategy)
        {
            Title = title;
            quantifiedValue = value;
            SynchStrategy = synchStrategy;
        }

        /// <summary>
        /// Raised by a user change only, with the new value.
        /// </summary>
        internal event Action<T> UserChanged;

        public SynchStrategies SynchStrategy { get; private set; }

        public override string Title { get; protected set; }

        public T QuantifiedValue
        {
            get { return quantifiedValue; }
            set { SetFromUser(value); }
        }

        /// <summary>
        /// The value as text; text that does not parse or is not allowed is kept and shown with an
        /// error, while QuantifiedValue keeps the last good value.
        /// </summary>
        public override string Value
        {
            get { return error == null ? ToUnitString(quantifiedValue) : invalidText; }
            set
            {
                T parsed;
                string parseError = TryParse(value, out parsed) ? Validate(parsed) : "'" + value + "' is not a valid value";
                if (parseError == null)
                {
                    SetFromUser(parsed);
                    return;
                }
                invalidText = value;
                error = parseError;
                NotifyPropertiesChanged("Value", "Error");
            }
        }

        public override string Error
        {
            get { return error; }
        }

        public override string this[string columnName]
        {
            get { return columnName == "Value" ? error : null; }
        }

        /// <summary>
        /// Sets the value from text as a user would, then waits up to timeoutMs (-1: no limit) for
        /// the device to report back when the strategy waits for it. False when the text does not
        /// parse or the wait timed out.
        /// </summary>
        public bool BlockingSetFrom(string text, int timeoutMs)
        {
            T parsed;
            if (!TryParse(text, out parsed))
                return false;
            SetFromUser(parsed);
            return resynched.Wait(timeoutMs);
        }

        /// <summary>
        /// The device reports its value: it is shown, and the user-change handlers are not called.
        /// </summary>
        public void SynchFromExtern(T value)
        {
            quantifiedValue = value;
            error = null;
            resynched.Set();
            IsBusy = false;
            NotifyPropertiesChanged(ChangedProperties);
        }

        protected abstract bool TryParse(string text, out T value);

        protected abstract string ToUnitString(T value);

        /// <summary>
        /// An error text for a parsed value that is not allowed, or null.
        /// </summary>
        protected virtual string Validate(T value)
        {
            return null;
        }

        /// <summary>
        /// The properties a new value changes.
        /// </summary>
        protected virtual string[] ChangedProperties
        {
            get { return new[] { "QuantifiedValue", "Value", "Error" }; }
        }

        private void SetFromUser(T value)
        {
            var handlers = SynchStrategy == SynchStrategies.None ? null : UserChanged;
            bool awaitsDevice = handlers != null &&
                (SynchStrategy == SynchStrategies.SynchAndWaitForResynch || SynchStrategy == SynchStrategies.Asynchronous);
            if (awaitsDevice)
            {
                resynched.Reset();
                IsBusy = true;
            }
            quantifiedValue = value;
            error = null;
            NotifyPropertiesChanged(ChangedProperties);
            if (handlers != null)
                handlers(value);
        }
    }
}
