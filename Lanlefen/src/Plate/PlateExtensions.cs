/*
 * Extension helpers that map a normalized UI point onto plate coordinates and create a resized
 * copy of a shape of the same kind.
 */
using System;
using System.Windows;

namespace Lanlefen.Plate
{
	public static class PlateExtensions
	{
		/// <summary>
		/// Scales by the plate size and flips Y, because plate Y runs up from the bottom. On a
		/// 100×80 plate, UI point (0.25, 0.1) becomes (25, 72).
		/// </summary>
		public static PlatePos2D GetPosFromUIPoint(this IPlate plate, System.Windows.Point normalizedUIPos)
		{
			return new PlatePos2D(normalizedUIPos.X * plate.Size.X, (1 - normalizedUIPos.Y) * plate.Size.Y);
		}

		public static Shape GetShapeOfSameType(this Shape shape, Size2D size)
		{
			// The comparison is by exact type, so a class derived from Ellipse or Rectangle ends
			// in the ArgumentException.
			var type = shape.GetType();
			if (type == typeof (Ellipse))
			{
				return new Ellipse(size);
			}
			if (type == typeof (Rectangle))
			{
				return new Rectangle(size);
			}
			throw new ArgumentException($"unexpected shape type: {type.Name}", nameof(shape));
		}
	}
}
