using System.Windows.Controls;
using System.Windows.Input;

namespace TL_WPF_UserControls.UserControlClasses
{
    /// <summary>
    /// TextBox that takes only numeric typed input: digits, the decimal point and the minus sign.
    /// Text is TextBox.Text, so bindings and GetBindingExpression(TextBox.TextProperty) work as on a
    /// TextBox, and keys (Enter included) reach KeyDown handlers unhandled.
    /// </summary>
    public class TL_NumericTextBox : TextBox
    {
        public TL_NumericTextBox() { }

        /// <summary>
        /// Marks any other printable character handled, so it is not inserted. Control characters
        /// pass, so Enter and Backspace keep their usual effect.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c) && c != '.' && c != '-' && !char.IsControl(c))
                    e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }
    }
}
