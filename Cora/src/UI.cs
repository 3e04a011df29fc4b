/*
 * Supplies the message and caption texts for a failed save of pressure values or an image; each
 * message puts the file and error text in unchanged, and a null shows as empty.
 */
namespace Lanlefen
{
    /// <summary>
    /// Texts the program shows.
    /// </summary>
    internal static class UI
    {
        internal static string P_ExportErrorMsg(string file, string message) => $"The pressure values could not be saved to {file}: {message}";

        internal static string P_ExportErrorCaption => "Pressure export failed";

        internal static string C_ExportErrorMsg(string file, string message) => $"The image could not be saved to {file}: {message}";

        internal static string C_ExportErrorCaption => "Image export failed";
    }
}
