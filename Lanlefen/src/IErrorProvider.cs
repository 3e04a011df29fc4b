namespace Lanlefen
{
    /// <summary>
    /// Provides an error state and its message.
    /// </summary>
    public interface IErrorProvider
    {
        /// <summary>
        /// When HasError is false, ErrorMessage carries no defined meaning.
        /// </summary>
        bool HasError { get;}
        string ErrorMessage { get; }
    }
}
