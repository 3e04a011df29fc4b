/*
 * Defines a plate shape with a non-negative size and an optional grid of points, held as a
 * Pattern. It also does the geometry that places repeated shapes and their points on the plate.
 * Visitors walk the shape before its point pattern. Serialize writes the runtime type name and
 * both sizes as attributes, and Deserialize uses them to rebuild the matching subclass. The static
 * helpers turn a pattern's 1-based repetition indexes into plate positions, and GetNearestPoint
 * uses that placement to pick the grid point nearest a target.
 */
namespace Lanlefen.Plate
{
    using System;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;

    public abstract class Shape : IRepeatable, IElement
    {
        protected Pattern points;

        protected Size2D size;

        public Pattern Points
        {
            get
            {
                return this.points;
            }

            set
            {
                this.points = value;
            }
        }

        public Size2D Size
        {
            get
            {
                return this.size;
            }

            set
            {
                // Zero is allowed on either axis. Only negative lengths are rejected.
                if (value.X < Length.Zero || value.Y < Length.Zero)
                {
                    throw new ArgumentOutOfRangeException("Size", "Cannot contain negative lengths.");
                }

                this.size = value;
            }
        }

        public Shape(Size2D size)
        {
            this.Size = size;
        }

        public Shape(Size2D size, Pattern points)
            : this(size)
        {
            this.Points = points;
        }

        public void Accept(IPlateVisitor visitor)
        {
            // Cancellation is checked again after visiting the shape itself, so a visitor that
            // cancels during Visit keeps the point pattern from being walked.
            if (visitor.IsCancelled)
            {
                return;
            }

            visitor.Visit(this);
            if (this.Points != null && !visitor.IsCancelled)
            {
                this.Points.Accept(visitor);
            }
        }

        public void Serialize(XmlDocument doc, XmlElement parentNode)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            if (parentNode == null)
            {
                throw new ArgumentNullException("parentNode");
            }

            var shapeElement = doc.CreateElement("Shape");
            // The full runtime type name is stored so Deserialize can recreate the concrete
            // subclass. The sizes use Length.ToString under the thread's current culture, so their
            // text depends on whatever culture the caller has set.
            shapeElement.SetAttribute("Type", this.GetType().ToString());
            shapeElement.SetAttribute("Size.X", this.Size.X.ToString());
            shapeElement.SetAttribute("Size.Y", this.Size.Y.ToString());

            if (this.Points != null)
            {
                this.Points.Serialize(doc, shapeElement);
            }

            parentNode.AppendChild(shapeElement);
        }

        public static Shape Deserialize(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Pattern pointPattern = null;
            var patternElement = element.Element("Pattern");
            if (patternElement != null)
            {
                pointPattern = Pattern.Deserialize(patternElement);
            }

            // The type is looked up by name in the executing assembly, and the constructor taking
            // a Size2D and a Pattern is invoked. pointPattern stays null when there is no Pattern
            // child element.
            return (Shape)Activator.CreateInstance(
                Assembly.GetExecutingAssembly().GetType(element.Attribute("Type").Value),
                new Size2D(Length.FromUnitString(element.Attribute("Size.X").Value), Length.FromUnitString(element.Attribute("Size.Y").Value)),
                pointPattern);
        }

        public static PlatePos2D GetBoundingBoxOrigin(Pattern context, int xRepetition, int yRepetition)
        {
            PlatePos2D origin = GetOrigin(context, xRepetition, yRepetition);

            // Subtracts half the shape size from its position to get the bounding-box corner.
            // Example: origin X 28 mm with a shape 6 mm wide gives 25 mm.
            var x = origin.X - context.Repeatable.Size.X / 2d;
            var y = origin.Y - context.Repeatable.Size.Y / 2d;

            return new PlatePos2D(x, y);
        }

        public static PlatePos2D GetOrigin(Pattern context, int xRepetition, int yRepetition)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.YRepetition < yRepetition)
            {
                throw new ArgumentOutOfRangeException("yRepetition");
            }

            if (context.XRepetition < xRepetition)
            {
                throw new ArgumentOutOfRangeException("xRepetition");
            }

            if (!(context.Repeatable is Shape))
            {
                throw new ArgumentException("Pattern must contain a shape", "context");
            }

            // Repetitions are 1-based, so repetition 1 sits exactly at the pattern position.
            // Example: Position.X 10 mm, XSpacing 9 mm and xRepetition 3 give 10 + 9 × 2 = 28 mm.
            var xOffset = context.XSpacing * (double)(xRepetition - 1);
            var yOffset = context.YSpacing * (double)(yRepetition - 1);
            return new PlatePos2D(context.Position.X + xOffset, context.Position.Y + yOffset);
        }

        /// <summary>
        /// Without points the shape origin is the answer. Otherwise the start candidate is the
        /// first grid point, and a later grid point only wins if it lies strictly closer to the
        /// target.
        /// </summary>
        public PlatePos2D GetNearestPoint(PlatePos2D originShape, PlatePos2D point)
        {
            if (this.Points == null)
            {
                return originShape;
            }

            var currentNearestPoint = Point.GetOrigin(originShape, this.Points, 1, 1);

            for (var xRepetition = 1; xRepetition <= this.Points.XRepetition; xRepetition++)
            {
                for (var yRepetition = 1; yRepetition <= this.Points.YRepetition; yRepetition++)
                {
                    var origin = Point.GetOrigin(originShape, this.Points, xRepetition, yRepetition);

                    // Squared distances in millimetres are compared without a square root, which
                    // keeps the same ordering. On a tie the point found earlier is kept, scanning
                    // columns outer and rows inner.
                    var currentDistance = Math.Pow((currentNearestPoint.X - point.X).ToMillimeter(), 2) +
                        Math.Pow((currentNearestPoint.Y - point.Y).ToMillimeter(), 2);
                    var newDistance = Math.Pow((origin.X - point.X).ToMillimeter(), 2) + Math.Pow((origin.Y - point.Y).ToMillimeter(), 2);
                    if (currentDistance > newDistance)
                    {
                        currentNearestPoint = origin;
                    }
                }
            }

            return currentNearestPoint;
        }

        public abstract bool IsPointInShape(PlatePos2D point);
    }
}
