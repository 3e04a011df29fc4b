using System.Windows;
namespace Lanlefen.Plate
{

    /// <summary>
    /// Collision tests and rendering treat its position as the centre.
    /// </summary>
    public class Rectangle : Shape
    {
        public Rectangle(Size2D size)
            : base(size)
        {
        }
        public override void Accept(IPlateVisitor visitor)
        {
            visitor.Visit(this);
        }

    }
}
