/*
 * Wraps a single double holding a sensitivity in meters per volt, so values made from mm/V or µm/V
 * inputs share one scale for arithmetic and comparison. Each factory converts into that SI value,
 * and each accessor, operator and CompareTo works on it, with every operator returning a new
 * value. ToUnitString picks m/V, mm/V, µm/V or nm/V from the magnitude, treating exact zero
 * separately, and prints at most three decimals.
 */
using System;

namespace Lanlefen
{
    /// <summary>
    /// Sensitivity SI = meter per Volt (m/V)
    /// </summary>
    public struct Sensitivity : IComparable<Sensitivity>
    {
        private readonly double meterPerVolt;

        private Sensitivity(double meterPerVolt)
        {
            this.meterPerVolt = meterPerVolt;
        }

        public static Sensitivity FromSI(double sensitivityInSI)
        {
            return new Sensitivity(sensitivityInSI); 
        }

        /// <summary>
        /// One millimeter per volt is 0.001 meters per volt, so 5 mm/V is stored as 0.005.
        /// </summary>
        public static Sensitivity FromMmPerVolt(double mmPerVolt)
        {
            return FromSI(mmPerVolt * 0.001);
        }

        public static Sensitivity FromUmPerVolt(double umPerVolt)
        {
            return FromSI(umPerVolt * 0.000001);
        }

        public double ToSI()
        {
            return meterPerVolt;
        }

        public double ToMmPerVolt()
        {
            return meterPerVolt * 1000;
        }

        public double ToUmPerVolt()
        {
            return meterPerVolt * 1000000;
        }

        public static Sensitivity operator *(Sensitivity p, double d)
        {
            return FromSI(p.meterPerVolt * d);
        }

        public static Sensitivity operator /(Sensitivity p, double d)
        {
            return FromSI(p.meterPerVolt / d);
        }

        public static Sensitivity operator +(Sensitivity p1, Sensitivity p2)
        {
            return FromSI(p1.meterPerVolt + p2.meterPerVolt);
        }

        public static Sensitivity operator -(Sensitivity p1, Sensitivity p2)
        {
            return FromSI(p1.meterPerVolt - p2.meterPerVolt);
        }

        /// <summary>
        /// Comparison delegates to double.CompareTo on the stored meters per volt.
        /// </summary>
        public static bool operator <(Sensitivity p1, Sensitivity p2)
        {
            return p1.CompareTo(p2) < 0;
        }

        public static bool operator >(Sensitivity p1, Sensitivity p2)
        {
            return p1.CompareTo(p2) > 0;
        }

        public override string ToString()
        {
            return ToUnitString();
        }

        public string ToUnitString()
        {
            // The unit depends on the absolute value; anything from 0.01 m/V up stays in m/V,
            // while 0.005 m/V falls to the next branch and prints as 5 mm/V.
            double unsignedSI = Math.Abs(this.meterPerVolt);
            if (unsignedSI >= 0.01)
            {
                return $"{meterPerVolt:0.###} m/V";
            }
            else if (unsignedSI > 1E-05)
            {
                return $"{meterPerVolt * 1000:0.###} mm/V";
            }
            else if (unsignedSI > 1E-08)
            {
                // This branch takes magnitudes above 1E-08 up to and including 1E-05, because the
                // test before it is strict; exactly 1E-05 prints as 10 µm/V.
                return $"{meterPerVolt * 1000000:0.###} µm/V";
            }
            else if (unsignedSI == 0)
            {
                // Exact zero is caught here, before the nanometer fallback, and printed in µm/V.
                return $"0 µm/V";
            }
            else
            {
                // Any nonzero magnitude up to 1E-08 lands here, for example 5E-09 m/V prints as 5
                // nm/V.
                return $"{meterPerVolt * 1000000000:0.###} nm/V";
            }
        }

        public int CompareTo(Sensitivity other)
        {
            return this.meterPerVolt.CompareTo(other.meterPerVolt);
        }
    }

}
