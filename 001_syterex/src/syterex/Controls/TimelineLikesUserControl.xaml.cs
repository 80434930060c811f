using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using syterex.Utilities;
using syterex_core.Models;
using syterex_core.Utilities;
using syterex_util;

namespace syterex.Controls
{
    public partial class TimelineLikesUserControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout. This class adds no behavior of its own.
        /// </summary>
        public TimelineLikesUserControl()
        {
            InitializeComponent();
        }
    }
}
