using System.Threading;

namespace Lanlefen.Controls
{
    /// <summary>
    /// A text console that runs registered commands. Commands can check GetCancelToken to stop when
    /// Cancel is called.
    /// </summary>
    public interface IConsole
    {
        /// <summary>
        /// Tries to register a console command.
        /// </summary>
        /// <returns>false if the command cannot be registered</returns>
        bool TryRegister(IConsoleCommand command);

        /// <summary>
        /// Writes a line to the console.
        /// </summary>
        void WriteLine(string message = "");

        /// <summary>
        /// Writes an object to the console.
        /// </summary>
        void WriteLine(object obj);

        /// <summary>
        /// Writes a line to the console representing the passed string and the object arguments. 
        /// </summary>
        void WriteLine(string format, params object[] args);

        /// <summary>
        /// Read a line from the console.
        /// </summary>
        string ReadLine(string message = "");

        /// <summary>
        /// Clears the console output (does not affect the terminal..)
        /// </summary>
        void ClearOutput();

        /// <summary>
        /// Clears the command history.
        /// </summary>
        void ClearCommandHistory();

        /// <summary>
        /// Returns the cancellation token of the console instance.
        /// </summary>
        CancellationToken GetCancelToken();

        /// <summary>
        /// Cancels any running task.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Shuts down the console.
        /// </summary>
        void Exit();
    }
}
