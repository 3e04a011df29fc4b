/*
 * Fixed plate limits in millimetres: travel height, content offset, the largest and smallest plate
 * sizes, and the smallest shape size for relative positioning. Both size bounds share the 127.5 by
 * 85.3 footprint and differ only in height, 37.0 against 2.0. Each getter builds a new value on
 * every call.
 */
namespace Lanlefen.Plate 
{
    public static class PlateConstraints
    {
        public static Length TravelHeight { get { return Length.FromMillimeter(38.0); } }
        public static Length ContentOffset { get { return Length.FromMillimeter(0.5); } }
        public static Size3D MaxPlateDimensions
        {
            get
            {
                return new Size3D(Length.FromMillimeter(127.5), Length.FromMillimeter(85.3), Length.FromMillimeter(37.0));
            }
        }

        public static Size3D MinPlateDimensions
        {
            get
            {
                return new Size3D(Length.FromMillimeter(127.5), Length.FromMillimeter(85.3), Length.FromMillimeter(2.0));
            }
        }

        public static Size2D MinShapeSizeForRelativePositioning
        {
            get
            {
                return new Size2D(Length.FromMillimeter(10), Length.FromMillimeter(10));
            }
        }
    }
}
