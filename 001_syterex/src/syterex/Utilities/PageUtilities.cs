using System;
using System.Windows;
using System.Windows.Media;

namespace syterex.Utilities
{
    public static class PageUtilities
    {
        /// <summary>
        /// Walks up the visual tree from startObject to the first element of the given type (a
        /// Page, say); null when there is none.
        /// </summary>
        public static DependencyObject GetDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
        {
            DependencyObject parent = startObject;
            while (parent != null && !type.IsInstanceOfType(parent))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }
    }
}
