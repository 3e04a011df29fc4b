/*
 * Represents a pressure as a double count of millibar, converting to pascal on request and writing
 * and reading "number unit" text. Writing keeps six significant digits, so text can lose
 * precision. TryParse accepts either unit name in any letter case, or no unit.
 */
using System;
using System.Globalization;

namespace Lanlefen
{
    /// <summary>
    /// Pressure, stored in mbar. Text is "number unit" in the invariant culture, e.g. "12.5 mbar" or
    /// "0.2 Pa"; TryParse reads what ToUnitString writes, and a bare number as mbar.
    /// </summary>
    public struct Pressure : IComparable<Pressure>
    {
        public enum PressureUnits
        {
            MBar,
            Pascal
        }

        private readonly double millibar;

        private Pressure(double millibar)
        {
            this.millibar = millibar;
        }

        public static Pressure FromMillibar(double millibar)
        {
            return new Pressure(millibar);
        }

        public static Pressure FromPascal(double pascal)
        {
            // 100 Pa is 1 mbar, so 50 Pa is stored as 0.5.
            return new Pressure(pascal / 100);
        }

        public double ToMillibar()
        {
            return millibar;
        }

        public double To(PressureUnits unit)
        {
            return unit == PressureUnits.Pascal ? millibar * 100 : millibar;
        }

        public string ToUnitString(PressureUnits unit)
        {
            // G6 keeps six significant digits and switches to exponent form from a million up:
            // 1234567 mbar gives "1.23457E+06 mbar", which TryParse reads back as 1234570.
            return To(unit).ToString("G6", CultureInfo.InvariantCulture) + " " + UnitName(unit);
        }

        public override string ToString()
        {
            return ToUnitString(PressureUnits.MBar);
        }

        public static bool TryParse(string text, out Pressure pressure)
        {
            pressure = default(Pressure);
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            var unit = PressureUnits.MBar;
            // The first unit name the text ends with is cut off, and text without one stays in
            // MBar. "0.2 Pa" leaves "0.2 ", which NumberStyles.Float accepts with its trailing
            // space, giving 0.002 mbar.
            foreach (PressureUnits candidate in Enum.GetValues(typeof(PressureUnits)))
            {
                if (text.EndsWith(UnitName(candidate), StringComparison.OrdinalIgnoreCase))
                {
                    unit = candidate;
                    text = text.Substring(0, text.Length - UnitName(candidate).Length);
                    break;
                }
            }
            double value;
            // Text that is only a unit name, or carries other words, fails here and leaves
            // pressure at zero.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;
            pressure = unit == PressureUnits.Pascal ? FromPascal(value) : FromMillibar(value);
            return true;
        }

        private static string UnitName(PressureUnits unit)
        {
            return unit == PressureUnits.Pascal ? "Pa" : "mbar";
        }

        public int CompareTo(Pressure other)
        {
            return millibar.CompareTo(other.millibar);
        }
    }
}
