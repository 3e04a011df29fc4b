/*
 * Tests small shared types: Pressure text round trips and rejection of bad text, commands executed
 * without a parameter, Range checks and coercion, and a stream that keeps only the newest values.
 */
using System;
using Lanlefen;
using Xunit;

namespace Cora.Tests
{
    public class UnitTests
    {
        [Fact]
        public void PressureTextRoundTrips()
        {
            Pressure parsed;
            // The default ToString output must parse back, and 12.5 mbar must survive exactly.
            Assert.True(Pressure.TryParse(Pressure.FromMillibar(12.5).ToString(), out parsed));
            Assert.Equal(12.5, parsed.ToMillibar());
            Assert.True(Pressure.TryParse(Pressure.FromPascal(0.2).ToUnitString(Pressure.PressureUnits.Pascal), out parsed));
            // Pascal values are compared to 9 decimal places, so tiny floating-point differences
            // are allowed.
            Assert.Equal(0.2, parsed.To(Pressure.PressureUnits.Pascal), 9);
        }

        [Fact]
        public void PressureParseRejectsBadText()
        {
            Pressure parsed;
            Assert.False(Pressure.TryParse("", out parsed));
            Assert.False(Pressure.TryParse("twelve mbar", out parsed));
            // psi is not an accepted unit, so text with a valid number still fails.
            Assert.False(Pressure.TryParse("12 psi", out parsed));
        }

        [Fact]
        public void CommandWithoutAParameterGetsTheDefault()
        {
            int? received = null;
            // A null parameter reaches the action as default(int), which is 0, and
            // CanExecute(null) passes 0 to the predicate as well.
            var command = new DelegateCmd<int>(value => received = value);
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(0, received);
            Assert.True(new ConditionalDelegateCmd<int>(value => { }, value => value == 0).CanExecute(null));
        }

        [Fact]
        public void RangeChecksAndCoerces()
        {
            var range = new Range<Pressure>(Pressure.FromMillibar(-200), Pressure.FromMillibar(200));
            // Both ends are inclusive: 200 mbar is within the range and 200.1 mbar is not.
            Assert.True(range.IsWithinRange(Pressure.FromMillibar(200)));
            Assert.False(range.IsWithinRange(Pressure.FromMillibar(200.1)));
            Assert.Throws<ArgumentOutOfRangeException>(() => range.EnsureIsWithinRange(Pressure.FromMillibar(-201)));
            // Coerce clamps to the nearest bound, so -500 mbar becomes -200 mbar.
            Assert.Equal(-200, range.Coerce(Pressure.FromMillibar(-500)).ToMillibar());
        }

        [Fact]
        public void StreamKeepsTheNewestValues()
        {
            // After adding 1 to 5, only 3, 4 and 5 remain. GetLatestValues returns the newest
            // values oldest first, and asking for more than are held returns only the ones held.
            var stream = new StreamDataAcquisitionFS(10, 3);
            foreach (var value in new double[] { 1, 2, 3, 4, 5 })
                stream.Add(value);
            Assert.Equal(3, stream.Count);
            Assert.Equal(new double[] { 4, 5 }, stream.GetLatestValues(2));
            Assert.Equal(new double[] { 3, 4, 5 }, stream.GetLatestValues(10));
        }
    }
}
