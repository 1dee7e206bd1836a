/*
 * Holds two general application settings, an auto-save switch and an auto-save interval, as
 * bindable properties for views to bind to. Each setter returns early when the new value equals
 * the current one and otherwise goes through SetProperty, which stores the value and raises a
 * change notification under the given property name.
 */
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.Classes
{
    public class AppGeneralSettings : BindableBase
    {
        private bool _autoSaveUserSettings;
        private int _autoSaveTimeInterval;

        public AppGeneralSettings()
        {

        }

        public bool AutoSaveUserSettings
        {
            get { return _autoSaveUserSettings; }
            set
            {
                if (_autoSaveUserSettings == value)
                {
                    return;
                }
                SetProperty(ref _autoSaveUserSettings, value, "AutoSaveUserSettings");
            }
        }

        public int AutoSaveTimeInterval
        {
            get { return _autoSaveTimeInterval; }
            set
            {
                if (_autoSaveTimeInterval == value)
                {
                    return;
                }

                SetProperty(ref _autoSaveTimeInterval, value, "AutoSaveTimeInterval");
            }
        }
    }
}
