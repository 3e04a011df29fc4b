using System.Collections.Generic;
using System.Collections;
using System.Windows;

namespace Lanlefen.Plate
{
    /// <summary>
    /// Common interface for wash plates.
    /// </summary>
    public interface IWashPlate : IPlate
    {
        /// <summary>
        /// Returns the wash well collection.
        /// </summary>
        IWashWellCollection WashWellSet { get; }
    }

    /// <summary>
    /// Wash well values and location.
    /// </summary>
    public interface IWashWell
    {
        /// <summary>
        /// the name of the wash well in the user interface.
        /// </summary>
        string UIName { get; }

        /// <summary>
        /// normalized user interface location relative.
        /// </summary>
        System.Windows.Point UILocation { get; }

        /// <summary>
        /// the position relative to the origin.
        /// </summary>
        PlatePos2D WashPosition { get; }

        /// <summary>
        /// Compares this well with another one, matching IPlate.MergeFrom for wash plates.
        /// </summary>
        bool IsMergedFrom(IWashWell other);
    }

    /// <summary>
    /// Enumerator collection of wash wells
    /// </summary>
    public interface IWashWellCollection : IEnumerable<IWashWell>
    {
        /// <summary>
        /// The collection's overall dimensions, as opposed to the position of each well.
        /// </summary>
        double Height { get; }
        double Width { get; }
    }
}
