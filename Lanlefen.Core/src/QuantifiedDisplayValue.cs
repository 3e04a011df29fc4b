namespace Lanlefen
{
    /// <summary>
    /// A titled value as text, shown to the user and stored in presets.
    /// </summary>
    public class QuantifiedDisplayValue
    {
        public QuantifiedDisplayValue(string title, object value)
        {
            Title = title;
            Value = value == null ? null : value.ToString();
        }

        public string Title { get; private set; }

        public string Value { get; private set; }
    }
}
