/*
 * Exposes the localized resources held by jallevo.LocalizedStrings through an instance property of
 * this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using jallevo.Resources;

namespace syterex
{
    public class LocalizedStrings
    {
        /// <summary>
        /// Stores nothing itself; each read delegates to the static property.
        /// </summary>
        public jallevo.Resources.AppResources LocalizedResources { get { return jallevo.LocalizedStrings.LocalizedResources; } }

        public LocalizedStrings()
        {
        }
    }
}
