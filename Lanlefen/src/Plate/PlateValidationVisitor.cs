using System.Collections.Generic;
using System.Threading;

namespace Lanlefen.Plate
{
    /// <summary>
    /// Visitor used for checking, whether all elements of a plate are within valid boundaries.
    /// </summary>
    /// <seealso cref="IPlateVisitor" />
    public class PlateValidationVisitor : IPlateVisitor
    {
        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is cancelled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is cancelled; otherwise, <c>false</c>.
        /// </value>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        private bool IsRunning { get { return !IsCancelled && IsValid; } }

        /// <summary>
        /// Gets or sets the size of the plate.
        /// </summary>
        /// <value>
        /// The size of the plate.
        /// </value>
        private Size3D PlateSize { get; set; }

        /// <summary>
        /// Gets or sets the parents for pattern.
        /// </summary>
        /// <value>
        /// The parents for pattern.
        /// </value>
        private Dictionary<Pattern, Shape> ParentsForPattern { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateValidationVisitor"/> class.
        /// </summary>
        /// <param name="token">The <see cref="CancellationToken"/>.</param>
        /// <seealso cref="System.Threading.CancellationToken"/>
        public PlateValidationVisitor(CancellationToken token)
        {
            // Cancellation may arrive from another thread while visiting; the callback forces
            // invalid so that IsRunning stops further checks.
            token.Register(() =>
            {
                IsValid = false;
                IsCancelled = true;
            });
            // A token that is already cancelled starts the visitor as invalid and cancelled.
            IsCancelled = token.IsCancellationRequested;
            IsValid = !IsCancelled;
            ParentsForPattern = new Dictionary<Pattern, Shape>();
        }

        /// <inheritdoc />
        public void Visit(UserPlate element)
        {
            if (!IsRunning)
            {
                return;
            }

            PlateSize = element.Size;
        }

        /// <inheritdoc />
        public void Visit(ZLayer element)
        {
            if (!IsRunning)
            {
                return;
            }

            // A layer must lie strictly below the plate height; a layer equal to Z is invalid.
            IsValid &= element.ZLevel < PlateSize.Z;
        }

        /// <inheritdoc />
        public void Visit(Pattern element)
        {
            if (!IsRunning)
            {
                return;
            }

            Shape parent = null;
            // A pattern nested in a shape is checked against that shape's lower-left corner (minus
            // half its size). A top-level pattern must have a positive origin.
            PlatePos2D parentOffset = ParentsForPattern.TryGetValue(element, out parent)
                ? new PlatePos2D(parent.Size.X / -2.0, parent.Size.Y / -2.0)
                : new PlatePos2D(Length.Zero, Length.Zero);

            // All bounds are strict, so a pattern touching the plate edge or the parent corner
            // counts as invalid.
            this.IsValid &= IsValid && !DoShapesOverlap(element) &&
                            element.BoundingBoxSize.X + element.BoundingBoxOrigin.X < PlateSize.X &&
                            element.BoundingBoxSize.Y + element.BoundingBoxOrigin.Y < PlateSize.Y &&
                            element.BoundingBoxOrigin.X > parentOffset.X &&
                            element.BoundingBoxOrigin.Y > parentOffset.Y;
        }

        /// <inheritdoc />
        public void Visit(Shape element)
        {
            if (!IsRunning)
            {
                return;
            }

            IsValid &= DoPointsFitIntoShape(element);

            if (element.Points != null)
            {
                // Registration happens while the shape is visited, before Pattern.Accept reaches
                // its nested points pattern; the lookup in Visit(Pattern) depends on that order.
                // Adding the same Points instance twice throws.
                ParentsForPattern.Add(element.Points, element);
            }
        }

        /// <inheritdoc />
        public void Visit(Point element)
        {
            // do nothing here
        }

        /// <summary>
        /// Determines whether [shapes overlap] [the specified pattern].
        /// </summary>
        /// <param name="pattern">The <see cref="Pattern"/>.</param>
        /// <returns><c>true</c> if the proper space between the shapes is not set; otherwise <c>false</c>.</returns>
        private bool DoShapesOverlap(Pattern pattern)
        {
            // A single repetition never overlaps itself on that axis; otherwise the spacing must
            // exceed the repeatable's size, so spacing equal to the size counts as overlap.
            var overlapInX = pattern.XRepetition != 1 && pattern.XSpacing <= pattern.Repeatable.Size.X;
            var overlapInY = pattern.YRepetition != 1 && pattern.YSpacing <= pattern.Repeatable.Size.Y;

            return overlapInX || overlapInY;
        }

        /// <summary>
        /// Determines whether [the points fit into shape] [the specified shape].
        /// </summary>
        /// <param name="shape">The <see cref="Shape"/>.</param>
        /// <returns><c>true</c>if the points fit into the shape; otherwise, <c>false</c>.</returns>
        private bool DoPointsFitIntoShape(Shape shape)
        {
            // A shape with no nested points trivially passes.
            if (shape.Points == null)
            {
                return true;
            }

            var topLeft = new PlatePos2D(shape.Points.Position.X, shape.Points.Position.Y);
            var topRight = new PlatePos2D(shape.Points.Position.X, shape.Points.Position.Y + shape.Points.BoundingBoxSize.Y);
            var bottomLeft = new PlatePos2D(shape.Points.Position.X + shape.Points.BoundingBoxSize.X, shape.Points.Position.Y);
            var bottomRight = new PlatePos2D(shape.Points.Position.X + shape.Points.BoundingBoxSize.X,
                shape.Points.Position.Y + shape.Points.BoundingBoxSize.Y);

            // Only the four corners of the points' bounding box are tested, so a non-convex shape
            // could pass while interior points fall outside it.
            return shape.IsPointInShape(topLeft) && shape.IsPointInShape(topRight) && shape.IsPointInShape(bottomLeft) &&
                   shape.IsPointInShape(bottomRight);
        }
    }
}
