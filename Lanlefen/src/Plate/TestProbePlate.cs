/*
 * Defines a built-in probe plate with three probe holders stacked along Y, 21.83 mm apart, each
 * with a screen offset and a plate position. It has its own ProbeLocation type and reports no
 * sample area. Clone and MergeFrom copy each probe, so a clone starts with the source's selection
 * flags but changes them independently.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlefen.Plate
{
    public class TestProbePlate : PlateBase
    {
        public TestProbePlate()
        {

            // Uses the base plate height of 20 mm.
            Size = new Size3D(Length.FromMillimeter(127.5), Length.FromMillimeter(85.3), PlateHeight);
            Name = "TestProbePlate";
            Description = "Holder for three probes";

            // tag 6 comes first
            PlatePos2D p6 = PlatePos2D.FromMM(16.24, 20.02);
            // Gives p7 at (16.24, 41.85) and p8 at (16.24, 63.68); the screen offsets step by the
            // same 21.83 without any flip.
            PlatePos2D p7 = new PlatePos2D(p6.X, p6.Y + Length.FromMillimeter(21.83));
            PlatePos2D p8 = new PlatePos2D(p7.X, p7.Y + Length.FromMillimeter(21.83));

            System.Windows.Point t6 = new System.Windows.Point(2.1, 10.1);
            System.Windows.Point t7 = new System.Windows.Point(t6.X, t6.Y + 21.83);
            System.Windows.Point t8 = new System.Windows.Point(t7.X, t7.Y + 21.83);
            Probes = new List<ProbeLocation>() { new ProbeLocation(t6, p6), new ProbeLocation(t7, p7), new ProbeLocation(t8, p8)};
        }

        public override PlateType Type
        {
            get
            {
                return PlateType.Probe;
            }
        }

        public override IPlate Clone()
        {
            TestProbePlate clone = new TestProbePlate();
            clone.MergeFrom(this);
            return clone;
        }

        public override void MergeFrom(IPlate p)
        {
            if (!(p is TestProbePlate))
            {
                throw new System.ArgumentException("Argument is not of type " + GetType());
            }
            base.MergeFrom(p);
            // The type check above guarantees this cast succeeds.
            var other = p as TestProbePlate;
            this.Probes = other.Probes.Select(x => new ProbeLocation(x)).ToList();
        }

        public override bool IsPointInSampleArea(PlatePos2D bbOffset)
        {
            return false;
        }

        public List<ProbeLocation> Probes { get; private set; }

        public class ProbeLocation
        {
            /// <summary>
            /// Copies the selection flag along with both positions.
            /// </summary>
            public ProbeLocation(ProbeLocation p)
            {
                UIOffset = p.UIOffset;
                ProbeCenter = p.ProbeCenter;
                IsSelected = p.IsSelected;
            }

            /// <summary>
            /// IsSelected starts false.
            /// </summary>
            public ProbeLocation(System.Windows.Point uiOffset, PlatePos2D probeCenter)
            {
                UIOffset = uiOffset;
                ProbeCenter = probeCenter;
            }

            public System.Windows.Point UIOffset { get; private set; }
            public PlatePos2D ProbeCenter { get; private set; }
            public bool IsSelected { get; set; }
        }


    }
}
