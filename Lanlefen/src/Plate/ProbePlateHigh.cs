using System.Windows;

namespace Lanlefen.Plate
{
    /// <summary>
    /// A raised version of ProbePlate, for use in models in the lab.
    /// Note: should the base class change, the changes must be carried over into this class by hand
    /// (because of the installation procedure, such a plate only exists relatively late).
    /// <see cref="ProbePlate"/>
    /// </summary>
    public class ProbePlateHigh : ProbePlate
    {
        /// <summary>
        /// The base constructor has already built the probes with the overridden holder offset.
        /// </summary>
        public ProbePlateHigh()
        {
            Name = "Probe Holder for 3D";
            Description = "Adjusted (for 3D printing) holder for four probes\n(Nº 1)\n(rev.9)";
        }

        protected override Length GetProbeHolderOffset()
        {
            // 25.3 + 10.34 = 35.64 mm.
            return base.GetProbeHolderOffset() + Length.FromMillimeter(10.34);
        }
        /// <summary>
        /// Needed so a clone stays a ProbePlateHigh. MergeFrom accepts it because it is a
        /// ProbePlate.
        /// </summary>
        public override IPlate Clone()
        {
            ProbePlateHigh clone = new ProbePlateHigh();
            clone.MergeFrom(this);
            return clone;
        }
    }
}
