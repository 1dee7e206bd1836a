/*
 * Code-behind for the knob controls user control. Enter in a numeric text box pushes its text to
 * the bound source without waiting for focus loss.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Thorlabs.Device.Plugin.UserControls
{
    /// <summary>
    /// Interaction logic for KnobControlsOption.xaml
    /// </summary>
    public partial class KnobControlsOption : UserControl
    {
        public KnobControlsOption()
        {
            InitializeComponent();
        }

        private void TL_NumericTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key==Key.Enter)
            {
                var box = sender as TextBox;
                var binding = BindingOperations.GetBindingExpression(box, TextBox.TextProperty);
                // Skipped when the box has no Text binding; the key is marked handled either way.
                binding?.UpdateSource();
                e.Handled = true;
            }
        }
    }
}
