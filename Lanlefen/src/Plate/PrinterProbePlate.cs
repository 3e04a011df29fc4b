/*
 * Describes a fixed consumable-holder plate of 127.5 by 85.3 by 36 mm whose single probe location
 * and six wells are built in code. Wells and probes are built on first access. Building the wells
 * also fills the per-well height table, so Wells must be read before bottomHeights;
 * GetHeightFromPos does this by calling GetWellFromPos first. Point queries map a plate position
 * to the first well whose shape contains it, relative to that well's wash position. The nested
 * Well adds a wash-well flag that WashWellSet filters on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlefen.Plate
{
    /// <summary>
    /// A class representing a plate for a printer consumable holder
    /// </summary>
    public class PrinterProbePlate : PlateBase, IProbePlate, IWashPlate
    {
        /// <summary>
        /// Plate dimensions in plate coordinates; DIM_Y is also used to flip Y when building UI
        /// locations, which measure Y from the opposite edge.
        /// </summary>
        private static Length PLATE_HEIGHT = Length.FromMillimeter(36);
        private static Length CONTENT_OFFSET = Length.FromMillimeter(10);
        private static Length DIM_X = Length.FromMillimeter(127.5);
        private static Length DIM_Y = Length.FromMillimeter(85.3);

        private IEnumerable<Well> wells;
        private IEnumerable<ProbeLocation> probes;
        /// <summary>
        /// Height per well in millimetres, keyed by the instances InitWells returns, so only wells
        /// taken from this plate's Wells will be found.
        /// </summary>
        private IDictionary<Well, double> bottomHeights;

        /// <summary>
        /// New instance of a printer consumables probe plate
        /// </summary>
        public PrinterProbePlate()
        {            
            // The PlateHeight getter below reads Size.Z, which the constructor sets to the same 36
            // mm, so both agree.
            PlateHeight = PLATE_HEIGHT;
            ContentOffset = CONTENT_OFFSET;
            Size = new Size3D(DIM_X, DIM_Y, PLATE_HEIGHT);

            Name = "3D Print Consumable Holder";
            Description = "Holder for 1 probes and 3D printing utils";
        }

        /// <inheritdoc/>
        public override Length PlateHeight
        {
            get { return Size.Z; }
        }

        /// <inheritdoc/>
        public override Length TravelHeight
        {
            // A fixed 10 mm above the 36 mm plate height, i.e. 46 mm, taken from the constant
            // rather than from Size.
            get { return PLATE_HEIGHT + Length.FromMillimeter(10); }
        }

        /// <inheritdoc/>
        public IWashWellCollection WashWellSet
        {
            // Builds a new collection on each call from the wells flagged as wash wells, which are
            // W1, W2 and W3 of the six built in InitWells.
            get { return new WashWellCollection(this, Wells.Where(w => w.IsWashWell)); }
        }

        /// <summary>
        /// Gets the well-slide probe locations
        /// </summary>
        /// <seealso cref="PrinterProbePlate"/>
        public IEnumerable<ProbeLocation> Probes
        {
            // Created on first read and cached; the sequence holds one location.
            get { return probes ?? (probes = InitProbeLocations()); }
        }

        /// <summary>
        /// Gets the area where washing should be done (= Washwell, e.g. reference slide)
        /// </summary>
        /// <value>The wash wells groups on the Plate, e.g. reference slide, pipette tip uptake etc.</value>
        /// <seealso cref="PrinterProbePlate"/>
        public IEnumerable<Well> Wells
        {
            // The first read builds the wells and, through the out parameter, bottomHeights, so
            // both fields describe the same Well instances.
            get { return wells ?? (wells = InitWells(out bottomHeights)); }
        }

        /// <inheritdoc/>
        public override PlateType Type
        {
            get { return PlateType.Probe; }
        }

        /// <inheritdoc/>
        public override IPlate Clone()
        {
            // The clone rebuilds its own wells lazily, so its Well objects are distinct from this
            // plate's and are keys only in its own height table.
            var clone = new PrinterProbePlate();
            clone.MergeFrom(this);
            return clone;
        }

        /// <inheritdoc/>
        public override void MergeFrom(IPlate p)
        {
            // Only another PrinterProbePlate is accepted; the actual merge is left to the base
            // class.
            if (!(p is PrinterProbePlate))
            {
                throw new System.ArgumentException("Argument is not of type " + GetType());
            }
            base.MergeFrom(p);
        }

        /// <inheritdoc/>
        public override bool ArePointsInSameArea(PlatePos2D a, PlatePos2D b)
        {
            // Point a decides the well; b is then tested against that same well's shape, relative
            // to its wash position, so points in different wells or outside all wells give false.
            Well wellOfA = GetWellFromPos(a);
            if (wellOfA == null)
            {
                return false;
            }

            return wellOfA.Shape.IsPointInShape(b - wellOfA.WashPosition);
        }

        /// <inheritdoc/>
        /// <exception cref="System.ArgumentException">Position is out of this Plate bounds.</exception>
        public override Length GetHeightFromPos(PlatePos2D bbOffset)
        {
            // A position outside every well yields null, and the dictionary indexer then throws
            // ArgumentNullException, which derives from the ArgumentException documented above.
            Well well = GetWellFromPos(bbOffset);            
            return Length.FromMillimeter(bottomHeights[well]);
        }

        /// <inheritdoc/>
        public override bool IsPointInSampleArea(PlatePos2D bbOffset)
        {
            return GetWellFromPos(bbOffset) != null;
        }

        /// <summary>
        /// Return the <see cref="Well"/> corresponding to the position or <c>null</c>
        /// </summary>
        /// <param name="pos">Position which matches the wash shape</param>
        /// <returns><see cref="Well"/></returns>
        private Well GetWellFromPos(PlatePos2D pos)
        {
            // Checks wells in list order (reference slide, cap holder, dry pads, W1 to W3) and
            // returns the first whose shape contains the position taken relative to the well's
            // wash position.
            return Wells.FirstOrDefault(well => well.Shape.IsPointInShape(pos - well.WashPosition));
        }

        /// <inheritdoc/>
        public override bool SnapInSampleArea(PlatePos2D pos, out PlatePos2D correctedPos)
        {
            // Only wells with at least one dimension below
            // PlateConstraints.MinShapeSizeForRelativePositioning take part; a well that is full
            // size on both axes is skipped, so a point inside it still ends with false and the
            // position unchanged.
            foreach (var well in Wells)
            {
                Length newXSize = well.Shape.Size.X;
                Length newYSize = well.Shape.Size.Y;
                bool sizeIsChanged = false;
                Length newPosX = pos.X;
                Length newPosY = pos.Y;

                // A too-narrow axis is widened to the minimum, and the result on that axis is
                // snapped to the well's wash position; the other axis keeps the input coordinate.
                // The cap holder, 8.5 - 7.64 = 0.86 mm wide, is such a case whenever the minimum
                // exceeds that width.
                if (newXSize < PlateConstraints.MinShapeSizeForRelativePositioning.X)
                {
                    newXSize = PlateConstraints.MinShapeSizeForRelativePositioning.X;
                    newPosX = well.WashPosition.X;
                    sizeIsChanged = true;
                }

                if (newYSize < PlateConstraints.MinShapeSizeForRelativePositioning.Y)
                {
                    newYSize = PlateConstraints.MinShapeSizeForRelativePositioning.Y;
                    newPosY = well.WashPosition.Y;
                    sizeIsChanged = true;
                }

                if (sizeIsChanged)
                {
                    // Example: the dry pads are 1 by 1 mm; if both minima exceed 1 mm, a point
                    // inside the enlarged shape of the same type around the wash position (63.35,
                    // 70.75) snaps to exactly that position.
                    Shape enlarged = well.Shape.GetShapeOfSameType(new Size2D(newXSize, newYSize));
                    PlatePos2D relPos = pos - well.WashPosition;
                    if (enlarged.IsPointInShape(relPos))
                    {
                        correctedPos = new PlatePos2D(newPosX, newPosY);
                        return true;
                    }
                }
                
            }
            // No well matched, so the input is returned unchanged.
            correctedPos = pos;
            return false;
        }

        /// <summary>
        /// Init the probe locations
        /// </summary>
        /// <returns>Enumerable of probe locations</returns>
        private static IEnumerable<ProbeLocation> InitProbeLocations()
        {
            var pos = PlatePos2D.FromMM(63.35, 18.47);
            // UI Y is measured from the other edge: 85.3 - 18.47 = 66.83 mm.
            var uiLoc = new System.Windows.Point(pos.X.ToMillimeter(), DIM_Y.ToMillimeter() - pos.Y.ToMillimeter());
       

            return new[] { new ProbeLocation(uiLoc, pos, "", Length.FromMillimeter(34.94)) };
        }

        /// <summary>
        /// Init the washwell locations
        /// </summary>
        /// <param name="wellHeights">output the heights of all the wells</param>
        /// <returns>wash well coordinates</returns>
        private static IEnumerable<Well> InitWells(out IDictionary<Well, double> wellHeights)
        {
            // Subtracted from the UI Y of the rectangles and wash wells, so this negative value
            // adds 1.57 mm to their UI Y; the dry pads do not use it.
            const double DirectFloorConstraint = -1.57;
            // Shapes are shrunk by these two lengths: heightConstraint in X and probeDiameter in Y
            // for the rectangles, and probeDiameter on both axes for the wash-well ellipse.
            Length heightConstraint = Length.FromMillimeter(7.64);
            Length probeDiameter = Length.FromMillimeter(14.14);
            wellHeights = new Dictionary<Well, double>(5);

            // ----------------- REFERENCE SLIDE -----------------

            Length refSlideWidth = Length.FromMillimeter(35.9) - heightConstraint;
            Length refSlideHeight = Length.FromMillimeter(78.7) - probeDiameter;            
            var refSlideLocation = new System.Windows.Point(22.7, 42);
            // The UI location is the shape's corner: X minus half the width, and the flipped Y
            // minus half the height. For the reference slide, 28.26 by 64.56 mm gives X = 22.7 -
            // 14.13 = 8.57 and Y = 85.3 - 42 + 1.57 - 32.28 = 12.59.
            var refSlideLocationRectifyingZero = new System.Windows.Point(refSlideLocation.X - (refSlideWidth / 2).ToMillimeter(),
                DIM_Y.ToMillimeter() - refSlideLocation.Y - DirectFloorConstraint - (refSlideHeight / 2).ToMillimeter());

            var referenceSlide = new Well(new Rectangle(new Size2D(refSlideWidth, refSlideHeight)), "reference slide", refSlideLocationRectifyingZero,
                PlatePos2D.FromMM(refSlideLocation), false);

            // Heights are plain millimetre values; GetHeightFromPos converts them with
            // Length.FromMillimeter.
            double heightOfReferenceSlideDuringWashing = 15.5;
            wellHeights.Add(referenceSlide, heightOfReferenceSlideDuringWashing);

            // ----------------- CAP HOLDER -----------------
            Length capHolderWidth = Length.FromMillimeter(8.5) - heightConstraint;
            Length capHolderHeight = Length.FromMillimeter(17.7)  - probeDiameter ;
            var capHolderLocation = new System.Windows.Point(63.35, 44.96);
            var capHolderLocationRectifyingZero = new System.Windows.Point(capHolderLocation.X - (capHolderWidth / 2).ToMillimeter(),
                DIM_Y.ToMillimeter() - capHolderLocation.Y - DirectFloorConstraint - (capHolderHeight / 2).ToMillimeter());
            
            var capHolder = new Well(new Rectangle(new Size2D(capHolderWidth, capHolderHeight)),
                "centering hole", capHolderLocationRectifyingZero, PlatePos2D.FromMM(capHolderLocation), false);

            double heightOfCapHolderDuringWashing = 14;            
            wellHeights.Add(capHolder, heightOfCapHolderDuringWashing);



            // ----------------- DRY PADS -----------------

            var dryPadSize = new Size2D(Length.FromMillimeter(1), Length.FromMillimeter(1));
            var dryPadSlideLocation = new System.Windows.Point(63.35, 70.75);
            // The dry pads skip DirectFloorConstraint: X = 63.35 - 0.5 = 62.85 and Y = 85.3 -
            // 70.75 - 0.5 = 14.05.
            var dryPadSlideLocationRectifyingZero = new System.Windows.Point(dryPadSlideLocation.X - (dryPadSize.X / 2).ToMillimeter(),
                DIM_Y.ToMillimeter() - dryPadSlideLocation.Y - (dryPadSize.Y / 2).ToMillimeter());
            var dryPadSlide = new Well(new Rectangle(dryPadSize),
                "dry pads", dryPadSlideLocationRectifyingZero, PlatePos2D.FromMM(dryPadSlideLocation), false);

            double heightOfDryPadsDuringWashing = 30.44;

            wellHeights.Add(dryPadSlide, heightOfDryPadsDuringWashing);

            // ----------------- WASH WELLS -----------------

            Length wellWidth = Length.FromMillimeter(19)- probeDiameter ;
            // One ellipse instance, 19 - 14.14 = 4.86 mm across, is shared by all three wash
            // wells.
            var washWellShape = new Ellipse(new Size2D(wellWidth, wellWidth));

            var washWellLocation1 = new System.Windows.Point(97.0, 66.5);
            // For W1: X = 97 - 2.43 = 94.57 and Y = 85.3 - 66.5 + 1.57 - 2.43 = 17.94.
            var washWellLocation1RectifyingZero = new System.Windows.Point(washWellLocation1.X - (wellWidth / 2).ToMillimeter(),
                DIM_Y.ToMillimeter() - washWellLocation1.Y - DirectFloorConstraint - (wellWidth / 2).ToMillimeter());

            
            var washWellLocation2 = new System.Windows.Point(109, 42.25);
            var washWellLocation2RectifyingZero = new System.Windows.Point(washWellLocation2.X - (wellWidth / 2).ToMillimeter(),
                DIM_Y.ToMillimeter() - washWellLocation2.Y - DirectFloorConstraint - (wellWidth / 2).ToMillimeter());

            
            var washWellLocation3 = new System.Windows.Point(97.0, 18.0);
            var washWellLocation3RectifyingZero = new System.Windows.Point(washWellLocation3.X - (wellWidth / 2).ToMillimeter(),
                DIM_Y.ToMillimeter() - washWellLocation3.Y - DirectFloorConstraint - (wellWidth / 2).ToMillimeter());

            var washWell1 = new Well(washWellShape, "W1",
                washWellLocation1RectifyingZero, PlatePos2D.FromMM(washWellLocation1), true);
            
            var washWell2 = new Well(washWellShape, "W2",
                washWellLocation2RectifyingZero, PlatePos2D.FromMM(washWellLocation2), true);

            
            var washWell3 = new Well(washWellShape, "W3",
                washWellLocation3RectifyingZero, PlatePos2D.FromMM(washWellLocation3), true);

            double heightOfWashWellDuringWashing = 20;

            wellHeights.Add(washWell1, heightOfWashWellDuringWashing);
            wellHeights.Add(washWell2, heightOfWashWellDuringWashing);
            wellHeights.Add(washWell3, heightOfWashWellDuringWashing);

            // This order is the search order of GetWellFromPos and SnapInSampleArea, so where
            // shapes overlap the earlier well wins.
            return new List<Well> { referenceSlide, capHolder, dryPadSlide, washWell1, washWell2, washWell3 };
        }

        /// <summary>
        /// Represents a single well of a <see cref="PrinterProbePlate"/>
        /// </summary>
        /// <seealso cref="IWashWell" />
        public class Well : UserPlateWashWell
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Well"/> class.
            /// </summary>
            /// <param name="shape">The <see cref="Shape"/>.</param>
            /// <param name="uiName">Name of the UI.</param>
            /// <param name="uiLocation">Location of the UI.</param>
            /// <param name="targetPosition">The target position.</param>
            /// <param name="isWashWell">if set to <c>true</c> [is wash well].</param>
            /// <seealso cref="PrinterProbePlate"/>
            /// <seealso cref="Shape"/>
            public Well(Shape shape, string uiName, System.Windows.Point uiLocation, PlatePos2D targetPosition, bool isWashWell) : 
                base("PrinterProbePlate", shape, uiName, uiLocation, targetPosition)
            {
                // Every Well passes the plate name "PrinterProbePlate" to its base, so
                // IsMergedFrom matches wells of two such plates by UI name alone.
                IsWashWell = isWashWell;
            }

            /// <summary>
            /// Gets a value indicating whether this instance is wash well.
            /// </summary>
            /// <value><c>true</c> if this instance is wash well; otherwise, <c>false</c>.</value>
            /// <seealso cref="UserPlateWashWell"/>
            internal bool IsWashWell { get; private set; }
        }
    }
}
