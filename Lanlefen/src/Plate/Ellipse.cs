namespace Lanlefen.Plate
{
    using System;

    public class Ellipse : Shape
    {
        #region Public Properties

        /// <summary>
        /// Uses the larger side, so a 10 x 6 mm size gives radius 5 mm.
        /// </summary>
        public Length Radius => (this.Size.X > this.Size.Y ? this.Size.X : this.Size.Y) / 2.0;

        #endregion

        #region Construction and Destruction

        public Ellipse(Size2D size) : base(size)
        {
        }

        public Ellipse(Size2D size, Pattern points) : base(size, points)
        {
        }

        #endregion

        #region Public Methods

        public override bool IsPointInShape(PlatePos2D point)
        {
            double x = point.X.ToMillimeter();
            double y = point.Y.ToMillimeter();

            // Each axis is scaled by its own half side. Strict comparison: points exactly on the
            // ellipse count as outside.
            return Math.Pow(x / (this.Size.X.ToMillimeter() / 2), 2) + Math.Pow(y / (this.Size.Y.ToMillimeter() / 2), 2) < 1;
        }

        #endregion
    }
}
