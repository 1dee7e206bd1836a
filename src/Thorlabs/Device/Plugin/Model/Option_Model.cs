/*
 * Pairs a display name with the WPF element to show for it.
 */
using System.Windows;

namespace Thorlabs.Device.Plugin.Model
{
    public class Option_Model
    {
        public Option_Model()
        {
        }

        public string DisplayName { get; set; }
        public FrameworkElement View { get; set; }
    }
}
