/*
 * Moves a combo box's selection by one item for each mouse wheel event, stopping at either end
 * rather than wrapping.
 */
using System.Windows.Controls;
using System.Windows.Input;


namespace Lanlefen
{
    public static class UiBehaviors
    {
        /// <summary>
        /// Scrolls a combo box selection on a mouse wheel event
        /// </summary>
        /// <param name="comboBox"></param>
        /// <param name="mouseArgs"></param>
        public static void ScrollComboBox(ComboBox comboBox, MouseWheelEventArgs mouseArgs)
        {
            if (mouseArgs.Delta == 0)
            {
                return;
            }

            int selection = comboBox.SelectedIndex;

            // A positive delta selects the next item: with 5 items, index 2 becomes 3 while index
            // 4 stays. With no selection (-1), a positive delta selects item 0 and a negative one
            // changes nothing.
            if (mouseArgs.Delta > 0)
            {
                selection++;
                if (selection >= comboBox.Items.Count)
                {
                    return;
                }
            }
            else
            {
                selection--;
                if (selection < 0)
                {
                    return;
                }
            }

            comboBox.SelectedIndex = selection;
        }
    }
}
