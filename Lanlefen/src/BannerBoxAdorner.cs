/*
 * Hosts one BannerBox as the only visual and logical child of an adorner drawn over a
 * FrameworkElement, and places it horizontally centered at the bottom of that element. Measuring
 * passes the constraint straight to the box. Arranging then lifts the box above any ErrorPresenter
 * found in the adorned element's visual tree. When the box would shrink or not fit, the adorner
 * calls Disappear on the box instead of arranging it.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;


namespace Lanlefen
{
    public class BannerBoxAdorner : Adorner
    {
        private BannerBox bannerBox;

        public BannerBoxAdorner(FrameworkElement adornedElement, BannerBox bannerBox) : base(adornedElement)
        {
            this.bannerBox = bannerBox;
            // Both registrations are needed for WPF to render the box and treat it as part of the
            // tree; GetVisualChild, VisualChildrenCount and LogicalChildren below report this same
            // single child.
            AddVisualChild(bannerBox);
            AddLogicalChild(bannerBox);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (bannerBox != null)
            {
                return MeasureBox(constraint);
            }

            return constraint;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (bannerBox != null)
            {
                ArrangeBox();
            }

            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return bannerBox;
            }

            throw new ArgumentOutOfRangeException(nameof(index));
        }

        protected override IEnumerator LogicalChildren
        {
            get { yield return bannerBox; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        private Size MeasureBox(Size constraint)
        {
            bannerBox.Measure(constraint);
            return bannerBox.DesiredSize;
        }

        private void ArrangeBox()
        {
            double boxWidth = bannerBox.DesiredSize.Width;
            double boxHeight = bannerBox.DesiredSize.Height;

            // A desired size below the size the box already has means the latest measure gave it
            // less room, so the box is dismissed rather than drawn smaller.
            if (boxWidth < bannerBox.ActualWidth || boxHeight < bannerBox.ActualHeight)
            {
                bannerBox.Disappear();
                return;
            }

            FrameworkElement adornedElement = (FrameworkElement) AdornedElement;
            double elementWidth = adornedElement.ActualWidth;
            double elementHeight = adornedElement.ActualHeight;
            double errorOffset = 0;
            // if an error text is possibily below, we must subtract its height, otherwise it might overlap
            ErrorPresenter errorPresenter = FindFirstChild<ErrorPresenter>(AdornedElement);
            if (errorPresenter != null)
            {
                errorOffset = errorPresenter.ActualHeight;
            }

            // Example: element 200x100, box 120x30, error text 20 high gives left (200-120)/2 = 40
            // and top 100-30-20 = 50.
            double left = (elementWidth - boxWidth) / 2;
            double top = elementHeight - boxHeight - errorOffset;

            // Negative when the box is wider than the element, or taller than the room left above
            // the error text.
            if (left < 0 || top < 0)
            {
                bannerBox.Disappear();
                return;
            }

            bannerBox.Arrange(new Rect(left, top, boxWidth, boxHeight));
        }

        [SharingCandidate(SharingCategory.Tooling)]
        private static T FindFirstChild<T>(DependencyObject parent) where T : FrameworkElement
        {
            // Depth-first search: each child is tested, and if it is not a T its subtree is
            // searched before the next sibling.
            if (parent == null)
            {
                return null;
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            T found = null;
            // The loop stops at the first match at any depth, so later siblings are not visited.
            for (int i = 0; i < childrenCount && found == null; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T match = child as T;

                if (match != null)
                {
                    found = match;
                }
                else
                {
                    found = FindFirstChild<T>(child);
                }
            }

            return found;
        }
    }
}
