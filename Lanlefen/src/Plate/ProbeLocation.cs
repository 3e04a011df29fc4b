/*
 * Holds one probe position: a UI offset, a center on the plate, a tag, a holder offset and a
 * mutable selection flag.
 */
using System.Windows;

namespace Lanlefen.Plate
{
	public class ProbeLocation
	{
		/// <summary>
		/// The copy also carries IsSelected, which the main constructor leaves false.
		/// </summary>
		public ProbeLocation(ProbeLocation p)
			: this(p.UIOffset, p.ProbeCenter, p.Tag, p.HolderOffset)
		{
			IsSelected = p.IsSelected;
		}

		public ProbeLocation(System.Windows.Point uiOffset, PlatePos2D probeCenter, string tag, Length holderOffset)
		{
			UIOffset = uiOffset;
			ProbeCenter = probeCenter;
			Tag = tag;
			HolderOffset = holderOffset;
		}

		public Length HolderOffset { get; private set; }

		public bool IsSelected { get; set; }

		public string Tag { get; private set; }

		public PlatePos2D ProbeCenter { get; private set; }

		public System.Windows.Point UIOffset { get; private set; }
	}
}
