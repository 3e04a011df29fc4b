/*
 * Immutable pair of Length values for a position on the plate, with component-wise addition and
 * subtraction and conversion to and from a WPF Point whose coordinates are millimetres.
 */
using System.Diagnostics;
using System.Windows;

namespace Lanlefen.Plate
{
    [DebuggerDisplay("{X}, {Y}")]
    public struct PlatePos2D
    {
        public readonly static PlatePos2D Zero = new PlatePos2D(Length.Zero, Length.Zero);

        public Length X
        {
            get;
            private set;
        }
        public Length Y
        {
            get;
            private set;
        }

        /// <summary>
        /// Calling this() initialises the struct so the auto-property setters may be used inside
        /// the constructor.
        /// </summary>
        public PlatePos2D(Length x, Length y) : this()
        {
            this.X = x;
            this.Y = y;
        }

        public static PlatePos2D operator -(PlatePos2D left, PlatePos2D right)
        {
            return new PlatePos2D(left.X - right.X, left.Y - right.Y);
        }

        public static PlatePos2D operator +(PlatePos2D left, PlatePos2D right)
        {
            return new PlatePos2D(left.X + right.X, left.Y + right.Y);
        }

        public static PlatePos2D FromMM(double x, double y)
        {
            return new PlatePos2D(Length.FromMillimeter(x), Length.FromMillimeter(y));
        }

        internal static PlatePos2D FromMM(System.Windows.Point p)
        {
            return FromMM(p.X, p.Y);
        }

        internal System.Windows.Point ToMM()
        {
            return new System.Windows.Point(X.ToMillimeter(), Y.ToMillimeter());
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PlatePos2D))
            {
                return false;
            }
            var p = (PlatePos2D)obj;
            // Both components must be equal; there is no tolerance.
            return X.Equals(p.X) && Y.Equals(p.Y);
        }

        public override int GetHashCode()
        {
            // The sum makes swapped positions such as (3, 5) and (5, 3) hash alike.
            return X.GetHashCode() + Y.GetHashCode();
        }
    }
}
