/*
 * Offers an enum choice as text: the value shows as its member name, and text is accepted only
 * when it names, or numbers, a defined member.
 */
using System;

namespace Lanlefen
{
    /// <summary>
    /// A choice among the members of enum T, shown and set by member name.
    /// </summary>
    public class QuantifiedEnumNames<T> : QuantifiedValueT<T> where T : struct
    {
        public QuantifiedEnumNames(string title, T value, SynchStrategies synchStrategy) : base(title, value, synchStrategy)
        {
        }

        public string SelectedValue
        {
            get { return Value; }
            set { Value = value; }
        }

        public T GetValue()
        {
            return QuantifiedValue;
        }

        protected override bool TryParse(string text, out T value)
        {
            // Enum.TryParse also takes numeric text; IsDefined then rejects any number that no
            // member has.
            return Enum.TryParse(text, out value) && Enum.IsDefined(typeof(T), value);
        }

        protected override string ToUnitString(T value)
        {
            return value.ToString();
        }

        protected override string[] ChangedProperties
        {
            // SelectedValue is listed too, so views bound to it refresh on every new value.
            get { return new[] { "QuantifiedValue", "Value", "SelectedValue", "Error" }; }
        }
    }
}
