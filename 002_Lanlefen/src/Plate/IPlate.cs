 namespace Lanlefen.Plate
{
    /// <summary>
    /// The defaults are TravelHeight 30 mm, PlateHeight 20 mm and ContentOffset 21 mm, and every
    /// position reports a height of 5 mm.
    /// </summary>
    public abstract class PlateBase : IPlate
    {
        private Length th = Length.FromMillimeter(30);
        private Length ph = Length.FromMillimeter(20);
        private Length pch = Length.FromMillimeter(21);
        private Length bt = Length.FromMillimeter(5);

        public abstract PlateType Type { get; }
        public abstract IPlate Clone();

        public string Name { get; set; }

        public string Description { get; set; }

        public Size3D Size { get; protected set; }

        public virtual Length TravelHeight
        {
            get
            {
                return th;
            }
            set
            {
                th = value;
            }
        }

        public virtual Length PlateHeight
        {
            get
            {
                return ph;
            }
            set
            {
                ph = value;
            }
        }

        public virtual Length ContentOffset
        {
            get
            {
                return pch;
            }
            set
            {
                pch = value;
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
            return false;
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
            return bt;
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
        /// Copies nothing and does not call the base, so a clone keeps its constructor defaults.
        /// </summary>
        public override void MergeFrom(IPlate p)
        {
            if (!(p is EmptyPlate))
            {
                throw new System.ArgumentException("Argument is not of type " + GetType());
            }
        }
    }
}
