namespace Lanlefen.Plate
{
    /// <summary>
    /// The type of a given plate.
    /// </summary>
    public enum PlateType
    {
        /// <summary>
        /// Default type: no plate is in use.
        /// </summary>
        Empty,

        /// <summary>
        /// Probe plate: contains centering and measurements locations.
        /// </summary>
        Probe,

        /// <summary>
        /// Default plate: hardcoded dimensions.
        /// </summary>
        Default,

        /// <summary>
        /// Presentation default type: defined location and size.
        /// </summary>
        Custom,

        /// <summary>
        /// Working plate: well defined for simulation and analysis.
        /// </summary>
        Debug,
    }
}
