namespace Lanlefen
{
	public static class PlateUtils
	{
		/// <summary>
		/// Converts a 1-based index to spreadsheet-style letters, e.g. 1→"A", 26→"Z", 27→"AA",
		/// 28→"AB". Needs n ≥ 1.
		/// </summary>
		public static string GetNameFromNumber(int n)
		{
			var rem = (n - 1) % 26;
			var chr = (char)(65 + rem);
			var res = (n - 1) / 26;
			return (res > 0) ? GetNameFromNumber(res) + chr : chr + "";
		}
	}
}
