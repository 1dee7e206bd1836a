using System.Windows;
using BriveTix;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for COMPortWindow.xaml
    /// </summary>
    public partial class COMPortWindow : Window
    {
        /// <summary>
        /// Shows the device's virtual COM port; the caller opens the port before and closes it after.
        /// </summary>
        public COMPortWindow(string sn, TL_Device device)
        {
            InitializeComponent();
            Title = "COM Port (SN: " + sn + ")";
            _portName.Text = device.CommPortName;
        }
    }
}
