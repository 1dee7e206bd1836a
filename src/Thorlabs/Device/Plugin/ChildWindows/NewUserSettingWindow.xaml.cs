using System.Collections.Generic;
using System.Windows;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for NewUserSettingWindow.xaml
    /// </summary>
    public partial class NewUserSettingWindow : Window
    {
        private readonly List<string> _existingNames;
        private readonly string _ownName;

        /// <summary>
        /// Opens with the slot's current name and note. The slot's own name may be kept; the
        /// names of the other slots may not be reused.
        /// </summary>
        public NewUserSettingWindow(string sn, List<string> existingUserSettingNames, UserSetting_Model model)
        {
            InitializeComponent();
            Title = "Save User Setting (SN: " + sn + ")";
            _existingNames = existingUserSettingNames;
            _ownName = model.UserSettingName;
            _nameBox.Text = model.UserSettingName;
            _noteBox.Text = model.Note;
        }

        public string UserSettingName => _nameBox.Text.Trim();
        public string UserSettingNote => _noteBox.Text;

        private void OnOK(object sender, RoutedEventArgs e)
        {
            string name = UserSettingName;
            if (name.Length == 0 || name == "(Empty)")
                _message.Text = "Enter a name.";
            else if (name != _ownName && _existingNames.Contains(name))
                _message.Text = "A user setting named \"" + name + "\" already exists.";
            else
                DialogResult = true;
        }
    }
}
