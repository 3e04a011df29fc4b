/*
 * Describes an equatable, comparable lens by name and magnification, plus an optional settable
 * ActualMagnification.
 */
using System;

namespace Lanlefen
{
    public interface LensInfo : IEquatable<LensInfo>, IComparable<LensInfo>
    {
        double Magnification { get; }

        string Name { get; }

        double? ActualMagnification { get; set; }
    }
}
