/*
 * WPF code-behind for a settings user control: the constructor loads its markup, and a key handler
 * pushes a text box's typed value to its data source when Return is pressed, without waiting for
 * the binding's own update trigger.
 */
namespace Thorlabs.Device.Plugin.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for <see cref="AppGeneralSettingsOption.xaml"/>
    /// </summary>
    public partial class AppGeneralSettingsOption : UserControl
    {
        #region Constructor .....................................................................................

        public AppGeneralSettingsOption()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles <see cref="Key"/>.Enter event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TL_NumericTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // The direct cast throws if this handler is attached to anything other than a
                // TextBox.
                TextBox tb = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;
                BindingExpression binding = BindingOperations.GetBindingExpression(tb, prop);
                // The expression is null when Text isn't data-bound, so there is nothing to push.
                if (binding != null)
                {
                    binding.UpdateSource();
                }

                // Marked handled even without a binding, so Return stops routing to parent
                // elements.
                e.Handled = true;
            }
        }
        #endregion ..............................................................................................
    }
}
