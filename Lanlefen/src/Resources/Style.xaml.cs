/*
 * Code-behind for a resource dictionary whose handler scrolls a ListBox to its selected item.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanlefen.Resources
{
	public partial class Style : ResourceDictionary
	{
		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var listBox = sender as ListBox;
			// A sender that is not a ListBox is ignored because the cast gives null.
			listBox?.ScrollIntoView(listBox.SelectedItem);
		}
	}
}
