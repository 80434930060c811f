/*
 * The code-behind only loads the XAML-defined layout for a timeline item's likes display and adds
 * no behaviour of its own.
 */
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using syterex.Utilities;
using valritec.Models;
using valritec.Utilities;
using jallevo;

namespace syterex.Controls
{
    public partial class TimelineLikesUserControl : UserControl
    {
        public TimelineLikesUserControl()
        {
            InitializeComponent();
        }
    }
}
