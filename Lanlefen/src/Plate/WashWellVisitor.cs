using System.Collections.Generic;
using System.Windows;

namespace Lanlefen.Plate
{
    /// <summary>
    /// Visitor used for finding washwells
    /// </summary>
    /// <seealso cref="IPlateVisitor" />
    public class WashWellVisitor : IPlateVisitor
    {
        /// <summary>
        /// Gets or sets the size of the plate.
        /// </summary>
        /// <value>
        /// The size of the plate.
        /// </value>
        private Size3D PlateSize { get; set; }

        /// <summary>
        /// Gets or sets the name of the plate.
        /// </summary>
        /// <value>
        /// The name of the plate.
        /// </value>
        private string PlateName { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is cancelled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is cancelled; otherwise, <c>false</c>.
        /// </value>
        public bool IsCancelled { get { return false; } }

        /// <summary>
        /// Gets or sets the wash wells.
        /// </summary>
        /// <value>
        /// The wash wells.
        /// </value>
        public List<IWashWell> WashWells { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WashWellVisitor"/> class.
        /// </summary>
        public WashWellVisitor()
        {
            WashWells = new List<IWashWell>();
        }

        /// <inheritdoc />
        public void Visit(Point element)
        {
            // do nothing, no shapes in here!
        }

        /// <inheritdoc />
        public void Visit(Shape element)
        {
            // do nothing, no shapes in here!
        }

        /// <inheritdoc />
        public void Visit(ZLayer element)
        {
            // do nothing, no ZLayer in here!
        }

        /// <inheritdoc />
        public void Visit(UserPlate element)
        {
            // all we are interested in
            PlateSize = element.Size;
            // Visit(UserPlate) must come before any Pattern visit, since Visit(Pattern) reads
            // PlateSize and PlateName.
            PlateName = element.Name;
        }

        /// <inheritdoc />
        public void Visit(Pattern element)
        {
            // Point patterns produce no wash wells; only shape patterns do.
            var shape = element.Repeatable as Shape;
            if (shape == null)
            {
                return;
            }

            for (int x = 0; x < element.XRepetition; ++x)
            {
                for (int y = 0; y < element.YRepetition; ++y)
                {
                    // get origin of wash well
                    PlatePos2D pos = Shape.GetOrigin(element, x + 1, y + 1);
                    // The UI position is the top-left of the shape, with Y flipped against the
                    // plate depth as the fixed wells do.
                    var uiPos = new PlatePos2D(pos.X - shape.Size.X / 2.0,
                        PlateSize.Y - (pos.Y + shape.Size.Y / 2.0));

                    WashWells.Add(new UserPlateWashWell(PlateName, shape, uiPos.ToMM(), pos));
                }
            }
        }
    }
}
