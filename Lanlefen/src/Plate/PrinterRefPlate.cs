/*
 * Builds a fixed Default plate with ContentOffset 10 mm and one layer at 36 mm. The layer holds a
 * single rectangular area placed at (22.7, 42), and that area in turn holds a point pattern at
 * offset (0.35, 0.5).
 */
using System.Windows;

namespace Lanlefen.Plate
{
    public class PrinterRefPlate : UserPlate
    {
        /// <summary>
        /// Mini holder for printed reference samples
        /// </summary>
        public PrinterRefPlate() : base("Reference Grid Holder", "v5 with calibration hole", Length.FromMillimeter(37.0))
        {
            this.Type = PlateType.Default;
            this.ContentOffset = Length.FromMillimeter(10);

            // Each side is the difference of two edge coordinates, giving 28.26 by 64.56 mm.
            var area = new Size2D(Length.FromMillimeter(35.9) - Length.FromMillimeter(7.64), Length.FromMillimeter(78.7) - Length.FromMillimeter(14.14));
            var rect = new Rectangle(area);
            var offset = PlatePos2D.FromMM(0.35, 0.5);
            rect.Points = new Pattern(offset, new Point());
            var pattern = new Pattern(PlatePos2D.FromMM(22.7, 42), rect);

            var layer = new ZLayer(Length.FromMillimeter(36.0));
            layer.Patterns.Add(pattern);

            this.Layers.Add(layer);
        }
    }
}
