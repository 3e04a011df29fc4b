using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Lanlefen.Plate
{
    /// <summary>
    /// Class representing a collection of <see cref="IRepeatable"/> which can be aligned in X-Y direction.
    /// </summary>
    /// <seealso cref="IElement" />
    public class Pattern : IElement
    {
        private string name;

        private int xRepetition;

        private Length xSpacing;

        private int yRepetition;

        private Length ySpacing;

        private IRepeatable repeatable;

        /// <summary>
        /// Gets or sets the name of the <see cref="Pattern"/>.
        /// </summary>
        /// <value>
        /// The name. Cannot be <c>null</c>!.
        /// </value>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="value"/>  is <c>NULL</c></exception>
        public string Name
        {
            get { return name; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Name");
                }
                name = value;
            }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position where the <see cref="Pattern"/> starts.
        /// </value>
        public PlatePos2D Position { get; set; }

        /// <summary>
        /// Gets or sets the x repetition.
        /// </summary>
        /// <value>
        /// The x repetition.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">Must be greater than or equal to 1.</exception>
        public int XRepetition
        {
            get { return xRepetition; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("XRepetition", "Must be greater than or equal to 1.");
                }
                xRepetition = value;
            }
        }

        /// <summary>
        /// Gets or sets the x axis spacing.
        /// </summary>
        /// <value>
        /// The x axis spacing.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">Cannot be negative.</exception>
        public Length XSpacing
        {
            get { return xSpacing; }
            set
            {
                if (value < Length.Zero)
                {
                    throw new ArgumentOutOfRangeException("XSpacing", "Cannot be negative.");
                }

                xSpacing = value;
            }
        }

        /// <summary>
        /// Gets or sets the y repetition.
        /// </summary>
        /// <value>
        /// The y repetition.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">Must be greater than or equal to 1.</exception>
        public int YRepetition
        {
            get { return yRepetition; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("YRepetition", "Must be greater than or equal to 1.");
                }
                yRepetition = value;
            }
        }

        /// <summary>
        /// Gets or sets the y axis spacing.
        /// </summary>
        /// <value>
        /// The y axis spacing.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">Cannot be negative.</exception>
        public Length YSpacing
        {
            get { return ySpacing; }
            set
            {
                if (value < Length.Zero)
                {
                    throw new ArgumentOutOfRangeException("YSpacing", "Cannot be negative.");
                }
                ySpacing = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IRepeatable"/>.
        /// </summary>
        /// <value>
        /// Can either contain a <see cref="Shape"/> or a set of <see cref="Point"/>s.
        /// </value>
        /// <remarks>
        /// Use the polymorphism of <see cref="IRepeatable"/> with <see cref="Point"/> 
        /// and <see cref="Shape"/>, to create patterns of shapes or patterns of points.
        /// </remarks>
        public IRepeatable Repeatable
        {
            get { return repeatable; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Repeatable");
                }
                repeatable = value;
            }
        }

        /// <summary>
        /// Gets the bounding box size.
        /// </summary>
        /// <value>
        /// The bounding box size <see cref="Size2D"/>.
        /// </value>
        public Size2D BoundingBoxSize
        {
            get
            {
                // The size spans from the first to the last repetition edge. For example, 3
                // repetitions at 5 mm spacing of a 2 mm shape gives 5*2 + 2 = 12 mm.
                return new Size2D(xSpacing*(xRepetition - 1) + repeatable.Size.X,
                    ySpacing*(yRepetition - 1) + repeatable.Size.Y);
            }
        }

        /// <summary>
        /// Gets the bounding box origin.
        /// </summary>
        /// <value>
        /// The bounding box origin.
        /// </value>
        public PlatePos2D BoundingBoxOrigin
        {
            get { return new PlatePos2D(BoundingBoxLeft, BoundingBoxBottom); }
        }

        /// <summary>
        /// Gets the bounding box left.
        /// </summary>
        /// <value>
        /// The bounding box left.
        /// </value>
        private Length BoundingBoxLeft
        {
            // Position is the centre of the first repetition, so the left edge lies half the
            // repeatable's width to its left.
            get { return Position.X - Repeatable.Size.X/2.0; }
        }

        /// <summary>
        /// Gets the bounding box bottom.
        /// </summary>
        /// <value>
        /// The bounding box bottom.
        /// </value>
        private Length BoundingBoxBottom
        {
            get { return Position.Y - Repeatable.Size.Y/2.0; }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Pattern"/> class.
        /// </summary>
        /// <param name="name">The name.Cannot be null.</param>
        /// <param name="position">The position.</param>
        /// <param name="xRepetition">The x repetition.</param>
        /// <param name="yRepetition">The y repetition.</param>
        /// <param name="xSpacing">The x spacing.</param>
        /// <param name="ySpacing">The y spacing.</param>
        /// <param name="repeatable">The <see cref="IRepeatable"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// XRepetition
        /// or
        /// YRepetition
        /// or
        /// YSpacing
        /// Cannot be negative.
        /// </exception>
        /// <exception cref="ArgumentNullException">name</exception>
        public Pattern(string name, PlatePos2D position, int xRepetition, int yRepetition, Length xSpacing,
            Length ySpacing, 
            IRepeatable repeatable)
        {
            // Setters run in this order, so a bad repetition count throws before the spacing or
            // repeatable is checked.
            Name = name;
            Position = position;
            XRepetition = xRepetition;
            YRepetition = yRepetition;
            XSpacing = xSpacing;
            YSpacing = ySpacing;
            Repeatable = repeatable;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pattern"/> class.
        /// </summary>
        /// <param name="name">The name. Cannot be null.</param>
        /// <param name="pos">The position.</param>
        /// <param name="repeatable">The <see cref="IRepeatable"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// XRepetition
        /// or
        /// YRepetition
        /// or
        /// YSpacing
        /// Cannot be negative.
        /// </exception>
        /// <exception cref="ArgumentNullException">name</exception>
        public Pattern(string name, PlatePos2D pos, IRepeatable repeatable) : this(name, pos, 1, 1, Length.Zero, Length.Zero, repeatable)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pattern"/> with an empty <see cref="Name"/>
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="repeatable">The <see cref="IRepeatable"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// XRepetition
        /// or
        /// YRepetition
        /// or
        /// YSpacing
        /// Cannot be negative.
        /// </exception>
        public Pattern(PlatePos2D pos, IRepeatable repeatable) : this(string.Empty, pos, repeatable)
        { }

        /// <summary>
        /// Determines whether the given <see cref="PlatePos2D"/> is within the bounding box of this <see cref="Pattern"/>.
        /// </summary>
        /// <param name="point">The <see cref="PlatePos2D"/>.</param>
        /// <returns><c>true</c> if point is within the bounding box; <c>false</c> otherwise.</returns>
        public bool IsPointInPattern(PlatePos2D point)
        {
            // The edges are inclusive, so a point exactly on the bounding box border counts as
            // inside.
            return (BoundingBoxOrigin.X <= point.X && BoundingBoxOrigin.X + BoundingBoxSize.X >= point.X) &&
                   (BoundingBoxOrigin.Y <= point.Y && BoundingBoxOrigin.Y + BoundingBoxSize.Y >= point.Y);
        }

        /// <summary>
        /// Determines whether [is point in shape] [the specified point].
        /// </summary>
        /// <param name="point">The <see cref="PlatePos2D"/>.</param>
        /// <param name="xRep">The x rep.</param>
        /// <param name="yRep">The y rep.</param>
        /// <returns><c>true</c> if point becomes a part of the probe array; <c>false</c> otherwise.</returns>
        public bool IsPointInShape(PlatePos2D point, int xRep, int yRep)
        {
            var shape = Repeatable as Shape;

            if (shape == null)
            {
                return false;
            }

            var pos = Shape.GetOrigin(this, xRep, yRep);
            return shape.IsPointInShape(point - pos);
        }

        /// <summary>
        /// Determines whether the given <see cref="PlatePos2D"/> is within any of the patterns <c>shapes</c>.
        /// </summary>
        /// <param name="point">The <see cref="PlatePos2D"/>.</param>
        /// <returns><c>true</c> if point is within any of the shapes; <c>false</c> otherwise.</returns>
        public bool IsPointInAnyShape(PlatePos2D point)
        {
            return GetShape(point, out _, out _);
        }

        /// <summary>
        /// Determines whether the given <see cref="PlatePos2D"/> is within any of the patterns <c>shapes</c>.
        /// </summary>
        /// <param name="point">The <see cref="PlatePos2D"/>.</param>
        /// <param name="xRep">The x repetition.</param>
        /// <param name="yRep">The y repetition.</param>
        /// <returns><c>true</c> if point is within any of the shapes; <c>false</c> otherwise.</returns>
        public bool GetShape(PlatePos2D point, out int xRep, out int yRep)
        {
            return GetShapeOrigin(point, out xRep, out yRep, out _);
        }

        /// <summary>
        /// Determines whether the given <see cref="PlatePos2D"/> is within any of the patterns <c>shapes</c>.
        /// <paramref name="point"/> is then also set to be a point within the shape(s).
        /// </summary>
        /// <param name="point">The <see cref="PlatePos2D"/>.</param>
        /// <param name="correctedPoint">The corrected <see cref="PlatePos2D"/> which will be within any of the shapes.</param>
        /// <returns><c>true</c> if point is within any of the shapes; <c>false</c> otherwise.</returns>
        public bool SnapToPointInShape(PlatePos2D point, out PlatePos2D correctedPoint)
        {
            PlatePos2D origin;
            bool found = GetShapeOrigin(point, out _, out _, out origin);
            if (found)
            {
                correctedPoint = origin;
            }
            else
            {
                correctedPoint = point;
            }
            return found;
        }

        /// <summary>
        /// Finds the nearest shape point in pattern.
        /// </summary>
        /// <param name="platePos">The plate position.</param>
        /// <param name="xRep">The x repetition.</param>
        /// <param name="yRep">The y repetition.</param>
        /// <returns><c>true</c> if a nearest point was found; <c>false</c> otherwise.</returns>
        public bool FindNearestPoint(PlatePos2D platePos, out int xRep, out int yRep)
        {
            if (FindNearestPointInternal(platePos, out xRep, out yRep))
            {
                // The Y index is mirrored, count - (index - 1), so 1 maps to the last row; X is
                // not mirrored.
                yRep = ((Shape)Repeatable).Points.YRepetition - (yRep - 1);
                return true;
            }
            return false;
        }

        /// <inheritdoc />
        public void Accept(IPlateVisitor visitor)
        {
            if (visitor.IsCancelled)
            {
                return;
            }

            visitor.Visit(this);

            // Re-checked because Visit may have triggered cancellation.
            if (!visitor.IsCancelled)
            {
                Repeatable.Accept(visitor);
            }
        }
        
        /// <inheritdoc />
        public void Serialize(XmlDocument doc, XmlNode parentNode)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            if (parentNode == null)
            {
                throw new ArgumentNullException("parentNode");
            }

            XmlElement node = doc.CreateElement("Pattern");

            node.SetAttribute("Name", Name.Trim());
            node.SetAttribute("Pos.X", Position.X.ToString());
            node.SetAttribute("Pos.Y", Position.Y.ToString());
            node.SetAttribute("XRepetition", XRepetition.ToString());
            node.SetAttribute("YRepetition", YRepetition.ToString());
            node.SetAttribute("XSpacing", XSpacing.ToString());
            node.SetAttribute("YSpacing", YSpacing.ToString());
            repeatable.Serialize(doc, node);

            parentNode.AppendChild(node);
        }

        /// <summary>
        /// Deserializes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Deserialized <see cref="Pattern"/></returns>
        /// <exception cref="ArgumentNullException">element</exception>
        public static Pattern Deserialize(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            IRepeatable repeatable = null;
            // Any child element marks a shape pattern. When there is no Shape child,
            // Shape.Deserialize receives null.
            if (element.HasElements)
            {
                repeatable = Shape.Deserialize(element.Element("Shape"));
            }
            else
            {
                repeatable = new Point();
            }

            return new Pattern(element.Attribute("Name").Value,
                new PlatePos2D(Length.FromUnitString(element.Attribute("Pos.X").Value),
                    Length.FromUnitString(element.Attribute("Pos.Y").Value)),
                Convert.ToInt32(element.Attribute("XRepetition").Value),
                Convert.ToInt32(element.Attribute("YRepetition").Value),
                Length.FromUnitString(element.Attribute("XSpacing").Value),
                Length.FromUnitString(element.Attribute("YSpacing").Value), repeatable);
        }

        /// <summary>
        /// Determines whether the given <see cref="PlatePos2D"/> is within any of the patterns <c>shapes</c>.
        /// </summary>
        /// <param name="point">The <see cref="PlatePos2D"/>.</param>
        /// <param name="xRep">The x repetition.</param>
        /// <param name="yRep">The y repetition.</param>
        /// <param name="origin">The shape origin.</param>
        /// <returns><c>true</c> if point is within any of the shapes; <c>false</c> otherwise.</returns>
        private bool GetShapeOrigin(PlatePos2D point, out int xRep, out int yRep, out PlatePos2D origin)
        {
            var shape = Repeatable as Shape;

            if (shape == null)
            {
                xRep = 0;
                yRep = 0;
                origin = PlatePos2D.Zero;
                return false;
            }

            // Offsets are measured from the bounding-box edge, not the centre, so integer division
            // yields the 0-based cell the point falls in.
            double xOffset = (point.X - BoundingBoxLeft).ToMicrometer();
            double yOffset = (point.Y - BoundingBoxBottom).ToMicrometer();

            int xRepetition = 0;
            int yRepetition = 0;
            // With a single repetition the spacing may be zero, so division is skipped to avoid a
            // divide by zero.
            if (XRepetition > 1)
            {
                // The index is kept below the count, so a point on the far edge of the bounding box
                // falls in the last cell.
                xRepetition = Math.Min((int) (xOffset/XSpacing.ToMicrometer()), XRepetition - 1);
            }

            if (YRepetition > 1)
            {
                yRepetition = Math.Min((int) (yOffset/YSpacing.ToMicrometer()), YRepetition - 1);
            }

            xRep = xRepetition + 1;
            yRep = yRepetition + 1;

            origin = Shape.GetOrigin(this, xRep, yRep);
            // Being inside the cell is not enough; the point must also lie within the actual shape
            // at that cell.
            return shape.IsPointInShape(point - origin);
        }

        /// <summary>
        /// Finds the nearest shape point in pattern internally.
        /// </summary>
        /// <param name="platePos">The plate pos.</param>
        /// <param name="xRep">The x repetition.</param>
        /// <param name="yRep">The y repetition.</param>
        /// <returns><c>true</c> if a nearest point was found; <c>false</c> otherwise.</returns>
        private bool FindNearestPointInternal(PlatePos2D platePos, out int xRep, out int yRep)
        {
            xRep = -1;
            yRep = -1;

            var shape = Repeatable as Shape;

            if (shape == null || shape.Points == null)
            {
                return false;
            }

            PlatePos2D origin;
            if (GetShapeOrigin(platePos, out _, out _, out origin))
            {
                shape.Points.FindNearestPointInShape(platePos, origin, out xRep, out yRep);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the nearest point in shape.
        /// </summary>
        /// <param name="platePos">The plate position.</param>
        /// <param name="shapeOrigin">The shape origin.</param>
        /// <param name="xRep">The x repetition.</param>
        /// <param name="yRep">The y repetition.</param>
        private void FindNearestPointInShape(PlatePos2D platePos, PlatePos2D shapeOrigin, out int xRep, out int yRep)
        {
            int xRepetition = 0;
            int yRepetition = 0;
            
            if (XRepetition > 1)
            {
                // Adding half a spacing before the integer division rounds to the nearest
                // repetition instead of down.
                double xOffset = (platePos.X - Position.X - shapeOrigin.X + XSpacing/2).ToMicrometer();
                // Points before the first repetition clamp to index 1.
                if (xOffset > 0)
                {
                    xRepetition = (int) (xOffset/XSpacing.ToMicrometer());
                }
            }
            if (YRepetition > 1)
            {
                double yOffset = (platePos.Y - Position.Y - shapeOrigin.Y + YSpacing/2).ToMicrometer();
                if (yOffset > 0)
                {
                    yRepetition = Math.Min((int) (yOffset/YSpacing.ToMicrometer()), YRepetition - 1);
                }
            }

            // Points past the last repetition clamp to the count.
            xRep = Math.Min(xRepetition + 1, XRepetition);
            yRep = Math.Min(yRepetition + 1, YRepetition);
        }
    }
}
