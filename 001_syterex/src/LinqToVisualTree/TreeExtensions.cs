using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LinqToVisualTree
{
    public static class TreeExtensions
    {
        /// <summary>
        /// All the elements below item in the visual tree, depth first, that are of type T.
        /// </summary>
        public static IEnumerable<DependencyObject> Descendants<T>(this DependencyObject item)
        {
            return Descendants(item).Where(i => i is T);
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject item)
        {
            ILinqTree<DependencyObject> adapter = new VisualTreeAdapter(item);
            foreach (var child in adapter.Children())
            {
                yield return child;

                foreach (var grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
