/*
 * A rectangular Shape given by its size, with a helper that lists its four corners around a given
 * centre and a point-in-shape test taken relative to its centre.
 */
namespace Lanlefen.Plate
{
    using System.Collections.Generic;

    //----------------------------------------------------------------------------------------
    /// <summary>
    /// Collision tests and rendering treat its position as the centre.
    /// </summary>
    //----------------------------------------------------------------------------------------
    public class Rectangle : Shape
    {
        #region << Constructors/Destructors >>

        //------------------------------------------------------------------------------------
        public Rectangle(Size2D size)
            : base(size)
        {
        }

        //------------------------------------------------------------------------------------
        public Rectangle(Size2D size, Pattern points)
            : base(size, points)
        {
        }

        #endregion << Constructors/Destructors >>

        #region << Methods >>

        //------------------------------------------------------------------------------------
        public List<PlatePos2D> GetCorners(PlatePos2D center)
        {
            // Corners are in the order (−x, −y), (−x, +y), (+x, −y), (+x, +y); a 4 × 2 rectangle
            // centred at (10, 10) gives (8, 9), (8, 11), (12, 9), (12, 11).
            PlatePos2D p1 = new PlatePos2D(center.X - this.Size.X / 2d, center.Y - this.Size.Y / 2d);
            PlatePos2D p2 = new PlatePos2D(center.X - this.Size.X / 2d, center.Y + this.Size.Y / 2d);
            PlatePos2D p3 = new PlatePos2D(center.X + this.Size.X / 2d, center.Y - this.Size.Y / 2d);
            PlatePos2D p4 = new PlatePos2D(center.X + this.Size.X / 2d, center.Y + this.Size.Y / 2d);
            return new List<PlatePos2D> { p1, p2, p3, p4 };
        }

        //------------------------------------------------------------------------------------
        public override bool IsPointInShape(PlatePos2D point)
        {
            // The point is measured from the centre, and the comparisons are strict, so edge
            // points lie outside. For a 10 × 6 rectangle, (5, 0) is outside and (4.9, 2.9) is
            // inside, unlike the inclusive collision tests.
            double xHalfLen = this.Size.X.ToMillimeter() / 2;
            double yHalfLen = this.Size.Y.ToMillimeter() / 2;
            if (System.Math.Abs(point.X.ToMillimeter()) < xHalfLen && System.Math.Abs(point.Y.ToMillimeter()) < yHalfLen)
                return true;
            return false;
        }

        #endregion << Methods >>
    }
}
