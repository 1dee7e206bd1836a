/*
 * Adds a selection flag to one amplitude waveform model. SelectAmplitudeWaveform clears the
 * previous item's IsActive before setting the new one's, so at most one waveform shows as
 * selected.
 */
using MVVMFramework;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ViewModel
{
    /// <summary>
    /// One amplitude waveform choice; IsActive marks the selected one.
    /// </summary>
    public class Amplitude_ViewModel : ViewModelBase<Amplitude_Model>
    {
        public Amplitude_ViewModel(Amplitude_Model model) : base(model)
        {
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                SetProperty(ref _isActive, value, () => IsActive);
            }
        }
    }
}
