/*
 * Wraps a single double holding a reciprocal length in one per meter, so values made from
 * per-millimeter or per-micrometer inputs share one scale and can be added, scaled and compared
 * directly. Each factory converts into that SI value, and each accessor and operator reads from it
 * and returns a new value rather than changing one in place. For display, ToUnitString picks a
 * unit from the magnitude and prints at most three decimals.
 */
using System;

namespace Lanlefen
{
    /// <summary>
    /// ReciprocalLength SI = one per meter (1/m)
    /// </summary>
    public struct ReciprocalLength : IComparable<ReciprocalLength>
    {
        private readonly double onePerMeter;

        private ReciprocalLength(double onePerMeter)
        {
            this.onePerMeter = onePerMeter;
        }

        public static ReciprocalLength FromSI(double onepermeter)
        {
            return new ReciprocalLength(onepermeter);
        }

        /// <summary>
        /// One per millimeter is a thousand per meter, so 2 mm⁻¹ is stored as 2000 m⁻¹.
        /// </summary>
        public static ReciprocalLength FromOnePermm(double onepermm)
        {
            return FromSI(onepermm * 1000);
        }

        public static ReciprocalLength FromOnePerUm(double oneperum)
        {
            return FromSI(oneperum * 1000000);
        }

        public double ToSI()
        {
            return onePerMeter;
        }

        public double ToOnePermm()
        {
            return onePerMeter * 0.001;
        }

        public double ToOnePerUm()
        {
            return onePerMeter * 0.000001;
        }

        /// <summary>
        /// Scaling and the sum and difference below all build their result through FromSI from the
        /// stored per-meter values.
        /// </summary>
        public static ReciprocalLength operator *(ReciprocalLength p, double d)
        {
            return FromSI(p.onePerMeter * d);
        }

        public static ReciprocalLength operator /(ReciprocalLength p, double d)
        {
            return FromSI(p.onePerMeter / d);
        }

        public static ReciprocalLength operator +(ReciprocalLength p1, ReciprocalLength p2)
        {
            return FromSI(p1.onePerMeter + p2.onePerMeter);
        }

        public static ReciprocalLength operator -(ReciprocalLength p1, ReciprocalLength p2)
        {
            return FromSI(p1.onePerMeter - p2.onePerMeter);
        }

        /// <summary>
        /// Ordering goes through CompareTo and so follows double.CompareTo, which places NaN below
        /// every number.
        /// </summary>
        public static bool operator <(ReciprocalLength p1, ReciprocalLength p2)
        {
            return p1.CompareTo(p2) < 0;
        }

        public static bool operator >(ReciprocalLength p1, ReciprocalLength p2)
        {
            return p1.CompareTo(p2) > 0;
        }

        public override string ToString()
        {
            return ToUnitString();
        }

        public string ToUnitString()
        {
            // The unit is chosen from the absolute value, so a negative value gets the same unit
            // as its positive counterpart; for example 2500 m⁻¹ reaches the mm⁻¹ branch and prints
            // as 2.5 mm⁻¹.
            double unsignedSI = Math.Abs(this.onePerMeter);
            if (unsignedSI >= 1E9)
            {
                return $"{onePerMeter * 0.000000001:0.###} nm⁻¹";
            }     
            else if (unsignedSI >= 1E6)
            {
                return $"{onePerMeter * 0.000001:0.###} µm⁻¹";
            }
            else if (unsignedSI >= 1E3)
            {
                return $"{onePerMeter * 0.001:0.###} mm⁻¹";
            }
            else if (unsignedSI >= 1)
            {
                return $"{onePerMeter:0.###} m⁻¹";
            }
            else if (unsignedSI >= 0.00001)
            {
                // Magnitudes from 0.00001 up to just under 1 per meter are shown per kilometer,
                // for example 0.25 m⁻¹ prints as 250 km⁻¹.
                return $"{onePerMeter * 1000:0.###} km⁻¹";
            }
            else
            {
                // Any magnitude below 0.00001 per meter, including exact zero, prints as 0 m⁻¹
                // whatever its sign.
                return $"0 m⁻¹";
            }
        }

        public int CompareTo(ReciprocalLength other)
        {
            return this.onePerMeter.CompareTo(other.onePerMeter);
        }
    }

}
