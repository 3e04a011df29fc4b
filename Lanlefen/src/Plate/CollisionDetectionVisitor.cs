/*
 * Checks whether any two shape patterns on a plate overlap, working as a visitor that compares
 * each visited pattern against the patterns accepted before it. It checks only patterns whose
 * repeated element is a Shape. Each pair is first tested on the bounding boxes of the whole
 * patterns, then repetition by repetition with a box test followed by an exact rectangle or circle
 * test. A colliding pattern clears IsValid, which stops all further work; a pattern that does not
 * collide is kept for later comparisons. A cancellation token can stop the check at any point,
 * leaving IsValid false and IsCancelled true.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lanlefen.Plate
{

    public class CollisionDetectionVisitor : IPlateVisitor
    {

        /// <summary>
        /// Stays true until a collision is found or the token is cancelled, so check IsCancelled as
        /// well before treating false as a collision.
        /// </summary>
        public bool IsValid { get; private set; }
        public bool IsCancelled { get; private set; }
        /// <summary>
        /// Every loop here checks this, so a collision or a cancellation stops the remaining
        /// comparisons, and later visits return at once.
        /// </summary>
        private bool IsRunning { get { return !IsCancelled && IsValid; } }

        /// <summary>
        /// Shape patterns already checked and found clear. Each new pattern is compared only
        /// against these, so every pair is compared once and the visiting order decides which
        /// pattern of a colliding pair is rejected.
        /// </summary>
        List<Pattern> patterns = new List<Pattern>();

        public CollisionDetectionVisitor(CancellationToken token)
        {
            // The callback can run on the cancelling thread while a check is in progress; the
            // loops see the change through IsRunning.
            token.Register(() =>
            {
                IsValid = false;
                IsCancelled = true;
            });
            IsCancelled = token.IsCancellationRequested;
            IsValid = !IsCancelled;
        }

        /// <summary>
        /// Plates, layers, shapes and points take no part; only Visit(Pattern) does any work.
        /// </summary>
        public void Visit(UserPlate element)
        {
        }

        public void Visit(ZLayer element)
        {
        }

        public void Visit(Shape element)
        {
        }

        public void Visit(Point element)
        {
        }

        public void Visit(Pattern element)
        {
            // Patterns that repeat something other than a Shape, such as points, are not
            // collision-checked.
            if (!IsRunning || !(element.Repeatable is Shape))
                return;
            
            if (DoesPatternCollide(element))
            {
                IsValid = false;
            }
            else
            {
                patterns.Add(element);
            }
        }

        private bool DoesPatternCollide(Pattern pattern)
        {
            for (int index = 0; index < patterns.Count && IsRunning; index++)
            {
                var accepted = patterns[index];
                // The cheap test on the whole patterns' bounding boxes runs first; individual
                // repetitions are compared only if those boxes touch.
                if (DoPatternsOverlap(pattern, accepted) && DoShapesOverlap(pattern, accepted))
                {
                    return true;
                }
            }
            return false;
        }

        private bool DoPatternsOverlap(Pattern p1, Pattern p2)
        {
            return DoBoundingsOverlap(p1.BoundingBoxOrigin, p1.BoundingBoxSize, p2.BoundingBoxOrigin, p2.BoundingBoxSize);
        }

        private bool DoShapesOverlap(Pattern p1, Pattern p2)
        {
            // Compares every repetition of p1 with every repetition of p2, so two 8 by 12 patterns
            // give 96 × 96 = 9216 pairs. The indices passed to Shape are 1-based, and cancellation
            // is checked for each pair and ends the search with false.
            for (int x1 = 0; x1 < p1.XRepetition; x1++)
            {
                for (int y1 = 0; y1 < p1.YRepetition; y1++)
                {
                    for (int x2 = 0; x2 < p2.XRepetition; x2++)
                    {
                        for (int y2 = 0; y2 < p2.YRepetition; y2++)
                        {
                            if (!IsRunning)
                                return false;
                            
                            if (DoBoundingsOverlap(Shape.GetBoundingBoxOrigin(p1, x1 + 1, y1 + 1), p1.Repeatable.Size, Shape.GetBoundingBoxOrigin(p2, x2 + 1, y2 + 1), p2.Repeatable.Size))
                            {
                                if (DoShapesOverlap((Shape)p1.Repeatable, Shape.GetOrigin(p1, x1 + 1, y1 + 1), (Shape)p2.Repeatable, Shape.GetOrigin(p2, x2 + 1, y2 + 1)))
                                {
                                    return true;
                                }
                            }

                        }
                    }
                }  
            }  
            return false;
        }

        private bool DoShapesOverlap(Shape s1, PlatePos2D origin1, Shape s2, PlatePos2D origin2)
        {
            // Dispatch uses exact runtime types, so a subclass of Rectangle or Ellipse falls
            // through to the NotSupportedException. Mixed pairs are reordered so the rectangle
            // always comes first.
            if (s1.GetType() == typeof(Rectangle) && s2.GetType() == typeof(Rectangle))
            {
                return DoesRectangleOverlapRectangle((Rectangle)s1, origin1, (Rectangle)s2, origin2);
            }
            if (s1.GetType() == typeof(Ellipse) && s2.GetType() == typeof(Ellipse))
            {
                return DoesEllipseOverlapEllipse((Ellipse)s1, origin1, (Ellipse)s2, origin2);
            }
            if (s1.GetType() == typeof(Ellipse) && s2.GetType() == typeof(Rectangle))
            {
                return DoesRectangleOverlapEllipse((Rectangle)s2, origin2, (Ellipse)s1, origin1);
            }
            if (s1.GetType() == typeof(Rectangle) && s2.GetType() == typeof(Ellipse))
            {
                return DoesRectangleOverlapEllipse((Rectangle)s1, origin1, (Ellipse)s2, origin2);
            }
            throw new NotSupportedException("Unknown shape subtype");
        }

        private bool DoesRectangleOverlapRectangle(Rectangle r1, PlatePos2D pos1, Rectangle r2, PlatePos2D pos2)
        {
            // Positions are centres, and subtracting half the size gives the lower corner the box
            // test expects, e.g. centre (10, 10) with size 4 × 2 gives (8, 9).
            PlatePos2D origin1 = new PlatePos2D(pos1.X - r1.Size.X / 2.0, pos1.Y - r1.Size.Y / 2.0);
            PlatePos2D origin2 = new PlatePos2D(pos2.X - r2.Size.X / 2.0, pos2.Y - r2.Size.Y / 2.0);
            return DoBoundingsOverlap(origin1, r1.Size, origin2, r2.Size);
        }

        private bool DoesRectangleOverlapEllipse(Rectangle rect, PlatePos2D posRect, Ellipse ellipse, PlatePos2D posEllipse)
        {
            // The ellipse is handled as a circle of Radius. inX and inY tell whether its centre
            // lies within the rectangle's span on each axis, edges included.
            bool inX = posEllipse.X <= posRect.X + (rect.Size.X / 2.0) && posEllipse.X >= posRect.X - (rect.Size.X / 2.0);
            bool inY = posEllipse.Y <= posRect.Y + (rect.Size.Y / 2.0) && posEllipse.Y >= posRect.Y - (rect.Size.Y / 2.0);

            if (inX && inY)
            {
                //centre of the ellipse already inside the rectangle
                return true;
            }
            else
            {
                // Only the distance along the other axis counts here.
                if (inX && Abs(posEllipse.Y - posRect.Y) <= ellipse.Radius + (rect.Size.Y / 2.0))
                {
                    //crosses a horizontal edge
                    return true;
                }
                if (inY && Abs(posEllipse.X - posRect.X) <= ellipse.Radius + (rect.Size.X / 2.0))
                {
                    //crosses a vertical edge
                    return true;
                }
                // When the centre is outside both spans, only a corner can lie inside the circle.
                // For example, a 10 × 4 rectangle centred at (0, 0) and a circle of radius 1.5 at
                // (6, 3) overlap, because corner (5, 2) is √2 ≈ 1.41 away.
                foreach (var corner in rect.GetCorners(posRect))
                {
                    //covers a corner
                    if (CalculateDistance(corner, posEllipse) <= ellipse.Radius)
                    {
                        return true;
                    }
                }
                
            }
            return false;
        }

        private bool DoesEllipseOverlapEllipse(Ellipse e1, PlatePos2D pos1, Ellipse e2, PlatePos2D pos2)
        {
            // Touching counts: radii 2 and 3 with centres 5 apart overlap.
            return e1.Radius + e2.Radius >= CalculateDistance(pos1, pos2);
        }

        /// <summary>
        /// The extents are compared on both axes, so two boxes crossing like a plus sign overlap
        /// too. Because the comparisons are inclusive, boxes that only share an edge count as
        /// overlapping.
        /// </summary>
        private bool DoBoundingsOverlap(PlatePos2D origin1, Size2D size1, PlatePos2D origin2, Size2D size2)
        {
            return origin1.X <= origin2.X + size2.X && origin2.X <= origin1.X + size1.X &&
                origin1.Y <= origin2.Y + size2.Y && origin2.Y <= origin1.Y + size1.Y;
        }

        private static Length Abs(Length length)
        {
            // Negates a negative length by subtracting it from zero, e.g. −3 mm becomes 3 mm.
            return length < Length.Zero ? Length.Zero - length : length;
        }

        private Length CalculateDistance(PlatePos2D p1, PlatePos2D p2)
        {
            // Works in millimetre doubles and converts back, e.g. axis differences of 3 and 4 give
            // 5.
            var diffX = (p1.X - p2.X).ToMillimeter();
            var diffY = (p1.Y - p2.Y).ToMillimeter();
            return Length.FromMillimeter(Math.Sqrt(Math.Pow(diffX,2) + Math.Pow(diffY, 2)));
        }
    }
}
