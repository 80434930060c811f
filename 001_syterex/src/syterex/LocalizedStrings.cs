using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using syterex_util.Resources;

namespace syterex
{
    /// <summary>
    /// Bindable wrapper so page layouts can reach shared resource strings through a public instance
    /// property.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Forwards to the utility library's static resources, so this class keeps no strings of
        /// its own.
        /// </summary>
        public syterex_util.Resources.AppResources LocalizedResources { get { return syterex_util.LocalizedStrings.LocalizedResources; } }

        public LocalizedStrings()
        {
        }
    }
}
