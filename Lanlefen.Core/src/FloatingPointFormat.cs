/*
 * Holds the shared numeric format string G3, the general format with three significant digits.
 */
namespace Lanlefen
{
    public static class FloatingPointFormat
    {
        public const string Format = "G3";
    }
}
