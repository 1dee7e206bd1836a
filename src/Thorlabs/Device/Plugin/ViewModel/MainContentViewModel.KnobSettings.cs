/*
 * Mirrors knob display colours, knob sensitivities and analog-input min/max values and limits
 * between bindable view-model properties and the connected unit. Most setters follow one pattern:
 * an equality guard, then SetProperty to notify bindings, then, only while IsDeviceOpen is true, a
 * boxed write through DeviceService.SetParameterValueToDevice using the ParameterObj stored in a
 * matching _h field. InitMinMaxScalingSettingReport must run with the device open before
 * GetMinMaxScalingSettingReport, because it creates the ParameterObj instances that the read
 * method passes in. GetMinMaxScalingSettingReport writes backing fields directly and raises
 * OnPropertyChanged itself, so values read from the device are not written back. The
 * UpdateXxxFromSlider flags make that read skip limits while they are true.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;
using Thorlabs.Device.Plugin.Model;
using Prism.Mvvm;
using Prism.Events;
using Prism.Commands;
using System.Windows.Threading;
using BriveTix;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable, INotifyPropertyChanged
    {

        #region Display Settings Relevant

        /// <summary>
        /// Byte flag for the knob backlight; the value is stored and sent as-is, with no range
        /// check here.
        /// </summary>
        public byte KnobBacklightDisable
        {
            get
            {
                return _knobBacklightDisable;
            }
            set
            {
                // Returning on an unchanged value avoids a redundant device write and a redundant
                // PropertyChanged event, for example when a binding pushes back the value it just
                // read.
                if (_knobBacklightDisable == value)
                {
                    return;
                }

                // Prism's SetProperty stores the value and raises PropertyChanged, so the UI
                // updates even when no device is connected and nothing is sent.
                SetProperty(ref _knobBacklightDisable, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        // The device call takes the value as a ref object, so the field is boxed
                        // into a local first; after the call the field itself is not re-read from
                        // that local.
                        object intValue = _knobBacklightDisable;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hKnobBacklightDisable, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        // If the write throws, the new value stays in the field and on screen, so
                        // the view model and the unit can disagree until the next read.
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Sixteen-bit colour word passed whole to the device through _hDCOffsetClr; no splitting
        /// into red, green and blue channels happens here.
        /// </summary>
        public UInt16 DCOffsetColor_RGB565
        {
            get
            {
                return _dcOffsetColor_RGB565;
            }
            set
            {
                if (_dcOffsetColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _dcOffsetColor_RGB565, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _dcOffsetColor_RGB565;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hDCOffsetClr, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Same guarded store-then-write flow as the DC offset colour, sent through
        /// _hSweepExpansionClr.
        /// </summary>
        public UInt16 SweepExpansionColor_RGB565
        {
            get
            {
                return _sweepExpansionColor_RGB565;
            }
            set
            {
                if (_sweepExpansionColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _sweepExpansionColor_RGB565, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _sweepExpansionColor_RGB565;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansionClr, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Photodiode amplifier gain colour, written through _hPDAmpGainClr.
        /// </summary>
        public UInt16 PDAmpGainColor_RGB565
        {
            get
            {
                return _pdAmpGainColor_RGB565;
            }
            set
            {
                if (_pdAmpGainColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _pdAmpGainColor_RGB565, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _pdAmpGainColor_RGB565;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hPDAmpGainClr, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Trigger colour, written through _hTriggerClr.
        /// </summary>
        public UInt16 TriggerColor_RGB565
        {
            get
            {
                return _triggerColor_RGB565;
            }
            set
            {
                if (_triggerColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _triggerColor_RGB565, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _triggerColor_RGB565;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hTriggerClr, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Rise-time colour, written through _hRiseTimeClr.
        /// </summary>
        public UInt16 RiseTimeColor_RGB565
        {
            get
            {
                return _riseTimeColor_RGB565;
            }
            set
            {
                if (_riseTimeColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _riseTimeColor_RGB565, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _riseTimeColor_RGB565;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hRiseTimeClr, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Amplitude colour, written through _hAmplitudeClr.
        /// </summary>
        public UInt16 AmplitudeColor_RGB565
        {
            get
            {
                return _amplitudeColor_RGB565;
            }
            set
            {
                if (_amplitudeColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _amplitudeColor_RGB565, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _amplitudeColor_RGB565;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hAmplitudeClr, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        #endregion

        #region Measurement Scaling Settings Relevant

        /// <summary>
        /// Knob sensitivity for the DC offset; besides writing it to the device, the setter
        /// recomputes DCOffsetIncrement from it.
        /// </summary>
        public UInt16 DCOffset_Sensitivity
        {
            get
            {
                return _dcOffset_Sensitivity;
            }
            set
            {
                if (_dcOffset_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _dcOffset_Sensitivity, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _dcOffset_Sensitivity;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hDCOffsetSensitivity, _TLDeviceChannel.NO_CHANNEL, ref intValue);

                        // The increment is the sensitivity times _dcOffsetIncr_base, e.g. with a
                        // base of 0.01 a sensitivity of 5 gives 0.05. It is recomputed only after
                        // a successful device write; with the device closed, or if the write
                        // throws, DCOffsetIncrement keeps its old value.
                        DCOffsetIncrement = _dcOffset_Sensitivity * _dcOffsetIncr_base;
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Written to the device through _hSweepExpansionSensitivity; unlike the DC offset,
        /// trigger, rise time and amplitude sensitivities, no increment property is recomputed
        /// here.
        /// </summary>
        public UInt16 SweepExpansion_Sensitivity
        {
            get
            {
                return _sweepExpansion_Sensitivity;
            }
            set
            {
                if (_sweepExpansion_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _sweepExpansion_Sensitivity, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _sweepExpansion_Sensitivity;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansionSensitivity, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Also writes only the sensitivity, with no derived increment.
        /// </summary>
        public UInt16 PDAmpGain_Sensitivity
        {
            get
            {
                return _pdAmpGain_Sensitivity;
            }
            set
            {
                if (_pdAmpGain_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _pdAmpGain_Sensitivity, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _pdAmpGain_Sensitivity;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hPDAmpGainSensitivity, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Trigger sensitivity; a successful write also sets TriggerIncrement.
        /// </summary>
        public UInt16 Trigger_Sensitivity
        {
            get
            {
                return _trigger_Sensitivity;
            }
            set
            {
                if (_trigger_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _trigger_Sensitivity, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _trigger_Sensitivity;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hTriggerSensitivity, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                        
                        // TriggerIncrement equals the sensitivity times _triggerInc_base, and it
                        // is updated only on the device-open path after the write returns.
                        TriggerIncrement = _trigger_Sensitivity * _triggerInc_base;
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Rise-time sensitivity; a successful write also sets RiseTimeIncrement.
        /// </summary>
        public UInt16 RiseTime_Sensitivity
        {
            get
            {
                return _riseTime_Sensitivity;
            }
            set
            {
                if (_riseTime_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _riseTime_Sensitivity, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _riseTime_Sensitivity;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hRiseTimeSensitivity, _TLDeviceChannel.NO_CHANNEL, ref intValue);

                        // RiseTimeIncrement is the sensitivity times _riseTimeInc_base; a
                        // sensitivity of 0 makes it 0.
                        RiseTimeIncrement = _riseTime_Sensitivity * _riseTimeInc_base;
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }


        /// <summary>
        /// Amplitude sensitivity; a successful write also sets AmplitudeIncrement.
        /// </summary>
        public UInt16 Amplitude_Sensitivity
        {
            get
            {
                return _amplitude_Sensitivity;
            }
            set
            {
                if (_amplitude_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _amplitude_Sensitivity, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _amplitude_Sensitivity;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hAmplitudeSensitivity, _TLDeviceChannel.NO_CHANNEL, ref intValue);

                        // AmplitudeIncrement is the sensitivity times _amplitudeInc_base, computed
                        // the same way as the other increments.
                        AmplitudeIncrement = _amplitude_Sensitivity * _amplitudeInc_base;
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        #endregion

        #region Analog Input Settings Relevant

        /// <summary>
        /// With the device open, binds each of the twenty min, max and limit parameters to a
        /// ParameterObj created from the device and a parameter name. With the device closed, it
        /// loads fixed defaults through the public properties instead.
        /// </summary>
        private void InitMinMaxScalingSettingReport(bool is_Device_Open)
        {
            if (is_Device_Open)
            {
                //Sweep Expansion Min/Max
                if (_hSweepExpansion_Min == null)
                {
                    // Each ParameterObj is created only while its field is null, so repeated calls
                    // reuse existing objects. An object created for one device stays bound to it
                    // until the field is cleared.
                    _hSweepExpansion_Min = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMinSweepExpand");
                }

                if (_hSweepExpansion_Max == null)
                {
                    _hSweepExpansion_Max = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMaxSweepExpand");
                }

                //Sweep Expansion Min/Max Limit
                if (_hSweepExpansion_MinLimit == null)
                {
                    // The lim-prefixed names back the writable limit properties, and the
                    // val-prefixed names back the min/max values that
                    // GetMinMaxScalingSettingReport only reads.
                    _hSweepExpansion_MinLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMinSweepExpand");
                }

                if (_hSweepExpansion_MaxLimit == null)
                {
                    _hSweepExpansion_MaxLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMaxSweepExpand");
                }


                //DCOffset Min/Max
                if (_hDCOffset_Min == null)
                {
                    _hDCOffset_Min = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMinVDCoffset");
                }

                if (_hDCOffset_Max == null)
                {
                    _hDCOffset_Max = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMaxVDCoffset");
                }

                //DCOffset Min/Max Limit
                if (_hDCOffset_MinLimit == null)
                {
                    _hDCOffset_MinLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMinVDCoffset");
                }

                if (_hDCOffset_MaxLimit == null)
                {
                    _hDCOffset_MaxLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMaxVDCoffset");
                }


                //Rise Time Min/Max
                if (_hRiseTime_Min == null)
                {
                    _hRiseTime_Min = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMinIRiseTime");
                }

                if (_hRiseTime_Max == null)
                {
                    _hRiseTime_Max = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMaxIRiseTime");
                }

                //Rise Time Min/Max Limit
                if (_hRiseTime_MinLimit == null)
                {
                    _hRiseTime_MinLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMinIRiseTime");
                }

                if (_hRiseTime_MaxLimit == null)
                {
                    _hRiseTime_MaxLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMaxIRiseTime");
                }


                //Amplitude Min/Max
                if (_hAmplitude_Min == null)
                {
                    _hAmplitude_Min = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMinVAmplitude");
                }

                if (_hAmplitude_Max == null)
                {
                    _hAmplitude_Max = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMaxVAmplitude");
                }

                //Amplitude Min/Max Limit
                if (_hAmplitude_MinLimit == null)
                {
                    _hAmplitude_MinLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMinVAmplitude");
                }

                if (_hAmplitude_MaxLimit == null)
                {
                    _hAmplitude_MaxLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMaxVAmplitude");
                }


                //Trigger Min/Max
                if (_hTrigger_Min == null)
                {
                    _hTrigger_Min = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMinITrigger");
                }

                if (_hTrigger_Max == null)
                {
                    _hTrigger_Max = new ParameterObj(_sa201b_DeviceDataService._hDevice, "valMaxITrigger");
                }

                //Trigger Min/Max Limit
                if (_hTrigger_MinLimit == null)
                {
                    _hTrigger_MinLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMinITrigger");
                }

                if (_hTrigger_MaxLimit == null)
                {
                    _hTrigger_MaxLimit = new ParameterObj(_sa201b_DeviceDataService._hDevice, "limMaxITrigger");
                }
            }
            else
            {
                // These are offline defaults. Each scaled pair (15 and 30) equals its raw pair
                // (300 and 600) times 0.05; the limits are scaled like the values. Setting them
                // through the properties with no unit open sends nothing to the device.
                DCOffsetMin_uint16 = 0;
                // The raw UInt16 copies are plain auto-properties, so assigning them here raises
                // no change notification.
                DCOffsetMax_uint16 = 300;
                DCOffset_MinLimit = 0;
                DCOffset_MaxLimit = 15;
                DCOffsetMin = 0;
                DCOffsetMax = 15;
                // The sweep expansion min and max values are not reset in this branch; only its
                // limits are.
                SweepExpansion_MinLimit = 0;
                SweepExpansion_MaxLimit = 6;
                // Trigger and rise time are unscaled, so their limits equal their min/max values
                // directly.
                TriggerMin = 1;
                TriggerMax = 99;
                Trigger_MinLimit = 1;
                Trigger_MaxLimit = 99;
                RiseTimeMin = 1;
                RiseTimeMax = 200;
                RiseTime_MinLimit = 1;
                RiseTime_MaxLimit = 200;
                AmplitudeMin_uint16 = 0;
                AmplitudeMax_uint16 = 600;
                Amplitude_MinLimit = 0;
                Amplitude_MaxLimit = 30;
                AmplitudeMin = 0;
                AmplitudeMax = 30;
            }
        }

        /// <summary>
        /// Polls every min/max value and limit from the device and refreshes only the fields whose
        /// value changed. It needs the ParameterObj fields created by
        /// InitMinMaxScalingSettingReport and an open device.
        /// </summary>
        private void GetMinMaxScalingSettingReport()
        {
            try
            {
                // These shared scratch fields are reset so a failed read cannot leave a value from
                // an earlier call in uint16Value.
                floatValue = 0;
                uint16Value = 0;
                uintValue = 0;
                byteValue = 0;
                // One boxed local is passed by ref to every read and is replaced by each result.
                // Convert.ToUInt16 then converts whatever numeric type came back, and throws
                // OverflowException for values outside 0 to 65535.
                object intValue = uint16Value;

                //DCOffset Min/Max
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset_Min, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                uint16Value = Convert.ToUInt16(intValue);
                // DC offset and amplitude come back as raw counts and are multiplied by their
                // scale to get display units, e.g. raw 300 with a scale of 0.05 gives 15.0.
                doubleValue = (double)uint16Value * _dcOffsetScale;
                // Comparing values rounded to two decimals means a floating-point difference such
                // as 14.9999999 against 15.0 raises no notification and does not replace the
                // field.
                if (Math.Round(_dcOffsetMin, 2) != Math.Round(doubleValue, 2))
                {
                    // The backing field is set directly instead of through a property setter, so a
                    // value just read is never written back to the device.
                    _dcOffsetMin = doubleValue;
                    OnPropertyChanged("DCOffsetMin");
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset_Max, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                uint16Value = Convert.ToUInt16(intValue);
                doubleValue = (double)uint16Value * _dcOffsetScale;
                if (Math.Round(_dcOffsetMax, 2) != Math.Round(doubleValue, 2))
                {
                    _dcOffsetMax = doubleValue;
                    OnPropertyChanged("DCOffsetMax");
                }

                //Sweep Expansion Min/Max
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansion_Min, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                // Sweep expansion, rise time and trigger are compared as exact UInt16 values with
                // no scaling.
                if (_sweepExpansionMin != Convert.ToUInt16(intValue))
                {
                    _sweepExpansionMin = Convert.ToUInt16(intValue);
                    OnPropertyChanged("SweepExpansionMin");
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansion_Max, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (_sweepExpansionMax != Convert.ToUInt16(intValue))
                {
                    _sweepExpansionMax = Convert.ToUInt16(intValue);
                    OnPropertyChanged("SweepExpansionMax");
                }

                //Rise Time Min/Max
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime_Min, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (_riseTimeMin != Convert.ToUInt16(intValue))
                {
                    _riseTimeMin = Convert.ToUInt16(intValue);
                    OnPropertyChanged("RiseTimeMin");
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime_Max, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (_riseTimeMax != Convert.ToUInt16(intValue))
                {
                    _riseTimeMax = Convert.ToUInt16(intValue);
                    OnPropertyChanged("RiseTimeMax");
                }


                //Amplitude Min/Max
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude_Min, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                uint16Value = Convert.ToUInt16(intValue);
                doubleValue = (double)uint16Value * _amplitudeScale;
                if (Math.Round(_amplitudeMin, 2) != Math.Round(doubleValue, 2))
                {
                    _amplitudeMin = doubleValue;
                    OnPropertyChanged("AmplitudeMin");
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude_Max, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                uint16Value = Convert.ToUInt16(intValue);
                doubleValue = (double)uint16Value * _amplitudeScale;
                if (Math.Round(_amplitudeMax, 2) != Math.Round(doubleValue, 2))
                {
                    _amplitudeMax = doubleValue;
                    OnPropertyChanged("AmplitudeMax");
                }

                //Trigger Min/Max
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTrigger_Min, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (_triggerMin != Convert.ToUInt16(intValue))
                {
                    _triggerMin = Convert.ToUInt16(intValue);
                    OnPropertyChanged("TriggerMin");
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTrigger_Max, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (_triggerMax != Convert.ToUInt16(intValue))
                {
                    _triggerMax = Convert.ToUInt16(intValue);
                    OnPropertyChanged("TriggerMax");
                }


                // The box is reset to the last amplitude reading before the limit reads; each
                // following read overwrites it.
                intValue = uint16Value;
                //Sweep Expansion Min/Max Limit
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansion_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (_sweepExpansion_MinLimit != Convert.ToUInt16(intValue))
                {
                    _sweepExpansion_MinLimit = Convert.ToUInt16(intValue);
                    OnPropertyChanged("SweepExpansion_MinLimit");
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansion_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (_sweepExpansion_MaxLimit != Convert.ToUInt16(intValue))
                {
                    _sweepExpansion_MaxLimit = Convert.ToUInt16(intValue);
                    OnPropertyChanged("SweepExpansion_MaxLimit");
                }


                //DCOffset Min/Max Limit
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                // The device value is always read, but while the slider flag is true it is
                // discarded, so a limit being changed through the slider is not overwritten by the
                // device's value.
                if (UpdateDCOffsetMinLimitFromSlider == false)
                {
                    uint16Value = Convert.ToUInt16(intValue);
                    doubleValue = (double)uint16Value * _dcOffsetScale;
                    if (Math.Round(_dcOffset_MinLimit, 2) != Math.Round(doubleValue, 2))
                    {
                        _dcOffset_MinLimit = doubleValue;
                        OnPropertyChanged("DCOffset_MinLimit");
                    }
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (UpdateDCOffsetMaxLimitFromSlider == false)
                {
                    uint16Value = Convert.ToUInt16(intValue);
                    doubleValue = (double)uint16Value * _dcOffsetScale;
                    if (Math.Round(_dcOffset_MaxLimit, 2) != Math.Round(doubleValue, 2))
                    {
                        _dcOffset_MaxLimit = doubleValue;
                        OnPropertyChanged("DCOffset_MaxLimit");
                    }
                }

                //Rise Time Min/Max Limit
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                // Rise-time limits use the same slider gate but compare unscaled UInt16 values.
                if (UpdateRiseTimeMinLimitFromSlider == false)
                {
                    if (_riseTime_MinLimit != Convert.ToUInt16(intValue))
                    {
                        _riseTime_MinLimit = Convert.ToUInt16(intValue);
                        OnPropertyChanged("RiseTime_MinLimit");
                    }
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (UpdateRiseTimeMaxLimitFromSlider == false)
                {
                    if (_riseTime_MaxLimit != Convert.ToUInt16(intValue))
                    {
                        _riseTime_MaxLimit = Convert.ToUInt16(intValue);
                        OnPropertyChanged("RiseTime_MaxLimit");
                    }
                }


                //Amplitude Min/Max Limit
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                // Amplitude limits are gated by their slider flags and scaled by _amplitudeScale
                // with the two-decimal comparison.
                if (UpdateAmplitudeMinLimitFromSlider == false)
                {
                    uint16Value = Convert.ToUInt16(intValue);
                    doubleValue = (double)uint16Value * _amplitudeScale;
                    if (Math.Round(_amplitude_MinLimit, 2) != Math.Round(doubleValue, 2))
                    {
                        _amplitude_MinLimit = doubleValue;
                        OnPropertyChanged("Amplitude_MinLimit");
                    }
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (UpdateAmplitudeMaxLimitFromSlider == false)
                {
                    uint16Value = Convert.ToUInt16(intValue);
                    doubleValue = (double)uint16Value * _amplitudeScale;
                    if (Math.Round(_amplitude_MaxLimit, 2) != Math.Round(doubleValue, 2))
                    {
                        _amplitude_MaxLimit = doubleValue;
                        OnPropertyChanged("Amplitude_MaxLimit");
                    }
                }

                //Trigger Min/Max Limit
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTrigger_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                // Trigger limits are gated by their slider flags and compared as unscaled UInt16
                // values.
                if (UpdateTriggerMinLimitFromSlider == false)
                {
                    if (_trigger_MinLimit != Convert.ToUInt16(intValue))
                    {
                        _trigger_MinLimit = Convert.ToUInt16(intValue);
                        OnPropertyChanged("Trigger_MinLimit");
                    }
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTrigger_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                if (UpdateTriggerMaxLimitFromSlider == false)
                {
                    if (_trigger_MaxLimit != Convert.ToUInt16(intValue))
                    {
                        _trigger_MaxLimit = Convert.ToUInt16(intValue);
                        OnPropertyChanged("Trigger_MaxLimit");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a conversion overflow, reaches the caller as a plain
                // Exception that carries only the original message, not its type or inner
                // exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Read-only value from the device's side: the setter always notifies, has no equality
        /// guard and never writes to the device.
        /// </summary>
        public UInt16 SweepExpansionMin
        {
            get
            {
                return _sweepExpansionMin;
            }
            set
            {
                _sweepExpansionMin = value;

                OnPropertyChanged("SweepExpansionMin");
            }
        }

        public UInt16 SweepExpansionMax
        {
            get
            {
                return _sweepExpansionMax;
            }
            set
            {
                _sweepExpansionMax = value;

                OnPropertyChanged("SweepExpansionMax");
            }
        }

        /// <summary>
        /// Writable sweep expansion lower limit, sent unscaled through _hSweepExpansion_MinLimit
        /// when the device is open.
        /// </summary>
        public UInt16 SweepExpansion_MinLimit
        {
            get
            {
                return _sweepExpansion_MinLimit;
            }
            set
            {
                if (_sweepExpansion_MinLimit == value)
                {
                    return;
                }

                SetProperty(ref _sweepExpansion_MinLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _sweepExpansion_MinLimit;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansion_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Upper counterpart, sent through _hSweepExpansion_MaxLimit.
        /// </summary>
        public UInt16 SweepExpansion_MaxLimit
        {
            get
            {
                return _sweepExpansion_MaxLimit;
            }
            set
            {
                if (_sweepExpansion_MaxLimit == value)
                {
                    return;
                }

                SetProperty(ref _sweepExpansion_MaxLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object intValue = _sweepExpansion_MaxLimit;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansion_MaxLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Raw count holder used only by the offline defaults here; it has no link to DCOffsetMin
        /// and raises no notification.
        /// </summary>
        public UInt16 DCOffsetMin_uint16
        {
            get;
            set;
        }

        /// <summary>
        /// Scaled minimum in display units; set by the poll or the defaults, and it never writes to
        /// the device.
        /// </summary>
        public double DCOffsetMin
        {
            get
            {
                return _dcOffsetMin;
            }
            set
            {
                _dcOffsetMin = value;

                OnPropertyChanged("DCOffsetMin");
            }
        }

        public UInt16 DCOffsetMax_uint16
        {
            get;
            set;
        }

        public double DCOffsetMax
        {
            get
            {
                return _dcOffsetMax;
            }
            set
            {
                _dcOffsetMax = value;

                OnPropertyChanged("DCOffsetMax");
            }
        }

        /// <summary>
        /// True while the DC offset lower-limit slider is being changed. While it is true, the poll
        /// ignores the device's limit; when it returns to false, the setter checks the device
        /// again.
        /// </summary>
        public bool UpdateDCOffsetMinLimitFromSlider
        {
            get
            {
                return _updateDCOffsetMinLimitFromSlider;
            }
            set
            {
                if (_updateDCOffsetMinLimitFromSlider == value)
                {
                    return;
                }

                SetProperty(ref _updateDCOffsetMinLimitFromSlider, value);

                // The resync runs only on a true-to-false change outside initialisation, and only
                // with the device open.
                if (_updateDCOffsetMinLimitFromSlider == false && isInInit == false)
                {
                    if (IsDeviceOpen)
                    {
                        try
                        {
                            uint16Value = 0;
                            object intValue = uint16Value;
                            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                            uint16Value = Convert.ToUInt16(intValue);
                            // The device value is scaled and compared exactly, not rounded. For
                            // example, a local 2.5 against raw 49 at a scale of 0.05 (2.45)
                            // differs, so 2.5 is pushed again as raw 50.
                            double scaledValue = (double)uint16Value * _dcOffsetScale;
                            if (_dcOffset_MinLimit != scaledValue)
                            {
                                double heldValue = _dcOffset_MinLimit;
                                _dcOffset_MinLimit = double.NaN;
                                // Setting the field to NaN first makes the property setter see a
                                // change even for 0, so the equality guard does not return early
                                // and the current slider value is written to the device again.
                                DCOffset_MinLimit = heldValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lower DC offset limit in display units; the setter converts it back to raw counts before
        /// writing it to the device.
        /// </summary>
        public double DCOffset_MinLimit
        {
            get
            {
                return _dcOffset_MinLimit;
            }
            set
            {
                // If the field holds NaN, this test is false for every value, which the slider
                // resync uses to force a write.
                if (_dcOffset_MinLimit == value)
                {
                    return;
                }

                SetProperty(ref _dcOffset_MinLimit, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        // Math.Round here uses banker's rounding, so 2.5 over a scale of 0.05
                        // gives about 50.0 and is sent as 50, while an exact midpoint such as 48.5
                        // becomes 48.
                        uint16Value = (UInt16)Math.Round(_dcOffset_MinLimit / _dcOffsetScale);
                        object intValue = uint16Value;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset_MinLimit, _TLDeviceChannel.NO_CHANNEL, ref intValue);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        #endregion

    }
}
