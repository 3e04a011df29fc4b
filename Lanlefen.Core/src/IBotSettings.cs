/*
 * Declares driver settings that expose the quantified values DefaultSetpoint, SafetyRetraction,
 * PGainF, IGainF, ApproachSpeed, Illumination, Sensitivity and Stiffness. Only DefaultSetpoint,
 * SafetyRetraction, Sensitivity and Stiffness have setters in this interface.
 */
using System.Xml.Serialization;

namespace Lanlefen
{
    public interface IBotSettings : IDriverSettings
    {
        QuantifiedValueDeflection DefaultSetpoint { get; set; }

        QuantifiedValueLength SafetyRetraction { get; set; }

        QuantifiedValueT<double> PGainF { get; }

        QuantifiedValueT<double> IGainF { get; }

        QuantifiedValueVelocity ApproachSpeed { get; }

        QuantifiedValuePercentage Illumination { get; }

        QuantifiedValueOptType Sensitivity { get; set; }

        QuantifiedValueOptType Stiffness { get; set; }
    }
}
