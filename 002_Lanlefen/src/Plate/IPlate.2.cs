namespace Lanlefen.Plate
{
    /// <summary>
    /// Common interface for plates.
    /// </summary>
    public interface IPlate 
    {
        /// <summary>
        /// Plate name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Plate description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Returns the plate type.
        /// </summary>
        PlateType Type { get; }

        /// <summary>
        /// Returns the size of the plate.
        /// </summary>
        Size3D Size { get; }

        /// <summary>
        /// Height of the plate surface.
        /// </summary>
        Length PlateHeight { get; set; }

        /// <summary>
        /// Travel height of the plate.
        /// </summary>
        Length TravelHeight { get; set; }

        /// <summary>
        /// Offset of the content relative to the worktable origin.
        /// </summary>
        Length ContentOffset { get; set; }

        /// <summary>
        /// Returns a clone of the plate.
        /// </summary>
        IPlate Clone();

        /// <summary>
        /// Merges parameters from another plate.
        /// </summary>
        void MergeFrom(IPlate p);

        /// <summary>
        /// Gets the height of the plate's content depending on the position.
        /// </summary>
        /// <remarks>for probe plates this will return the probe height</remarks>
        Length GetHeightFromPos(PlatePos2D pos);

        /// <summary>
        /// Checks whether the position passed is inside the sample area of the plate.
        /// </summary>
        /// <remarks>options and measuring areas are not considered in this check</remarks>
        bool IsPointInSampleArea(PlatePos2D bbOffset);

        /// <summary>
        /// Returns true if the two points are in the same area on the plate (outside or inside the sample area).
        /// </summary>
        bool ArePointsInSameArea(PlatePos2D a, PlatePos2D b);

        /// <summary>
        /// Returns true if the position in on the plate.
        /// </summary>
        /// <remarks>if true, the is correctedPosition set to the original position</remarks>
        /// <remarks>if false, the correced position is set to a position which is closer to the plate</remarks>
        bool SnapInSampleArea(PlatePos2D bbOffset, out PlatePos2D correctedPos);
    }
}
