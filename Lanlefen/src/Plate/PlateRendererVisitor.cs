/*
 * Draws each shape pattern of a plate onto a WPF Canvas as one Rectangle or Ellipse element per
 * repetition, with one canvas unit per millimetre. Visit(UserPlate) records the plate size that is
 * used to flip the Y axis, so the plate must be visited before its patterns. IsCancelled is always
 * false.
 */
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Lanlefen.Plate
{
    public class PlateRendererVisitor : IPlateVisitor
    {
        public Size3D PlateSize { get; private set; }
        public Canvas Canvas { get; private set; }

        public bool IsCancelled
        {
            get
            {
                return false;
            }
        }

        public PlateRendererVisitor(Canvas canvas)
        {
            Canvas = canvas;
        }

        public void Visit(Point element)
        {
            // nop as points cannot be rendered
        }

        public void Visit(Shape element)
        {
            // nop as shapes cannot be rendered
        }

        public void Visit(ZLayer element)
        {
            // nop as layers cannot be rendered
        }

        public void Visit(UserPlate element)
        {
            PlateSize = element.Size;
        }

        public void Visit(Pattern element)
        {
            var shape = element.Repeatable as Shape;
            if (shape == null) return;
            for (int x = 0; x < element.XRepetition; x++)
            {
                for (int y = 0; y < element.YRepetition; y++)
                {
                    // Indices are 1-based, as in the collision check.
                    PlatePos2D origin = Shape.GetOrigin(element, x + 1, y + 1);
                    // Converts the centre to the top-left corner and flips Y, because canvas Y
                    // grows downward. For a plate 85.3 high, centre (20, 30) and size 10 × 6 give
                    // left 15 and top 85.3 − 33 = 52.3.
                    var renderingPosition = new PlatePos2D(origin.X - shape.Size.X / 2.0, PlateSize.Y - (origin.Y + shape.Size.Y / 2.0));
                    // Any Shape that is not a Rectangle is drawn as an ellipse.
                    System.Windows.Shapes.Shape drawnShape = element.Repeatable is Rectangle ? (System.Windows.Shapes.Shape)new System.Windows.Shapes.Rectangle() : new System.Windows.Shapes.Ellipse();
                    drawnShape.Width = shape.Size.X.ToMillimeter();
                    drawnShape.Height = shape.Size.Y.ToMillimeter();
                    Canvas.SetLeft(drawnShape, renderingPosition.X.ToMillimeter());
                    Canvas.SetTop(drawnShape, renderingPosition.Y.ToMillimeter());
                    drawnShape.DataContext = element;
                    Canvas.Children.Add(drawnShape);
                }
            }
        }
    }
}
