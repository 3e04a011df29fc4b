/*
 * Converts a 1-based number into spreadsheet-style letters by recursing on the quotient.
 */
namespace Lanlefen
{
	public static class PlateUtils
	{
		/// <summary>
		/// n is 1-based. 26 gives "Z", 27 gives 'A' plus "A" = "AA", and 28 gives "AB". Values
		/// below 1 do not map to letters.
		/// </summary>
		public static string GetNameFromNumber(int n)
		{
			var remainder = (n - 1) % 26;
			var letter = (char)('A' + remainder);
			var quotient = (n - 1) / 26;
			return (quotient > 0) ? GetNameFromNumber(quotient) + letter : letter + "";
		}
	}
}
