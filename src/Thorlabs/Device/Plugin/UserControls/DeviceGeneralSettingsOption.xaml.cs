/*
 * Code-behind for a settings user control. Pressing Enter in a bound numeric text box commits its
 * text to the bound source at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceGeneralSettingsOption.xaml
    /// </summary>
    public partial class DeviceGeneralSettingsOption : UserControl
    {
        public DeviceGeneralSettingsOption()
        {
            InitializeComponent();
        }

        private void TL_NumericTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var box = sender as TextBox;
                // A TextBox Text binding updates its source on focus loss by default. Marking the
                // key handled stops the event from routing further.
                var binding = BindingOperations.GetBindingExpression(box, TextBox.TextProperty);
                binding?.UpdateSource();
                e.Handled = true;
            }
        }
    }
}
