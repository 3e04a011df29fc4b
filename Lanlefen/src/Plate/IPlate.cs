 namespace Lanlefen.Plate
{
    /// <summary>
    /// The defaults are TravelHeight 30 mm, PlateHeight 20 mm and ContentOffset 21 mm, and every
    /// position reports a height of 5 mm.
    /// </summary>
    public abstract class PlateBase : IPlate
    {
        private Length travelHeight = Length.FromMillimeter(30);
        private Length plateHeight = Length.FromMillimeter(20);
        private Length contentOffset = Length.FromMillimeter(21);
        private Length contentHeight = Length.FromMillimeter(5);

        public abstract PlateType Type { get; }
        public abstract IPlate Clone();

        public string Name { get; set; }

        public string Description { get; set; }

        public Size3D Size { get; protected set; }

        public virtual Length TravelHeight
        {
            get
            {
                return travelHeight;
            }
            set
            {
                travelHeight = value;
            }
        }

        public virtual Length PlateHeight
        {
            get
            {
                return plateHeight;
            }
            set
            {
                plateHeight = value;
            }
        }

        public virtual Length ContentOffset
        {
            get
            {
                return contentOffset;
            }
            set
            {
                contentOffset = value;
            }
        }


        /// <summary>
        /// The base plate has no sample area. Subclasses override this.
        /// </summary>
        public virtual bool IsPointInSampleArea(PlatePos2D bbOffset)
        {
            return false;
        }
        
        public virtual bool ArePointsInSameArea(PlatePos2D a, PlatePos2D b)
        {
            return IsPointInSampleArea(a) == IsPointInSampleArea(b);
        }
        
        /// <summary>
        /// Returns false and hands back the position unchanged.
        /// </summary>
        public virtual bool SnapInSampleArea(PlatePos2D bbOffset, out PlatePos2D correctedPos)
        {
            correctedPos = bbOffset;
            return false;
        }

        /// <summary>
        /// Only TravelHeight and ContentOffset are copied. Name, Description, Size and PlateHeight
        /// keep their own values.
        /// </summary>
        public virtual void MergeFrom(IPlate p)
        {
            TravelHeight = p.TravelHeight;
            ContentOffset = p.ContentOffset;
        }

        public override string ToString()
        {
            return Name;
        }

        public virtual Length GetHeightFromPos(PlatePos2D point)
        {
            return contentHeight;
        }

        protected PlateBase()
        {
        }
    }

    public class EmptyPlate : PlateBase
    {
        public EmptyPlate() : base()
        {
            // The height comes from PlateHeight, which is 20 mm unless it is overridden.
            Size = new Size3D(Length.FromMillimeter(127.5), Length.FromMillimeter(85.3), PlateHeight);
            Name = "EmptyPlate";
        }

        public override PlateType Type
        {
            get
            {
                return PlateType.Empty;
            }
        }

        public override IPlate Clone()
        {
            EmptyPlate clone = new EmptyPlate();
            clone.MergeFrom(this);
            return clone;
        }

        /// <summary>
        /// Copies the name as well as what the base copies.
        /// </summary>
        public override void MergeFrom(IPlate p)
        {
            if (!(p is EmptyPlate))
            {
                throw new System.ArgumentException("Argument is not of type " + GetType());
            }
            base.MergeFrom(p);
            Name = p.Name;
        }
    }

    /// <summary>
    /// Common interface for plates.
    /// </summary>
    public interface IPlate 
    {
        /// <summary>
        /// Plate name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Plate description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Returns the plate type.
        /// </summary>
        PlateType Type { get; }

        /// <summary>
        /// Returns the size of the plate.
        /// </summary>
        Size3D Size { get; }

        /// <summary>
        /// Height of the plate surface.
        /// </summary>
        Length PlateHeight { get; set; }

        /// <summary>
        /// Travel height of the plate.
        /// </summary>
        Length TravelHeight { get; set; }

        /// <summary>
        /// Offset of the content relative to the worktable origin.
        /// </summary>
        Length ContentOffset { get; set; }

        /// <summary>
        /// Returns a clone of the plate.
        /// </summary>
        IPlate Clone();

        /// <summary>
        /// Merges parameters from another plate.
        /// </summary>
        void MergeFrom(IPlate p);

        /// <summary>
        /// Gets the height of the plate's content depending on the position.
        /// </summary>
        /// <remarks>for probe plates this will return the probe height</remarks>
        Length GetHeightFromPos(PlatePos2D pos);

        /// <summary>
        /// Checks whether the position passed is inside the sample area of the plate.
        /// </summary>
        /// <remarks>options and measuring areas are not considered in this check</remarks>
        bool IsPointInSampleArea(PlatePos2D bbOffset);

        /// <summary>
        /// Returns true if the two points are in the same area on the plate (outside or inside the sample area).
        /// </summary>
        bool ArePointsInSameArea(PlatePos2D a, PlatePos2D b);

        /// <summary>
        /// Returns true if the position in on the plate.
        /// </summary>
        /// <remarks>if true, the is correctedPosition set to the original position</remarks>
        /// <remarks>if false, the correced position is set to a position which is closer to the plate</remarks>
        bool SnapInSampleArea(PlatePos2D bbOffset, out PlatePos2D correctedPos);
    }
}
