namespace Lanlefen
{
    /// <summary>
    /// Constants used in the user interface.
    /// </summary>
    public static class UiConstants
    {
        /// <summary>
        /// This is a UI-facing display name, so changing it changes the text users see.
        /// </summary>
        public const string CONTROL_SOFTWARE_NAME = "control software";
    }
}
