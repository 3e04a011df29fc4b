using System;


namespace Lanlefen
{
    /// <summary>
    /// IErrorProvider backed by a simple error message property 
    /// </summary>
    public class ErrorMessageContainer : IErrorProvider
    {
        /// <summary>
        /// The default null message means the container starts without an error.
        /// </summary>
        public ErrorMessageContainer(string errorMessage = null)
        {
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// The current error message
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// True if the container has an error, false otherwise
        /// </summary>
        public bool HasError
        {
            get
            {
                // An empty message counts as no error, just like null; a whitespace-only message
                // still counts as an error.
                return !String.IsNullOrEmpty(ErrorMessage);
            }
        }
    }
}
