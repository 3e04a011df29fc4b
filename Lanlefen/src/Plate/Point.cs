using System;
using System.Xml;

namespace Lanlefen.Plate
{
    /// <summary>
    /// <see cref="IRepeatable"/> which is just a point - no shape here!
    /// </summary>
    /// <seealso cref="IRepeatable" />
    public class Point : IRepeatable
    {
        /// <inheritdoc />
        public Size2D Size
        {
            // A point has zero extent, so point patterns add nothing beyond their spacing to the
            // bounding box.
            get { return new Size2D(Length.Zero, Length.Zero); }
        }

        /// <inheritdoc />
        public void Accept(IPlateVisitor visitor)
        {
            // Honouring cancellation here lets a cancelled visitor skip leaf nodes as well.
            if (visitor.IsCancelled)
            {
                return;
            }
            visitor.Visit(this);
        }

        /// <inheritdoc />
        public void Serialize(XmlDocument doc, XmlElement parentNode)
        {
            // no custom data to serialize
        }

        /// <summary>
        /// Gets position of a <see cref="Pattern"/>
        /// </summary>
        /// <param name="originShape">Position of the parent.</param>
        /// <param name="pattern">The <see cref="Pattern"/>.</param>
        /// <param name="xRepetition">The x repetition.</param>
        /// <param name="yRepetition">The y repetition.</param>
        /// <returns>Calculated position.</returns>
        /// <exception cref="System.ArgumentNullException">pattern</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// yRepetition
        /// or
        /// xRepetition
        /// </exception>
        /// <exception cref="System.ArgumentException">Pattern must contain a point;pattern</exception>
        public static PlatePos2D GetOrigin(PlatePos2D originShape, Pattern pattern, int xRepetition, int yRepetition)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException("pattern");
            }

            // Repetition indices are 1-based and at most the pattern's count; zero or negative
            // values are not rejected here.
            if (pattern.YRepetition < yRepetition)
            {
                throw new ArgumentOutOfRangeException("yRepetition");
            }

            if (pattern.XRepetition < xRepetition)
            {
                throw new ArgumentOutOfRangeException("xRepetition");
            }

            if (!(pattern.Repeatable is Point))
            {
                throw new ArgumentException("Pattern must contain a point", "pattern");
            }

            // Index 1 gives zero offset. For example, spacing 2 mm with index 3 gives 4 mm.
            Length offsetX = pattern.XSpacing*(xRepetition - 1);
            Length offsetY = pattern.YSpacing*(yRepetition - 1);
            return new PlatePos2D(originShape.X + pattern.Position.X + offsetX,
                originShape.Y + pattern.Position.Y + offsetY);
        }
    }
}
