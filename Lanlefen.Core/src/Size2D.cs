/*
 * Pairs two lengths into a size in the plane and three into a size in space; the text joins the
 * lengths' own ToString with " x ".
 */
namespace Lanlefen
{
    /// <summary>
    /// A size in the plane.
    /// </summary>
    public struct Size2D
    {
        public Size2D(Length x, Length y)
        {
            X = x;
            Y = y;
        }

        public Length X { get; private set; }

        public Length Y { get; private set; }

        public override string ToString()
        {
            // E.g. 2 mm by 3.5 mm gives "2 mm x 3.5 mm".
            return X + " x " + Y;
        }
    }

    /// <summary>
    /// A size in space.
    /// </summary>
    public struct Size3D
    {
        public Size3D(Length x, Length y, Length z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Length X { get; private set; }

        public Length Y { get; private set; }

        public Length Z { get; private set; }

        public override string ToString()
        {
            return X + " x " + Y + " x " + Z;
        }
    }
}
