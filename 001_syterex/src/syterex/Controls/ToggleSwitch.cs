/*
 * A subclass of the phone ToggleSwitch that keeps its Content label in step with its state,
 * showing the localized On or Off text.
 */
using System.Windows;
using System.Windows.Controls;
using jallevo.Resources;

namespace syterex.Controls
{
    public class ToggleSwitch : Microsoft.Phone.Controls.ToggleSwitch
    {
        public ToggleSwitch()
        {
            Checked += ToggleSwitch_Checked;
            Unchecked += ToggleSwitch_Unchecked;

            // IsChecked is a nullable bool, so both false and null start out with the Off label.
            if (IsChecked == true)
                Content = AppResources.On;
            else
                Content = AppResources.Off;
        }

        void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            Content = AppResources.Off;
        }

        void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            Content = AppResources.On;
        }
    }
}
