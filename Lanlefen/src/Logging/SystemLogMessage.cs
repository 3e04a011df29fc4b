namespace Lanlefen.Logging
{
    /// <summary>
    /// Log messages for application base.
    /// </summary>
    public enum SystemLogMessage
    {
        /// <summary>
        /// The values are grouped in blocks of 16: console, UI actions, software flavor. New codes
        /// belong in the matching block, and existing values should stay fixed so logged codes keep
        /// their meaning.
        /// </summary>
        Console_Opened = 0,
        Console_CommandExecuted = 1,

        Action_PrepareUI = 16,
        Action_ResetUI = 17,

        SoftwareFlavor = 32,
        UserConfirmedBetaMode = 33
    }
}
