/*
 * Calibration dialog whose data context is the shared main view model, so its bindings resolve
 * against that model. The window itself adds a serial-number title, an OK that closes with a true
 * result, and Return-key commits for text boxes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for CalibrateWindow.xaml
    /// </summary>
    public partial class CalibrateWindow : Window, INotifyPropertyChanged
    {
        MainContentViewModel _main_VM;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName));
            }
        }

        public CalibrateWindow(string sn, MainContentViewModel vm)
        {
            InitializeComponent();
            _main_VM = vm;
            DataContext = vm;
            WindowTitle = "Calibrate Fabry-Perot Interferometer Controller (SN: " + sn + ")";
            // WindowTitle is a plain auto-property, so listeners learn of the title only through
            // this explicit notification.
            OnPropertyChanged("WindowTitle");
        }


        public string WindowTitle { get; set; }



        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return pushes the box's current text into its bound source at once, without waiting
            // for the binding's usual trigger. The key is then marked handled so it goes no
            // further.
            if (e.Key == Key.Return)
            {
                var textBox = (System.Windows.Controls.TextBox)sender;
                var exp = System.Windows.Data.BindingOperations.GetBindingExpression(textBox, System.Windows.Controls.TextBox.TextProperty);
                // The expression is null when the box's Text has no binding; such a box still
                // swallows Return.
                if (exp != null)
                    exp.UpdateSource();
                e.Handled = true;
            }
        }
    }

}
