/*
 * Keeps a set of device limits and ranges in step with an open device, reads profile operation
 * results back from it, and seeds settings when the view model starts. Each limit setter stores
 * and notifies its value first, then converts it to a raw ushort and writes it with DeviceService
 * when IsDeviceOpen is true. Each UpdateXxxLimitFromSlider flag does extra work when it drops to
 * false: it reads the limit from the device and, if that differs from the held value, writes the
 * held value again. That check is skipped while isInInit is set, which InitSettingReport holds
 * true for its whole body. The setters share the uint16Value field as scratch space.
 * InitProfileReport must create the profile parameter handles before GetProfileReport, which reads
 * a finished profile operation and updates the matching _deviceProfileVMs entries and the
 * active-profile label.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using BriveTix;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable
    {
        #region Min and Max Limit Properties
        /// <summary>
        /// Setting the flag to true only raises the change notification. Dropping it to false
        /// outside init with an open device reads the stored DC offset max limit, scales it, and
        /// sends the held value back through DCOffset_MaxLimit if the two differ.
        /// </summary>
        public bool UpdateDCOffsetMaxLimitFromSlider
        {
            get
            {
                return _updateDCOffsetMaxLimitFromSlider;
            }

            set
            {
                if (_updateDCOffsetMaxLimitFromSlider == value)
                    return;

                _ = SetProperty(ref _updateDCOffsetMaxLimitFromSlider, value);

                if (!_updateDCOffsetMaxLimitFromSlider && !isInInit && IsDeviceOpen) 
                {
                    try
                    {
                        // uint16Value is shared with the other limit setters. Boxing it gives the
                        // ref argument a ushort starting value, which the call then replaces with
                        // the device's value.
                        uint16Value = 0;
                        object boxedValue = uint16Value;
                        //Force the SDK to re-read the parameter rather than using the cached value.
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);
                        // Convert.ToUInt16 accepts any numeric type in the returned box. A value
                        // outside 0..65535 throws an OverflowException, which the catch below
                        // passes to ErrorHandle.
                        uint16Value = Convert.ToUInt16(boxedValue);
                        // The device stores raw counts, and multiplying by _dcOffsetScale turns
                        // them into display units. For example, with a scale of 0.5, a raw value
                        // of 2 becomes 1.0.
                        double scaledValue = (double)uint16Value * _dcOffsetScale;
                        // This is an exact double comparison, so rounding on the write path is
                        // enough to cause a resend. For example, a held value of 1.25 at scale 0.5
                        // was written as 2 counts, reads back as 1.0, and so is sent again.
                        if (_dcOffset_MaxLimit != scaledValue)
                        {
                            // The field is set to NaN first so that the property setter's equality
                            // guard does not return early, even for 0, and the held value is written
                            // to the device again through the setter.
                            var heldValue = _dcOffset_MaxLimit;
                            _dcOffset_MaxLimit = double.NaN;
                            DCOffset_MaxLimit = heldValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the read, the conversion or the resend goes to
                        // ErrorHandle instead of leaving the setter.
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// The value is stored and notified before the device write. If the write fails, the bound
        /// value keeps the new number anyway. While the device is closed, the value is only stored.
        /// </summary>
        public double DCOffset_MaxLimit
        {
            get => _dcOffset_MaxLimit;
            set
            {
                // Because NaN compares unequal to every value, a NaN field always gets past this
                // guard; the refresh path above relies on that.
                if (_dcOffset_MaxLimit == value)
                    return;

                _ = SetProperty(ref _dcOffset_MaxLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        // Math.Round uses its default mode, which rounds midpoints to the even
                        // number. For example, 1.25 / 0.5 = 2.5 gives 2, and 1.75 / 0.5 = 3.5
                        // gives 4.
                        uint16Value = (ushort)Math.Round((_dcOffset_MaxLimit / _dcOffsetScale));
                        // The count sent to the device is capped at DCOffsetMax_uint16, but the
                        // double field keeps the uncapped value. For example, with a cap of 100
                        // and scale 0.5, a value of 60 gives 120 counts, so 100 is written while
                        // the property still reads 60.
                        uint16Value = uint16Value > DCOffsetMax_uint16 ? DCOffsetMax_uint16 : uint16Value;
                        object boxedValue = uint16Value;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);

                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// RiseTimeMin is a plain range bound that is never written to the device. It has no
        /// equality guard, so every set raises PropertyChanged, even when the value is the same.
        /// </summary>
        public ushort RiseTimeMin
        {
            get
            {
                return _riseTimeMin;
            }

            set
            {
                _riseTimeMin = value;
                OnPropertyChanged(nameof(RiseTimeMin));
            }
        }
        public ushort RiseTimeMax
        {
            get
            {
                return _riseTimeMax;
            }

            set
            {
                _riseTimeMax = value;
                OnPropertyChanged(nameof(RiseTimeMax));
            }
        }
        /// <summary>
        /// This works like the DC offset flag but without scaling: the raw ushort read from the
        /// device is compared directly with _riseTime_MinLimit.
        /// </summary>
        public bool UpdateRiseTimeMinLimitFromSlider
        {
            get
            {
                return _updateRiseTimeMinLimitFromSlider;
            }

            set
            {
                if (_updateRiseTimeMinLimitFromSlider == value)
                    return;

                _ = SetProperty(ref _updateRiseTimeMinLimitFromSlider, value);

                if (!_updateRiseTimeMinLimitFromSlider && !isInInit && IsDeviceOpen) 
                {
                    try
                    {
                        uint16Value = 0;
                        object boxedValue = uint16Value;
                        //Force the SDK to re-read the parameter rather than using the cached value.
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);
                        if (_riseTime_MinLimit != Convert.ToUInt16(boxedValue))
                        {
                            var heldValue = _riseTime_MinLimit;
                            // Zeroing the field lets any nonzero held value get past
                            // RiseTime_MinLimit's equality guard, so the value is written to the
                            // device again.
                            _riseTime_MinLimit = 0;
                            RiseTime_MinLimit = heldValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// The ushort is sent to the device exactly as held, with no rounding or cap. It is stored
        /// and notified before the write.
        /// </summary>
        public ushort RiseTime_MinLimit
        {
            get => _riseTime_MinLimit;
            set
            {
                if (_riseTime_MinLimit == value)
                    return;

                _ = SetProperty(ref _riseTime_MinLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object boxedValue = _riseTime_MinLimit;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);

                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// This mirrors the rise time min flag, using the _hRiseTime_MaxLimit handle and the
        /// RiseTime_MaxLimit property.
        /// </summary>
        public bool UpdateRiseTimeMaxLimitFromSlider
        {
            get
            {
                return _updateRiseTimeMaxLimitFromSlider;
            }

            set
            {
                if (_updateRiseTimeMaxLimitFromSlider == value)
                    return;

                _ = SetProperty(ref _updateRiseTimeMaxLimitFromSlider, value);

                if (!_updateRiseTimeMaxLimitFromSlider && !isInInit && IsDeviceOpen) 
                {
                    try
                    {
                        uint16Value = 0;
                        object boxedValue = uint16Value;
                        //Force the SDK to re-read the parameter rather than using the cached value.
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);
                        if (_riseTime_MaxLimit != Convert.ToUInt16(boxedValue))
                        {
                            var heldValue = _riseTime_MaxLimit;
                            _riseTime_MaxLimit = 0;
                            // This resend works the same way as for the min limit: the zeroed
                            // field lets a nonzero held value through the setter's guard.
                            RiseTime_MaxLimit = heldValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// The raw ushort is written unchanged, just as in RiseTime_MinLimit.
        /// </summary>
        public ushort RiseTime_MaxLimit
        {
            get => _riseTime_MaxLimit;
            set
            {
                if (_riseTime_MaxLimit == value)
                    return;

                _ = SetProperty(ref _riseTime_MaxLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object boxedValue = _riseTime_MaxLimit;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);

                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// This is an auto-property with no change notification.
        /// </summary>
        public ushort AmplitudeMin_uint16 { get; set; }
        /// <summary>
        /// AmplitudeMin is stored and notified on every set. It is never written to the device.
        /// </summary>
        public double AmplitudeMin
        {
            get
            {
                return _amplitudeMin;
            }

            set
            {
                _amplitudeMin = value;
                OnPropertyChanged(nameof(AmplitudeMin));
            }
        }
        /// <summary>
        /// Amplitude_MaxLimit uses this value as its cap on raw counts. It must be set before that
        /// setter runs: left at the ushort default of 0, it would turn every amplitude max write
        /// into 0.
        /// </summary>
        public ushort AmplitudeMax_uint16 { get; set; }
        public double AmplitudeMax
        {
            get
            {
                return _amplitudeMax;
            }

            set
            {
                _amplitudeMax = value;
                OnPropertyChanged(nameof(AmplitudeMax));
            }
        }
        /// <summary>
        /// Same flow as the DC offset flag, but scaled with _amplitudeScale and compared against
        /// _amplitude_MinLimit.
        /// </summary>
        public bool UpdateAmplitudeMinLimitFromSlider
        {
            get
            {
                return _updateAmplitudeMinLimitFromSlider;
            }

            set
            {
                if (_updateAmplitudeMinLimitFromSlider == value)
                    return;

                _ = SetProperty(ref _updateAmplitudeMinLimitFromSlider, value);

                if (!_updateAmplitudeMinLimitFromSlider && !isInInit && IsDeviceOpen) 
                {
                    try
                    {
                        uint16Value = 0;
                        object boxedValue = uint16Value;
                        //Force the SDK to re-read the parameter rather than using the cached value.
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);
                        uint16Value = Convert.ToUInt16(boxedValue);
                        double scaledValue = (double)uint16Value * _amplitudeScale;
                        if (_amplitude_MinLimit != scaledValue)
                        {
                            // Setting the field to NaN lets the setter pass its equality guard, even
                            // for 0, and resend the held value.
                            var heldValue = _amplitude_MinLimit;
                            _amplitude_MinLimit = double.NaN;
                            Amplitude_MinLimit = heldValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// The value is divided by _amplitudeScale and rounded to even, as in DCOffset_MaxLimit,
        /// but the result is not capped before it is written.
        /// </summary>
        public double Amplitude_MinLimit
        {
            get => _amplitude_MinLimit;
            set
            {
                if (_amplitude_MinLimit == value)
                    return;

                _ = SetProperty(ref _amplitude_MinLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        uint16Value = (ushort)Math.Round((_amplitude_MinLimit / _amplitudeScale));
                        object boxedValue = uint16Value;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);

                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// This mirrors the amplitude min flag for the max limit, using the _hAmplitude_MaxLimit
        /// handle.
        /// </summary>
        public bool UpdateAmplitudeMaxLimitFromSlider
        {
            get
            {
                return _updateAmplitudeMaxLimitFromSlider;
            }

            set
            {
                if (_updateAmplitudeMaxLimitFromSlider == value)
                    return;

                _ = SetProperty(ref _updateAmplitudeMaxLimitFromSlider, value);

                if (!_updateAmplitudeMaxLimitFromSlider && !isInInit && IsDeviceOpen) 
                {
                    try
                    {
                        uint16Value = 0;
                        object boxedValue = uint16Value;
                        //Force the SDK to re-read the parameter rather than using the cached value.
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);
                        uint16Value = Convert.ToUInt16(boxedValue);
                        double scaledValue = (double)uint16Value * _amplitudeScale;
                        if (_amplitude_MaxLimit != scaledValue)
                        {
                            var heldValue = _amplitude_MaxLimit;
                            // As in the min flag, the NaN lets the held value, including 0, get
                            // past Amplitude_MaxLimit's guard and be sent again.
                            _amplitude_MaxLimit = double.NaN;
                            Amplitude_MaxLimit = heldValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// The value is scaled, rounded to even, and then capped at AmplitudeMax_uint16 before it
        /// is written. The double field keeps the uncapped value.
        /// </summary>
        public double Amplitude_MaxLimit
        {
            get => _amplitude_MaxLimit;
            set
            {
                if (_amplitude_MaxLimit == value)
                    return;

                _ = SetProperty(ref _amplitude_MaxLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        uint16Value = (ushort)Math.Round((_amplitude_MaxLimit / _amplitudeScale));
                        uint16Value = uint16Value > AmplitudeMax_uint16 ? AmplitudeMax_uint16 : uint16Value;
                        object boxedValue = uint16Value;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);

                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// TriggerMin is a plain bound, notified on every set and never written to the device.
        /// </summary>
        public ushort TriggerMin
        {
            get
            {
                return _triggerMin;
            }

            set
            {
                _triggerMin = value;
                OnPropertyChanged(nameof(TriggerMin));
            }
        }
        public ushort TriggerMax
        {
            get
            {
                return _triggerMax;
            }

            set
            {
                _triggerMax = value;
                OnPropertyChanged(nameof(TriggerMax));
            }
        }
        /// <summary>
        /// This reconciles the trigger min limit the same way as the rise time limits: a raw ushort
        /// is compared with no scaling.
        /// </summary>
        public bool UpdateTriggerMinLimitFromSlider
        {
            get
            {
                return _updateTriggerMinLimitFromSlider;
            }

            set
            {
                if (_updateTriggerMinLimitFromSlider == value)
                    return;

                _ = SetProperty(ref _updateTriggerMinLimitFromSlider, value);

                if (!_updateTriggerMinLimitFromSlider && !isInInit && IsDeviceOpen) 
                {
                    try
                    {
                        uint16Value = 0;
                        object boxedValue = uint16Value;
                        //Force the SDK to re-read the parameter rather than using the cached value.
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTrigger_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);
                        if (_trigger_MinLimit != Convert.ToUInt16(boxedValue))
                        {
                            var heldValue = _trigger_MinLimit;
                            _trigger_MinLimit = 0;
                            // As with rise time, zeroing the field lets any nonzero held value
                            // through the setter's guard so it is resent.
                            Trigger_MinLimit = heldValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// The raw ushort is written as held, after it has been stored and notified.
        /// </summary>
        public ushort Trigger_MinLimit
        {
            get => _trigger_MinLimit;
            set
            {
                if (_trigger_MinLimit == value)
                    return;

                _ = SetProperty(ref _trigger_MinLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object boxedValue = _trigger_MinLimit;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hTrigger_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);

                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// This mirrors the trigger min flag for the max limit, using the _hTrigger_MaxLimit
        /// handle.
        /// </summary>
        public bool UpdateTriggerMaxLimitFromSlider
        {
            get
            {
                return _updateTriggerMaxLimitFromSlider;
            }

            set
            {
                if (_updateTriggerMaxLimitFromSlider == value)
                    return;

                _ = SetProperty(ref _updateTriggerMaxLimitFromSlider, value);

                if (!_updateTriggerMaxLimitFromSlider && !isInInit && IsDeviceOpen) 
                {
                    try
                    {
                        uint16Value = 0;
                        object boxedValue = uint16Value;
                        //Force the SDK to re-read the parameter rather than using the cached value.
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTrigger_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);
                        if (_trigger_MaxLimit != Convert.ToUInt16(boxedValue))
                        {
                            var heldValue = _trigger_MaxLimit;
                            _trigger_MaxLimit = 0;
                            Trigger_MaxLimit = heldValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        /// <summary>
        /// The raw ushort is written as held, in the same way as Trigger_MinLimit.
        /// </summary>
        public ushort Trigger_MaxLimit
        {
            get => _trigger_MaxLimit;
            set
            {
                if (_trigger_MaxLimit == value)
                    return;

                _ = SetProperty(ref _trigger_MaxLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object boxedValue = _trigger_MaxLimit;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hTrigger_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref boxedValue);

                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        #endregion Min and Max Limit Properties

        #region Private Methods
        /// <summary>
        /// Each profile parameter or array handle is created by its device parameter name, but only
        /// while its field is still null, so repeated calls keep the existing handles. A closed
        /// device leaves them untouched. GetProfileReport passes these handles to the device
        /// service.
        /// </summary>
        private void InitProfileReport(bool is_Device_Open)
        {
            if (is_Device_Open)
            {
                if (_hProfileIndex == null) _hProfileIndex = new ParameterObj(_sa201b_DeviceDataService._hDevice, "profile_index");
                if (_hProfileOpIndex == null) _hProfileOpIndex = new ParameterObj(_sa201b_DeviceDataService._hDevice, "profile_OpIndex");
                if (_hProfileOp == null) _hProfileOp = new ParameterObj(_sa201b_DeviceDataService._hDevice, "profile_Op");
                if (_hProfileOpStatus == null) _hProfileOpStatus = new ParameterObj(_sa201b_DeviceDataService._hDevice, "profile_OpStatus");
                if (_hProfileData == null) _hProfileData = new ArrayObj(_sa201b_DeviceDataService._hDevice, "profile_data");
            }
        }
        /// <summary>
        /// This method acts only when the profile operation status reads IDLE. It then reads the
        /// command code of the finished operation and, for the handled commands, the 1-based slot
        /// index. From these it updates the slot view models, the active slot and the label text.
        /// </summary>
        private void GetProfileReport()
        {
            try
            {
                // The enum value only gives the boxed ref argument its byte type and starting
                // value; the device read replaces it.
                byte profileIndex = (byte)Profile_OpStatus.ProfileOp_Status;
                object profileValue = profileIndex;
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hProfileOpStatus, _TLDeviceChannel.NO_CHANNEL, ref profileValue);
                if (Convert.ToByte(profileValue) == (byte)profileOpStatusCode.IDLE)
                {
                    //Get the command code
                    byte command = (byte)Profile_OpStatus.CommandCode;
                    profileValue = command;
                    DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hProfileOp, _TLDeviceChannel.NO_CHANNEL, ref profileValue);
                    command = Convert.ToByte(profileValue);
                    // Any command code without a case here falls through to default and changes
                    // nothing.
                    switch (command)
                    {
                        case (byte)commandCode.UPDATE_NAME:
                        case (byte)commandCode.REQUEST_PROFILE_STATES:
                        case (byte)commandCode.UPDATE_STATE:
                        case (byte)commandCode.GET_NAME:
                            {
                                //Get the index
                                profileIndex = (byte)Profile_OpStatus.Idx;
                                // Slot indices from the device are 1-based: slot 3 maps to
                                // _deviceProfileVMs[2] below.
                                profileValue = profileIndex;
                                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hProfileOpIndex, _TLDeviceChannel.NO_CHANNEL, ref profileValue);
                                profileIndex = Convert.ToByte(profileValue);

                                string profileName = string.Empty;
                                if (_hProfileData != null)
                                {
                                    // The buffer length comes from the array handle's Size1. The
                                    // native block is the same size, so Marshal.Copy fills the
                                    // buffer exactly.
                                    byte[] buffer = new byte[_hProfileData.Size1];
                                    IntPtr nativeArray = System.Runtime.InteropServices.Marshal.AllocHGlobal(buffer.Length);
                                    try
                                    {
                                        DeviceService.GetArrayDataFromDevice(_sa201b_DeviceDataService._hDevice, _hProfileData, _TLDeviceChannel.NO_CHANNEL, nativeArray);
                                        System.Runtime.InteropServices.Marshal.Copy(nativeArray, buffer, 0, buffer.Length);
                                    }
                                    finally
                                    {
                                        // The native block is freed after its contents have been copied
                                        // into the managed buffer, or when the read fails.
                                        System.Runtime.InteropServices.Marshal.FreeHGlobal(nativeArray);
                                    }
                                    // The bytes are decoded as UTF-8, and the name is cut at the
                                    // first NUL. For example, "Scan A\0\0\0" becomes "Scan A",
                                    // while a buffer with no NUL is kept whole. The "-----"
                                    // placeholder is shown as "(Empty)".
                                    profileName = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                                    profileName = profileName.Split(new char[] { '\0' }, 2)[0];
                                    profileName = profileName.Equals("-----") ? "(Empty)" : profileName;
                                }

                                // If there is no data handle, profileName stays an empty string,
                                // which is not "(Empty)". In that case GET_NAME and
                                // REQUEST_PROFILE_STATES write an empty name and the marker brush.
                                if (command == (byte)commandCode.GET_NAME)
                                {
                                    if (!profileName.Equals("(Empty)"))
                                    {
                                        _deviceProfileVMs[profileIndex - 1].Profile_Name = profileName;
                                        _deviceProfileVMs[profileIndex - 1].CB_Foreground =
                                            (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                                    }
                                    // Any finished name or state read clears
                                    // _requesting_profile_data.
                                    if (_requesting_profile_data)
                                        _requesting_profile_data = false;
                                }
                                else if (command == (byte)commandCode.UPDATE_STATE)
                                {
                                    // The previous active slot is captured before
                                    // DeviceConfigSlotIndex changes, so it can be switched off
                                    // below. A value of 0 means no slot was active.
                                    var priorSlotIndex = DeviceConfigSlotIndex;
                                    DeviceConfigSlotIndex = profileIndex;
                                    DeviceConfigName = profileName;

                                    // The active flags are moved only when the slot really
                                    // changes. For example, going from 2 to 4 sets element 1
                                    // inactive and element 3 active.
                                    if (priorSlotIndex != DeviceConfigSlotIndex)
                                    {
                                        if (priorSlotIndex != 0)
                                            _deviceProfileVMs[priorSlotIndex - 1].IsActive = false;
                                        _deviceProfileVMs[DeviceConfigSlotIndex - 1].IsActive = true;
                                    }

                                    // For example, slot 4 named "Scan" gives " (Device Profile 4:
                                    // Scan)", and slot 4 with an empty name gives " (Device
                                    // Profile 4)".
                                    if (string.IsNullOrEmpty(DeviceConfigName))
                                        LoadUserSettingText = $" (Device Profile {DeviceConfigSlotIndex})";
                                    else
                                        LoadUserSettingText = $" (Device Profile {DeviceConfigSlotIndex}: {DeviceConfigName})";
                                }
                                else if (command == (byte)commandCode.REQUEST_PROFILE_STATES)
                                {
                                    if (!profileName.Equals("(Empty)"))
                                    {
                                        _deviceProfileVMs[profileIndex - 1].Profile_Name = profileName;
                                        _deviceProfileVMs[profileIndex - 1].CB_Foreground =
                                            (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                                    }
                                    if (_requesting_profile_data)
                                        _requesting_profile_data = false;
                                }
                                else
                                {
                                    // The remaining case, UPDATE_NAME, renames the slot but leaves
                                    // its brush alone.
                                    if (!profileName.Equals("(Empty)"))
                                        _deviceProfileVMs[profileIndex - 1].Profile_Name = profileName;
                                    if (_requesting_profile_data)
                                        _requesting_profile_data = false;
                                }
                                break;
                            }
                        case (byte)commandCode.CLEAR_PROFILE:
                            {
                                //Get the index
                                profileIndex = (byte)Profile_OpStatus.Idx;
                                profileValue = profileIndex;
                                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hProfileOpIndex, _TLDeviceChannel.NO_CHANNEL, ref profileValue);
                                profileIndex = Convert.ToByte(profileValue);

                                // Clearing the slot that is currently active also deactivates it
                                // and switches the label to the startup text.
                                // DeviceConfigSlotIndex itself is left as it was.
                                if (DeviceConfigSlotIndex == profileIndex)
                                {
                                    _deviceProfileVMs[profileIndex - 1].IsActive = false;
                                    LoadUserSettingText = " (Device Profile: Startup)";
                                }
                                // The cleared slot is shown as unallocated, named "(Empty)", drawn
                                // with the read-only brush, and made not deletable.
                                _deviceProfileVMs[profileIndex - 1].IsAllocated = false;
                                _deviceProfileVMs[profileIndex - 1].Profile_Name = "(Empty)";
                                _deviceProfileVMs[profileIndex - 1].CB_Foreground =
                                    (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
                                _deviceProfileVMs[profileIndex - 1].IsDeletable = false;
                                break;
                            }
                        case (byte)commandCode.CLEAR_ACTIVE_CFG_ID:
                            {
                                // Resetting the index to 0 means no slot is active. The previous
                                // slot, if there was one, is deactivated and redrawn with the
                                // marker brush.
                                var priorSlotIndex = DeviceConfigSlotIndex;
                                DeviceConfigSlotIndex = 0;

                                if (priorSlotIndex != 0)
                                {
                                    _deviceProfileVMs[priorSlotIndex - 1].IsActive = false;
                                    _deviceProfileVMs[priorSlotIndex - 1].CB_Foreground =
                                        (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                                }

                                LoadUserSettingText = " (Device Profile: Startup)";
                                break;
                            }
                        default: break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown as a plain Exception that carries only the original
                // message, so callers see neither the original type nor its stack.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// The open-device path creates the setting parameter handles and the HasParam flags, then
        /// picks the modulation-signal ramp entry. The closed path fills in default values and the
        /// choice lists instead. Both paths set up the signal chart if needed and then call
        /// SetupLines.
        /// </summary>
        private void InitSettingReport(bool is_Device_Open)
        {
            // isInInit stays true until the end of this method. While it is set, the limit flags
            // above skip their device read and resend.
            isInInit = true;

            if (is_Device_Open)
            {
                //Reset UpdateFromSlider flags.
                UpdateDCOffsetFromSlider = false;
                UpdateRiseTimeFromSlider = false;
                UpdateAmplitudeFromSlider = false;
                UpdateTriggerFromSlider = false;

                // As in InitProfileReport, each handle is created only while its field is null, so
                // calling this method again reuses the existing handles.
                if (_hSweepExpansion == null) _hSweepExpansion = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valSweepExpand");
                HasParamSweepExpansion = _hSweepExpansion == null ? false : true;
                if (_hDCOffset == null) _hDCOffset = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valVDCoffset");
                HasParamDCOffset = _hDCOffset == null ? false : true;
                if (_hRiseTime == null) _hRiseTime = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valIRiseTime");
                HasParamRiseTime = _hRiseTime == null ? false : true;
                if (_hAmplitude == null) _hAmplitude = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valVAmplitude");
                HasParamAmplitude = _hAmplitude == null ? false : true;
                if (_hTrigger == null) _hTrigger = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valITrigger");
                HasParamTrigger = _hTrigger == null ? false : true;
                if (_hPDAmpGain == null) _hPDAmpGain = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valDetectorGain");
                HasParamPDAmpGain = _hPDAmpGain == null ? false : true;
                if (_hRampMode == null) _hRampMode = new ParameterObj(_sa201b_DeviceDataService._hDevice, "sweepMode");
                HasParamRampMode = _hRampMode == null ? false : true;
                if (_hEnableAmplitude == null) _hEnableAmplitude = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valbAmplitudeEnabled");
                if (_hIsBlankSet == null) _hIsBlankSet = new ParameterObj(_sa201b_DeviceDataService._hDevice, "isBlankSet");
                if (_hActiveCfg == null) _hActiveCfg = new ParameterObj(_sa201b_DeviceDataService._hDevice, "ActiveCfg");
                if (_hSaveEnableState == null) _hSaveEnableState = new ParameterObj(_sa201b_DeviceDataService._hDevice, "saveEnableState");
                if (_hActiveCfgName == null) _hActiveCfgName = new ArrayObj(_sa201b_DeviceDataService._hDevice, "name");

                // This path writes the _rampMode field rather than the RampMode property, so the
                // RampMode setter does not run here. The closed-device path below does use the
                // setter.
                _rampMode = (byte)RampModes.ModulationSignal;
                // AmplitudeVMs is indexed by ramp mode. The selected entry is marked active and
                // stored as _currentAmplitudeVM.
                AmplitudeVMs[RampMode].IsActive = true;
                _currentAmplitudeVM = AmplitudeVMs[RampMode];

                // InitSignalChart is guarded by isSignalChartInitialized in both branches, so it
                // is called only while that flag is false.
                if (!isSignalChartInitialized)
                    InitSignalChart();
            }
            else
            {
                if (!isSignalChartInitialized)
                    InitSignalChart();

                RampEnabled = true;

                SweepExpansionMin = 0;
                // The range 0 to 6 covers the seven sweep expansion entries added below. A
                // selection of 0 picks "1X".
                SweepExpansionMax = 6;
                SweepExpansionSel = 0;
                _sweepExpansion_CustomValue = 1;
                // The count check fills each choice list only on the first call, so repeated calls
                // do not add duplicate entries.
                if (_sweepExpansionVMs.Count == 0)
                {
                    _sweepExpansionVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "1X" });
                    _sweepExpansionVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "2X" });
                    _sweepExpansionVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "5X" });
                    _sweepExpansionVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "10X" });
                    _sweepExpansionVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "20X" });
                    _sweepExpansionVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "50X" });
                    _sweepExpansionVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "100X" });
                    NumSweepExpansionChoices = _sweepExpansionVMs.Count;
                }
                // These defaults are set through the properties, so their setters and
                // notifications run, while isInInit is still true.
                DCOffset = 15;
                RiseTime = 1;
                Amplitude = 30;
                Trigger = 50;
                PDAmpGain = 1;
                if (_pDAmpGainVMs.Count == 0)
                {
                    _pDAmpGainVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "10K" });
                    _pDAmpGainVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "100K" });
                    _pDAmpGainVMs.Add(new DiscreteValue_ViewModel { DiscreteValue = "1M" });
                    NumPDAmpGainChoices = _pDAmpGainVMs.Count;
                }
                RampMode = (byte)RampModes.ModulationSignal;
                AmplitudeVMs[RampMode].IsActive = true;
                _currentAmplitudeVM = AmplitudeVMs[RampMode];
            }

            // isInInit is cleared before SetupLines runs, so flag changes after this point reach
            // the device again.
            isInInit = false;

            if (isSignalChartInitialized)
                SetupLines();
        }
        #endregion Private Methods
    }
}
