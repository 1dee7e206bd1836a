/*
 * Holds one stored user-setting slot: name, note, allocation flag, DC offset with limits, sweep
 * expansion, PDAmpGain, trigger with limits, ramp mode and references to calibration, general
 * settings and knob controls. SweepExpansion and PDAmpGain are kept as strings, which are what XML
 * serialization writes. Each string setter maps a known label to an index held in a numeric
 * property that is not serialized, so deserializing the string restores both. Clearing IsAllocated
 * drives a reset through the ordinary setters, so every changed property raises its own
 * notification.
 */
using Prism.Mvvm;
using System;
using System.Xml.Serialization;
using Thorlabs.Device.Plugin.Classes;

namespace Thorlabs.Device.Plugin.Model
{
    /// <summary>
    /// Bindable stored user setting slot. Each setter returns early on an equal value, so no change
    /// notification fires for a repeated assignment.
    /// </summary>
    public class UserSetting_Model : BindableBase
    {
        private string _userSettingName;
        private string _note;
        private bool _isAllocated;

        private double _dc_Offset;
        private double _dc_Offset_MinLimit;
        private double _dc_Offset_MaxLimit;

        private ushort _sweepExpansionValue;
        private string _sweepExpansion = "";

        private ushort _pDAmpGainValue;
        private string _pDAmpGain = "";

        private ushort _trigger;
        private ushort _trigger_MinLimit;
        private ushort _trigger_MaxLimit;

        private byte _rampModeSel;

        private FabryPerotInterferometerCalibration_Model _calibration;

        private DeviceGeneralSettings _deviceGeneralSettings;
        private KnobControls _knobControls;

        /// <summary>
        /// Leaves every reference member null, every number zero and _isAllocated false. Setting
        /// IsAllocated to false on a new instance therefore returns early and runs no reset.
        /// </summary>
        public UserSetting_Model()
        {

        }

        public string UserSettingName
        {
            get
            {
                return _userSettingName;
            }
            set
            {
                if (_userSettingName == value)
                {
                    return;
                }

                // SetProperty also compares the values and skips notification when they are equal,
                // so the early return above only short-circuits that same check.
                SetProperty(ref _userSettingName, value, "UserSettingName");
            }
        }

        public string Note
        {
            get { return _note; }
            set
            {
                if (_note == value)
                {
                    return;
                }
                SetProperty(ref _note, value, "Note");
            }
        }

        /// <summary>
        /// Clearing allocation resets the slot to defaults: the name becomes "(Empty)" and every
        /// numeric value and limit becomes zero.
        /// </summary>
        public bool IsAllocated
        {
            get { return _isAllocated; }
            set
            {
                if (_isAllocated == value)
                {
                    return;
                }

                // Setting the flag to true only stores it; no values are restored or filled in.
                SetProperty(ref _isAllocated, value, "IsAllocated");

                // Runs after the flag itself is stored and notified. Calibration must be non-null
                // here, or clearing a slot throws NullReferenceException.
                if (_isAllocated == false)
                {
                    // Each assignment goes through its own setter, so listeners get a separate
                    // PropertyChanged for every value that actually changes, not one event for the
                    // whole reset.
                    UserSettingName = "(Empty)";
                    Note = "";
                    DC_Offset = 0;
                    DC_Offset_MinLimit = 0;
                    DC_Offset_MaxLimit = 0;

                    SweepExpansionValue = 0;
                    // Setting the string to "0" falls through to the default branch in
                    // SweepExpansion, so SweepExpansionValue is zero either way.
                    SweepExpansion = "0";
                    PDAmpGainValue = 0;
                    // "0" matches no known gain, so PDAmpGainValue also becomes zero through the
                    // string setter.
                    PDAmpGain = "0";

                    Trigger = 0;
                    Trigger_MinLimit = 0;
                    Trigger_MaxLimit = 0;
                    RampModeSel = 0;

                    // The calibration values are written into the existing Calibration object
                    // rather than replacing it, so no Calibration change notification is raised by
                    // this class.
                    Calibration.RiseTime = 0;
                    Calibration.RiseTime_MinLimit = 0;
                    Calibration.RiseTime_MaxLimit = 0;

                    Calibration.Amplitude = 0;
                    Calibration.Amplitude_MinLimit = 0;
                    Calibration.Amplitude_MaxLimit = 0;
                }
            }
        }

        // DC_Offset
        public double DC_Offset
        {
            get { return _dc_Offset; }
            set
            {
                // The == check treats NaN as unequal to itself, but SetProperty's comparer treats
                // NaN as equal, so assigning NaN again still raises no notification.
                if (_dc_Offset == value)
                {
                    return;
                }
                SetProperty(ref _dc_Offset, value, "DC_Offset");
            }
        }
        public double DC_Offset_MinLimit
        {
            get { return _dc_Offset_MinLimit; }
            set
            {
                if (_dc_Offset_MinLimit == value)
                {
                    return;
                }
                // Limits are stored as given; nothing here checks MinLimit against MaxLimit or
                // clamps DC_Offset into their range.
                SetProperty(ref _dc_Offset_MinLimit, value, "DC_Offset_MinLimit");
            }
        }
        public double DC_Offset_MaxLimit
        {
            get { return _dc_Offset_MaxLimit; }
            set
            {
                if (_dc_Offset_MaxLimit == value)
                {
                    return;
                }

                SetProperty(ref _dc_Offset_MaxLimit, value, "DC_Offset_MaxLimit");
            }
        }


        /// <summary>
        /// Not written to XML; it is rebuilt from SweepExpansion when that string is deserialized.
        /// </summary>
        [XmlIgnore]
        public ushort SweepExpansionValue
        {
            get { return _sweepExpansionValue; }
            set
            {
                if (_sweepExpansionValue == value)
                {
                    return;
                }

                // Setting this directly does not update the SweepExpansion string, so the two can
                // disagree until the string is next assigned.
                SetProperty(ref _sweepExpansionValue, value, "SweepExpansionValue");
            }
        }
        //Sweep_Expansion
        public string SweepExpansion
        {
            get { return _sweepExpansion; }
            // A null value would throw at Equals after being stored, since the comparisons run on
            // the new field value.
            set
            {
                if (_sweepExpansion == value)
                {
                    return;
                }
                
                // The string is stored and notified before the index changes, so a listener
                // reacting to SweepExpansion still sees the old SweepExpansionValue.
                SetProperty(ref _sweepExpansion, value, "SweepExpansion");

                // Matching is exact and case-sensitive apart from the X/x pair. For example, "10x"
                // gives 3 and "100X" gives 6, while " 10X" or "10 X" match nothing and give 0.
                // Because "1X" also gives 0, an index of 0 does not show whether the label was
                // known.
                if (_sweepExpansion.Equals("1X") || _sweepExpansion.Equals("1x"))
                {
                    SweepExpansionValue = 0;
                    return;
                }
                else if (_sweepExpansion.Equals("2X") || _sweepExpansion.Equals("2x"))
                {
                    SweepExpansionValue = 1;
                    return;
                }
                else if (_sweepExpansion.Equals("5X") || _sweepExpansion.Equals("5x"))
                {
                    SweepExpansionValue = 2;
                    return;
                }
                else if (_sweepExpansion.Equals("10X") || _sweepExpansion.Equals("10x"))
                {
                    SweepExpansionValue = 3;
                    return;
                }
                else if (_sweepExpansion.Equals("20X") || _sweepExpansion.Equals("20x"))
                {
                    SweepExpansionValue = 4;
                    return;
                }
                else if (_sweepExpansion.Equals("50X") || _sweepExpansion.Equals("50x"))
                {
                    SweepExpansionValue = 5;
                    return;
                }
                else if (_sweepExpansion.Equals("100X") || _sweepExpansion.Equals("100x"))
                {
                    SweepExpansionValue = 6;
                    return;
                }
                else
                {
                    // Any unmatched label, including the reset value "0", lands here and maps to
                    // index 0.
                    SweepExpansionValue = 0; return;
                }
            }
        }

        /// <summary>
        /// Not serialized; derived from PDAmpGain.
        /// </summary>
        [XmlIgnore]
        public ushort PDAmpGainValue
        {
            get { return _pDAmpGainValue; }
            set
            {
                if (_pDAmpGainValue == value)
                {
                    return;
                }

                // A direct assignment leaves the PDAmpGain string unchanged, so the index and
                // string can differ until the string is next set.
                SetProperty(ref _pDAmpGainValue, value, "PDAmpGainValue");
            }
        }
        //PDAmpGain
        public string PDAmpGain
        {
            get { return _pDAmpGain; }
            set
            {
                if (_pDAmpGain == value)
                {
                    return;
                }
                
                SetProperty(ref _pDAmpGain, value, "PDAmpGain");

                // For example, "100k" gives 1 and "1M" gives 2. The same ordinal, case-sensitive
                // matching applies, so an unknown label falls to 0, the same index as "10K".
                if (_pDAmpGain.Equals("10K") || _pDAmpGain.Equals("10k"))
                {
                    PDAmpGainValue = 0;
                    return;
                }
                else if (_pDAmpGain.Equals("100K") || _pDAmpGain.Equals("100k"))
                {
                    PDAmpGainValue = 1;
                    return;
                }
                else if (_pDAmpGain.Equals("1M") || _pDAmpGain.Equals("1m"))
                {
                    PDAmpGainValue = 2;
                    return;
                }
                else
                {
                    PDAmpGainValue = 0;
                    return;
                }
            }
        }

        // Trigger
        public ushort Trigger
        {
            get { return _trigger; }
            set
            {
                if (_trigger == value)
                {
                    return;
                }

                // Any ushort is stored; Trigger is not checked against Trigger_MinLimit or
                // Trigger_MaxLimit.
                SetProperty(ref _trigger, value, "Trigger");
            }
        }
        public ushort Trigger_MinLimit
        {
            get { return _trigger_MinLimit; }
            set
            {
                if (_trigger_MinLimit == value)
                {
                    return;
                }

                SetProperty(ref _trigger_MinLimit, value, "Trigger_MinLimit");
            }
        }
        public ushort Trigger_MaxLimit
        {
            get { return _trigger_MaxLimit; }
            set
            {
                if (_trigger_MaxLimit == value)
                {
                    return;
                }

                SetProperty(ref _trigger_MaxLimit, value, "Trigger_MaxLimit");
            }
        }

        // RampModeSel
        public byte RampModeSel
        {
            get { return _rampModeSel; }
            set
            {
                if (_rampModeSel == value)
                {
                    return;
                }

                // Any byte value is accepted; no range of valid modes is enforced here.
                SetProperty(ref _rampModeSel, value, "RampModeSel");
            }
        }

        //Calibration
        public FabryPerotInterferometerCalibration_Model Calibration
        {
            get { return _calibration; }
            set
            {
                // Reference types are compared by reference, so assigning a different object with
                // identical contents still replaces the field and notifies.
                if (_calibration == value)
                {
                    return;
                }
                SetProperty(ref _calibration, value, "Calibration");
            }
        }

        //DeviceGeneralSettings
        public DeviceGeneralSettings DeviceGeneralSettings
        {
            get { return _deviceGeneralSettings; }
            set
            {
                if (_deviceGeneralSettings == value)
                {
                    return;
                }
                // The reference is stored as given; changes made inside the referenced object
                // raise no notification from this class.
                SetProperty(ref _deviceGeneralSettings, value, "DeviceGeneralSettings");
            }
        }

        public KnobControls KnobControls
        {
            get { return _knobControls; }
            set
            {
                if (_knobControls == value)
                {
                    return;
                }
                // As with the other references, null is accepted, and an instance that was never
                // assigned keeps this null.
                SetProperty(ref _knobControls, value, "KnobControls");
            }
        }
    }
}
