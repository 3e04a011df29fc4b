 /*
  * Defines a built-in plate with four probe holders in a 2 by 2 grid and eight wash wells, each
  * with a screen position and a plate position. Plate height and travel height are fixed by getter
  * overrides, and only wash-well positions count as sample area or get the lower content height.
  * Clone and MergeFrom rebuild the probe and wash-well lists from copies, and the probe holder
  * offset is a virtual hook that a subclass can raise.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlefen.Plate
{
    public class ProbePlate : PlateBase, IProbePlate, IWashPlate
    {
        public ProbePlate()
        {
            // PlateHeight here is the override, so the plate is 26.35 mm high.
            Size = new Size3D(Length.FromMillimeter(127.5), Length.FromMillimeter(85.3), PlateHeight);
            Name = "ProbePlate";
            Description = "Holder for four probes\n(Nº 1)\n(rev.9)";

            
            var probes = new List<ProbeLocation>();
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                   // Holder x is 22.5 or 76.5, and plate y is 68.47 for row A or 12.48 for row C.
                   // The screen y is flipped from the plate height, so A1 is at plate (22.5,
                   // 68.47) and screen (22.5, 16.83).
                   probes.Add(new ProbeLocation(
                       new System.Windows.Point(22.5 + x*54, Size.Y.ToMillimeter() - (12.48 + (1 - y) * 55.99)),
                       PlatePos2D.FromMM(22.5 + x * 54, 12.48 + (1-y) * 55.99),
                       IndicesToTag(x, y), 
                       GetProbeHolderOffset()));
                }
            }
            Probes = probes;

            // Must follow the Size assignment, because the wash-well positions are computed from
            // Size.Y.
            WashWellSet = InitWashWells();
        }

        public override Length TravelHeight
        {
            get
            {
                // Gives 36.35 mm. Setting TravelHeight or PlateHeight still writes the base field,
                // but these getters never read it.
                return PlateHeight + Length.FromMillimeter(10);
            }
        }

        public override Length PlateHeight
        {
            get
            {
                return Length.FromMillimeter(26.35);
            }
        }

        public IEnumerable<ProbeLocation> Probes
        {
            get;
            private set;
        }

        public IWashWellCollection WashWellSet
        {
            get;
            private set;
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
            ProbePlate clone = new ProbePlate();
            clone.MergeFrom(this);
            return clone;
        }

        public override void MergeFrom(IPlate p)
        {
            if (!(p is ProbePlate))
            {
                throw new ArgumentException("Argument is not of type " + GetType());
            }
            base.MergeFrom(p);
            Probes = ((ProbePlate)p).Probes.Select(x => new ProbeLocation(x)).ToList();
            // The wash wells are copied from this plate's own set and bound to this plate.
            this.WashWellSet = new WashWellCollection(this, WashWellSet.Select(x => new WashWell(x)).ToList());
        }

        public override bool IsPointInSampleArea(PlatePos2D bbOffset)
        {
            // A position counts only when it exactly equals a wash position.
            return WashWellSet.Any(x => x.WashPosition.Equals(bbOffset));
        }

        public override Length GetHeightFromPos(PlatePos2D pos)
        {
            // 6.25 mm at a wash position, otherwise the plate height of 26.35 mm.
            Length result = Length.FromMillimeter(6.25);
            bool isWashPos = WashWellSet.Any(x => x.WashPosition.Equals(pos));
            if (isWashPos) 
            {
                return result;
            }
            else 
            {
                return PlateHeight;
            }
        }

        protected virtual Length GetProbeHolderOffset()
        {
            return Length.FromMillimeter(25.3);
        }

        private string IndicesToTag(int x, int y)
        {
            // x 0 or 1 gives "1" or "3", and y picks row A or C, e.g. (1, 1) gives "C3". Any other
            // y gives an empty tag.
            string tag = (x * 2 + 1).ToString();
            switch (y)
            {
                case 0:
                    return "A" + tag;
                case 1:
                    return "C" + tag;
                default:
                    return String.Empty;
            }
        }

        private WashWellCollection InitWashWells()
        {
            // Plate positions lie on a 27 by 28 mm grid whose Y is flipped from the plate height.
            // For example, B2 at indices (1, 1) is at (49.5, 85.3 − 44.25 = 41.05), and its screen
            // point is (40.6, 32.4).
            Func<int, int, PlatePos2D> calcPlatePosition = (int xIndex, int yIndex) => 
                PlatePos2D.FromMM(22.5 + 27 * xIndex, Size.Y.ToMillimeter() - (16.25 + 28 * yIndex));


            Func<int, int, System.Windows.Point> calcUIPosition = (int xIndex, int yIndex) =>
                new System.Windows.Point(13.3 + 27.3 * xIndex, 6.2 + 26.2 * yIndex);
            
            // The names skip A1, A3, C1 and C3, the tags given to the four probes.
            var result = new List<WashWell>() 
            {
                new WashWell("A2", calcUIPosition(1, 0), calcPlatePosition(1, 0)),
                new WashWell("A4", calcUIPosition(3, 0), calcPlatePosition(3, 0)),

                new WashWell("B1", calcUIPosition(0, 1), calcPlatePosition(0, 1)),
                new WashWell("B2", calcUIPosition(1, 1), calcPlatePosition(1, 1)),
                new WashWell("B3", calcUIPosition(2, 1), calcPlatePosition(2, 1)),
                new WashWell("B4", calcUIPosition(3, 1), calcPlatePosition(3, 1)),

                new WashWell("C2", calcUIPosition(1, 2), calcPlatePosition(1, 2)),
                new WashWell("C4", calcUIPosition(3, 2), calcPlatePosition(3, 2))
            };

            return new WashWellCollection(this, result);
        }

        public class WashWell : IWashWell
        {
            public WashWell(String uiName, System.Windows.Point uiLocation, PlatePos2D washPosition)
            {
                this.UIName = uiName;
                this.UILocation = uiLocation;
                this.WashPosition = washPosition;
            }

            public WashWell(IWashWell from) : this(from.UIName, from.UILocation, from.WashPosition)
            {
            }

            public String UIName { get; private set; }
            public System.Windows.Point UILocation { get; private set; }
            public PlatePos2D WashPosition { get; private set; }

            /// <summary>
            /// Matches by name only, and only against another WashWell; positions are not compared.
            /// </summary>
            public bool IsMergedFrom(IWashWell other)
            {
                var washWell = other as WashWell;
                if (washWell == null)
                    return false;
                
                return washWell.UIName == UIName;
            }
        }
    }
}
