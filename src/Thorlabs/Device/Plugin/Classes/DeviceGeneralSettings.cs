/*
 * Holds five device-wide settings, two 16-bit knob values and three flags, as bindable properties
 * built on Prism's BindableBase. Each setter returns early on an unchanged value and otherwise
 * stores it through SetProperty, which raises PropertyChanged under that property's name. The
 * settings are independent of one another, and the empty constructor leaves the numbers at 0 and
 * the flags at false.
 */
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.Classes
{
    public class DeviceGeneralSettings: BindableBase
    {
        public DeviceGeneralSettings()
        { }

        /// <summary>
        /// No range is enforced here, so any ushort from 0 to 65535 is stored as given; the same
        /// holds for KnobBrightness.
        /// </summary>
        public ushort KnobTimeout
        {
            get { return _knobTimeout; }
            set
            {
                // SetProperty also compares before raising, so an unchanged value raises no
                // notification either way.
                if (_knobTimeout == value)
                {
                    return;
                }

                SetProperty(ref _knobTimeout, value);
            }
        }
        private ushort _knobTimeout;

        public ushort KnobBrightness
        {
            get { return _knobBrightness; }
            set
            {
                if (_knobBrightness == value)
                {
                    return;
                }

                SetProperty(ref _knobBrightness, value);
            }
        }
        private ushort _knobBrightness;

        public bool DisableKnobBacklight
        {
            get { return _disableKnobBacklight; }
            set
            {
                if (_disableKnobBacklight == value)
                {
                    return;
                }

                SetProperty(ref _disableKnobBacklight, value);
            }
        }
        private bool _disableKnobBacklight;


        public bool EnableBlanking
        {
            get { return _enableBlanking; }
            set
            {
                if (_enableBlanking == value)
                {
                    return;
                }

                SetProperty(ref _enableBlanking, value);
            }
        }
        private bool _enableBlanking;

        public bool AllowSavingAmplitudeEnabledStatus
        {
            get { return _allowSavingAmplitudeEnabledStatus; }
            set
            {
                if (_allowSavingAmplitudeEnabledStatus == value)
                {
                    return;
                }

                SetProperty(ref _allowSavingAmplitudeEnabledStatus, value);
            }
        }
        private bool _allowSavingAmplitudeEnabledStatus;
    }
}
