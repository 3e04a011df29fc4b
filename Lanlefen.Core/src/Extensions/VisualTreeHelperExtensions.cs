using System;
using System.Windows;
using System.Windows.Media;

namespace Lanlefen.Extensions
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// Find the first parent in the visual tree of a certain type
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            // The start node itself counts, so a child that is already a T is returned as is.
            var target = child as T;
            if (target != null) return target;
            var parent = VisualTreeHelper.GetParent(child);
            // Walks up one parent at a time until a T is found or the root is passed, in which
            // case null is returned.
            return parent != null ? FindVisualParent<T>(parent) : default(T);
        }

        /// <summary>
        /// Find the first descendant of a certain type
        /// </summary>
        public static T FindFirstChild<T>(this DependencyObject parent) where T : FrameworkElement
        {
            // A condition that always holds returns the first T in depth-first order.
            return parent.FindFirstChild((T t) => true);
        }

        /// <summary>
        /// Find the first descendant of a certain type which matches a certain condition
        /// </summary>
        public static T FindFirstChild<T>(this DependencyObject parent, Func<T, bool> condition) where T : FrameworkElement
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            T result = default(T);
            // Stops as soon as a match is found. Children are searched depth-first, so a deep
            // match under an earlier child wins over a shallower one under a later child.
            for (int i = 0; i < count && result == null; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                var candidate = child as T;
                // A T that fails the condition is still descended into, so matches nested inside
                // it are found.
                if (candidate != null && condition(candidate)) result = candidate;
                else result = FindFirstChild(child, condition);
            }
            return result;
        }
    }
}
