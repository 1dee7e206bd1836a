using System.Collections.Generic;
using System.Windows;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for StoreToDeviceWindow.xaml
    /// </summary>
    public partial class StoreToDeviceWindow : Window
    {
        private readonly List<string> _existingNames;
        private readonly int _slot;

        /// <summary>
        /// existingProfileNames holds the names of slots 1 to 5 in order. The chosen slot's own
        /// name may be kept; a name another slot already has is refused.
        /// </summary>
        public StoreToDeviceWindow(string sn, List<string> existingProfileNames, DeviceProfileIndex index)
        {
            InitializeComponent();
            _existingNames = existingProfileNames;
            _slot = (int)index;
            Title = "Store to Device Profile " + _slot + " (SN: " + sn + ")";
            string current = _slot >= 1 && _slot <= _existingNames.Count ? _existingNames[_slot - 1] : "";
            _nameBox.Text = current == "(Empty)" ? "" : current;
        }

        public string ConfigurationName => _nameBox.Text.Trim();

        private void OnOK(object sender, RoutedEventArgs e)
        {
            string name = ConfigurationName;
            for (int i = 0; i < _existingNames.Count; i++)
            {
                if (i != _slot - 1 && name.Length > 0 && _existingNames[i] == name)
                {
                    _message.Text = "Device profile " + (i + 1) + " already has this name.";
                    return;
                }
            }
            DialogResult = true;
        }
    }
}
