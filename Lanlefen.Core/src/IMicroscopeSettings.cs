/*
 * Adds a target lens selection and a way to record a lens's actual magnification.
 */
namespace Lanlefen
{
    public interface IMicroscopeSettings : IDriverSettings
    {
        QuantifiedSelectionR<LensInfo> TargetLens { get; }
        void SetActualLensMagnification(LensInfo lensInfo, double? actualMagnification);
    }
}
