/*
 * Declares a generic tree node contract that exposes its children and its parent.
 */
using System.Collections.Generic;
using System.Windows.Controls;
namespace LinqToVisualTree
{
    public interface ILinqTree<T>
    {
        IEnumerable<T> Children();
        T Parent { get; }
    }
}
