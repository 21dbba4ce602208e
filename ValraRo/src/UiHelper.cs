/*
 * Extension methods that walk up the WPF element tree. For each element, the parent lookup tries
 * the content parent first, then the logical parent, and falls back to the visual tree.
 * TryFindParent repeats that step until it meets the requested type or runs out of parents.
 */
using System.Windows;
using System.Windows.Media;

namespace ValraRo
{
    public static class UiHelper
    {
        /// <summary>
        /// The starting element is never tested itself; the search begins at its parent and returns
        /// null when the top of the tree is reached without a match.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parentObject = GetParentObject(child);

            if (parentObject == null)
            {
                return null;
            }

            var parent = parentObject as T;
            return parent ?? TryFindParent<T>(parentObject);
        }

        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }

            var contentElement = child as ContentElement;

            // Content elements are not visuals, so this branch returns without reaching the
            // visual-tree lookup below.
            if (contentElement != null)
            {
                var parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                {
                    return parent;
                }

                var frameworkContentElement = contentElement as FrameworkContentElement;
                return frameworkContentElement == null ? null : frameworkContentElement.Parent;
            }
            else
            {
                // A FrameworkElement's logical parent is preferred; only when it has none does the
                // visual parent below serve, as it also does for all other element kinds.
                var frameworkElement = child as FrameworkElement;
                if (frameworkElement != null)
                {
                    var parent = frameworkElement.Parent;
                    if (parent != null)
                    {
                        return parent;
                    }
                }
            }

            return VisualTreeHelper.GetParent(child);
        }

    }
}
