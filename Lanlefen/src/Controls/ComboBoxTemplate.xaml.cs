/*
 * Adds an inheritable attached flag that makes the mouse wheel scroll one line per event, and
 * recaptures the mouse for the combo box subtree when a mouse-up comes from a SurfaceThumb.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Surface.Presentation.Controls.Primitives;

namespace Lanlefen.Controls
{
    /// <summary>
    /// Interaction logic for ComboBoxTemplate.xaml
    /// </summary>
    public partial class ComboBoxTemplate
    {
        #region SingleLineScrolling

        /// <summary>
        /// Inherits lets a value set on an ancestor reach the scroll host inside the template; the
        /// default false keeps normal wheel scrolling.
        /// </summary>
        public static readonly DependencyProperty SingleLineScrollingProperty =
            DependencyProperty.RegisterAttached(
                "SingleLineScrolling",
                typeof(bool),
                typeof(ComboBoxTemplate), 
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetSingleLineScrolling(DependencyObject obj)
        {
            return (bool) obj.GetValue(SingleLineScrollingProperty);
        }

        public static void SetSingleLineScrolling(DependencyObject obj, bool value)
        {
            obj.SetValue(SingleLineScrollingProperty, value);
        }

        #endregion

        private void ScrollInfo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var source = sender as DependencyObject;
            if (source == null)
                return;

            var scrollInfo = source as IScrollInfo;
            if (scrollInfo == null)
                return;

            if (!scrollInfo.CanVerticallyScroll)
                return;

            if (!GetSingleLineScrolling(source))
                return;

            // A positive Delta scrolls up; each event moves exactly one line, whatever the Delta
            // magnitude.
            if (e.Delta > 0)
                scrollInfo.LineUp();
            else
                scrollInfo.LineDown();
            
            // Marking the event handled stops the default wheel scrolling from also running.
            e.Handled = true;
        }

        private void ComboBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is SurfaceThumb))
                return;

            var element = sender as IInputElement;

            // SubTree capture keeps mouse input on the combo box and its descendants.
            Mouse.Capture(element, CaptureMode.SubTree);
        }
    }
}
