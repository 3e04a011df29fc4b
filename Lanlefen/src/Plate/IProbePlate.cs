using System.Collections.Generic;

namespace Lanlefen.Plate
{
    /// <summary>
    /// Common interface for probe plates.
    /// </summary>
    public interface IProbePlate : IPlate
    {
        /// <summary>
        /// Enumerator for all probe locations.
        /// </summary>
        IEnumerable<ProbeLocation> Probes { get; }
    }
}
