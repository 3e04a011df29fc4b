namespace Lanlefen.Controls
{
    /// <summary>
    /// Interface for console commands.
    /// </summary>
    public interface IConsoleCommand
    {
        /// <summary>
        /// Key for the given command.
        /// </summary>
        string CommandKey { get; }

        /// <summary>
        /// Executes the command.
        /// </summary>
        void Execute(string argString);
    }
}
