/*
 * Holds one system fault entry for display, an icon path and an info text. Each setter goes
 * through ObservableObject.SetProperty, which names the changed property with a lambda expression
 * instead of a string.
 */
using MVVMFramework;

namespace Thorlabs.Device.Plugin.Model
{
    public class SystemFault_Model : ObservableObject
    {
        private string _iconPath;
        private string _info;
        public SystemFault_Model()
        {
        }

        public string IconPath
        {
            get { return _iconPath; }
            set
            {
                SetProperty(ref _iconPath, value, () => IconPath);
            }
        }

        public string Info
        {
            get { return _info; }
            set
            {
                SetProperty(ref _info, value, () => Info);
            }
        }

    }
}
