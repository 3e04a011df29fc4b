using System;

namespace Lanlefen.Controls
{
    /// <summary>
    /// Default interface to unify the closing event of a modal overlay.
    /// </summary>
    public interface IModalOverlayContentManager
    {
        /// <summary>
        /// event triggered when the dialog is requested to close
        /// </summary>
        event EventHandler<CloseRequestArgs> CloseRequested;
    }
}
