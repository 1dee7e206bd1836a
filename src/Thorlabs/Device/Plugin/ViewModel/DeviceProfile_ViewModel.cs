/*
 * Holds one profile slot's display state as bindable properties; each setter goes through
 * SetProperty, which stores the value and raises PropertyChanged only when it differs from the old
 * one, so bound list rows refresh on real changes.
 */
using System.Windows.Media;
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.ViewModel
{
    /// <summary>
    /// One device profile slot (index 1 to 5) as shown in the device profile list.
    /// </summary>
    public class DeviceProfile_ViewModel : BindableBase
    {
        #region Properties

        private string _profile_Name;
        public string Profile_Name
        {
            get { return _profile_Name; }
            set { SetProperty(ref _profile_Name, value); }
        }

        private bool _isAllocated;
        public bool IsAllocated
        {
            get { return _isAllocated; }
            set { SetProperty(ref _isAllocated, value); }
        }

        private SolidColorBrush _cb_Foreground;
        public SolidColorBrush CB_Foreground
        {
            get { return _cb_Foreground; }
            // SolidColorBrush is compared by reference here, so assigning a new brush of the same
            // colour still counts as a change and notifies.
            set { SetProperty(ref _cb_Foreground, value); }
        }

        /// <summary>
        /// Device slot index, sent to the device as the profile_index parameter.
        /// </summary>
        private byte _profileIndex;
        public byte ProfileIndex
        {
            get { return _profileIndex; }
            // The class itself does not hold the value to slots 1 to 5; any byte is stored.
            set { SetProperty(ref _profileIndex, value); }
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        private bool _isDeletable;
        public bool IsDeletable
        {
            get { return _isDeletable; }
            set { SetProperty(ref _isDeletable, value); }
        }

        #endregion Properties
    }
}
