/*
 * Links the main view's device parameters to the hardware: each guarded setter stores the new
 * value, raises change notification through SetProperty and, while IsDeviceOpen, writes it to the
 * device through DeviceService using the parameter handle for that value. Setters for values that
 * shape the plot then call SetupLinesAsync to redraw. Every guarded setter returns early on an
 * equal value, so several places first put a sentinel (NaN, -1 or 0) into a backing field and then
 * reassign the held value, forcing one more device write. The Update…FromSlider flags, when they
 * turn false, read the device value and write the plugin's value back if the two differ. The text
 * properties parse typed numbers, snap them to steps of 0.05 and pass them to the numeric setters;
 * device errors go to ErrorHandle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Mvvm;
using BriveTix;
using TL_WPF_UserControls.Classes;
using TL_WPF_UserControls.Classes.TL_SignalPlot;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using Newtonsoft.Json;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable
    {
        #region SweepExpansion

        /// <summary>
        /// Factor that the SweepExpansionSel setter sends to the device; setting this property by
        /// itself does no device write and no time recalculation.
        /// </summary>
        public ushort SweepExpansion_ActualValue
        {
            get => _sweepExpansion_ActualValue;
            set
            {
                if (_sweepExpansion_ActualValue == value) return;
                SetProperty(ref _sweepExpansion_ActualValue, value);
                // this is not set by octagon panel, needs to follow the ActualValue directly
                if (SweepExpansionSel == 7)
                    _sweepExpansion_CustomValue = _sweepExpansion_ActualValue;
            }
        }

        public IList<DiscreteValue_ViewModel> SweepExpansionVMs
        {
            get { return _sweepExpansionVMs; }
        }

        public int NumSweepExpansionChoices
        {
            get => _numSweepExpansionChoices;
            set
            {
                if (_numSweepExpansionChoices == value) return;
                SetProperty(ref _numSweepExpansionChoices, value);
            }
        }

        /// <summary>
        /// Preset index for sweep expansion. Changing it picks the factor, toggles custom mode,
        /// writes the factor to the device, updates the sweep time text and redraws the plot.
        /// </summary>
        public ushort SweepExpansionSel
        {
            get => _sweepExpansionSel;
            set
            {
                if (_sweepExpansionSel == value) return;
                SetProperty(ref _sweepExpansionSel, value);

                #region set SweepExpansion_ActualValue according to SweepExpansionSel
                // Indexes 0 to 6 map to the fixed factors 1, 2, 5, 10, 20, 50 and 100, so
                // selecting 3 sends 10; any index of 7 or more reuses the stored custom value,
                // which the ActualValue setter keeps current while index 7 is selected.
                if (_sweepExpansionSel == 0) SweepExpansion_ActualValue = 1;
                else if (_sweepExpansionSel == 1) SweepExpansion_ActualValue = 2;
                else if (_sweepExpansionSel == 2) SweepExpansion_ActualValue = 5;
                else if (_sweepExpansionSel == 3) SweepExpansion_ActualValue = 10;
                else if (_sweepExpansionSel == 4) SweepExpansion_ActualValue = 20;
                else if (_sweepExpansionSel == 5) SweepExpansion_ActualValue = 50;
                else if (_sweepExpansionSel == 6) SweepExpansion_ActualValue = 100;
                else
                    SweepExpansion_ActualValue = _sweepExpansion_CustomValue;
                #endregion

                // Custom editing is enabled only for index 7 and above; the tooltip is empty in
                // that case and otherwise explains how to enable editing.
                IsCustomSweepExpansion = _sweepExpansionSel >= 7;
                CustomSweepExpansionToolTip = IsCustomSweepExpansion ? "" : "Select Custom to enable editting";

                if (IsDeviceOpen)
                {
                    try
                    {
                        object obj = SweepExpansion_ActualValue;
                        // The factor is boxed as a ushort before it is passed by ref to the device
                        // write.
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansion, _TLDeviceChannel.NO_CHANNEL, ref obj);

                        // calculate time
                        var time = SweepExpansion_ActualValue * (10 + 94 * _riseTime / 200.0);
                        // The time is in milliseconds: 10 plus 94 times the rise time over 200,
                        // multiplied by the factor. Factor 1 with rise time 0 gives 10 and shows
                        // "10.0ms"; factor 5 with rise time 100 gives 5 × 57 = 285 and shows
                        // "0.285s"; factor 100 with rise time 200 gives 10400 and shows "10.40s".
                        if (time < 100.0)
                            SweepExpansion_Time = time.ToString("F1") + "ms";
                        else if (time < 1000.0)
                        {
                            time = time / 1000.0;
                            SweepExpansion_Time = time.ToString("F3") + "s";
                        }
                        else
                        {
                            time = time / 1000.0;
                            SweepExpansion_Time = time.ToString("F2") + "s";
                        }

                        // Reached only if the device write did not throw, so the plot is redrawn
                        // only after the device has taken the new factor.
                        SetupLinesAsync();
                    }
                    catch (Exception exception)
                    {
                        // The new selection is already stored and notified before the write, so it
                        // stays in place even when the write fails.
                        ErrorHandle(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Set by both the SweepExpansionSel and RiseTime setters. As an auto-property it raises no
        /// change notification of its own.
        /// </summary>
        public string SweepExpansion_Time { get; set; }

        #endregion

        #region Param DCOffset
        public bool HasParamDCOffset
        {
            get { return _hasParamDCOffset; }
            set
            {
                if (_hasParamDCOffset == value) return;
                SetProperty(ref _hasParamDCOffset, value);
            }
        }

        /// <summary>
        /// The flag shows whether the slider is driving the DC offset. When it turns false outside
        /// init with the device open, the device's raw offset is read back and compared with the
        /// plugin value.
        /// </summary>
        public bool UpdateDCOffsetFromSlider
        {
            get { return _updateDCOffsetFromSlider; }
            set
            {
                if (_updateDCOffsetFromSlider == value) return;
                SetProperty(ref _updateDCOffsetFromSlider, value);

                // if value updated from device, sync DCOffset in plugin
                if (!_updateDCOffsetFromSlider && !isInInit && IsDeviceOpen)
                {
                    try
                    {
                        // uint16Value is a scratch field shared with the DCOffset and Amplitude
                        // setters. It is reset here so the object passed by ref starts as a boxed
                        // ushort zero.
                        uint16Value = 0;
                        object obj = this.uint16Value;
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset, _TLDeviceChannel.NO_CHANNEL, ref obj);
                        uint16Value = Convert.ToUInt16(obj);
                        // The raw reading is scaled back to an offset (with a scale of 0.01, raw
                        // 125 gives 1.25). The compare is exact, so a plugin value that does not
                        // sit on the raw grid also counts as different.
                        var dcOffset_actual = (double)uint16Value * _dcOffsetScale;
                        if (_dcOffset != dcOffset_actual)
                        {
                            // The setter skips equal values, so the backing field is set to NaN
                            // first. Reassigning the held value, 0 included, then passes the guard
                            // and writes it to the device again.
                            var heldOffset = _dcOffset;
                            _dcOffset = double.NaN;
                            // This goes through the DCOffset setter, which writes the plugin's
                            // value to the device. When the two differ, the plugin value replaces
                            // the device value.
                            DCOffset = heldOffset;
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
        /// DC offset in scaled units. A change refreshes the formatted text and, while the device
        /// is open, writes the raw value and redraws the plot.
        /// </summary>
        public double DCOffset
        {
            get { return _dcOffset; }
            set
            {
                if (_dcOffset == value) return;
                SetProperty(ref _dcOffset, value);
                // The text field is set and notified directly rather than through the
                // DCOffsetString setter, so the parse-and-snap logic there does not run again.
                _dcOffsetString = _dcOffset.ToString("F2");
                OnPropertyChanged("DCOffsetString");

                if (IsDeviceOpen)
                {
                    try
                    {
                        // Scaled to a raw count by dividing by _dcOffsetScale and rounding (with a
                        // scale of 0.01, 1.234 gives 123), then capped at DCOffsetMax_uint16
                        // before it is written.
                        uint16Value = (ushort)Math.Round(_dcOffset / _dcOffsetScale);
                        uint16Value = uint16Value > DCOffsetMax_uint16 ? DCOffsetMax_uint16 : uint16Value;
                        object obj = this.uint16Value;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset, _TLDeviceChannel.NO_CHANNEL, ref obj);

                        SetupLinesAsync();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Text entry for the DC offset. A typed number is parsed, snapped to 0.05 and passed to
        /// DCOffset, which formats it back to two decimals.
        /// </summary>
        public string DCOffsetString
        {
            get { return _dcOffsetString; }
            set
            {
                if (_dcOffsetString == value) return;
                // The field is assigned without notification, so the box keeps the typed text
                // until the DCOffset setter sends the formatted value.
                _dcOffsetString = value;

                try
                {
                    double dcOffset = Convert.ToDouble(_dcOffsetString);
                    // If the offset is 1.25 and the user types 1.23, the value snaps back to 1.25
                    // and the DCOffset setter would skip it. Setting the field to -1 forces the
                    // setter to run, so the text is reformatted to "1.25" and the value is sent
                    // again.
                    if (_dcOffset != dcOffset)
                        _dcOffset = -1;
                    // Rounds to the nearest multiple of 0.05: 1.23 / 0.05 = 24.6, which rounds to
                    // 25 and gives 1.25.
                    DCOffset = Math.Round(dcOffset / 0.05) * 0.05;
                }
                catch
                {

                }
            }
        }

        public double DCOffsetIncrement
        {
            get { return _dcOffsetIncrement; }
            set
            {
                if (_dcOffsetIncrement == value) return;
                SetProperty(ref _dcOffsetIncrement, value);
            }
        }

        public SolidColorBrush DCOffset_Knob_SolidColorBrush
        {
            get { return _dcOffset_Knob_SolidColorBrush; }
            set
            {
                if (_dcOffset_Knob_SolidColorBrush == value) return;
                SetProperty(ref _dcOffset_Knob_SolidColorBrush, value);
            }
        }

        public SolidColorBrush DCOffset_Knob_SolidColorBrush_Lighter
        {
            get { return _dcOffset_Knob_SolidColorBrush_Lighter; }
            set
            {
                if (_dcOffset_Knob_SolidColorBrush_Lighter == value) return;
                SetProperty(ref _dcOffset_Knob_SolidColorBrush_Lighter, value);
            }
        }
        #endregion

        #region Param RiseTime
        public bool HasParamRiseTime
        {
            get { return _hasParamRiseTime; }
            set
            {
                if (_hasParamRiseTime == value) return;
                SetProperty(ref _hasParamRiseTime, value);
            }
        }

        /// <summary>
        /// Same read-back as the DC offset, but rise time is a raw integer, so the device reading
        /// is compared with _riseTime without scaling.
        /// </summary>
        public bool UpdateRiseTimeFromSlider
        {
            get { return _updateRiseTimeFromSlider; }
            set
            {
                if (_updateRiseTimeFromSlider == value) return;
                SetProperty(ref _updateRiseTimeFromSlider, value);

                // if value updated from device, sync RiseTime in plugin
                if (!_updateRiseTimeFromSlider && !isInInit && IsDeviceOpen)
                {
                    try
                    {
                        uint16Value = 0;
                        object obj = this.uint16Value;
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime, _TLDeviceChannel.NO_CHANNEL, ref obj);
                        if (_riseTime != Convert.ToUInt16(obj))
                        {
                            var heldRiseTime = _riseTime;
                            // Zero is the sentinel that makes the RiseTime setter accept the held
                            // value and write it back to the device.
                            _riseTime = 0;
                            RiseTime = heldRiseTime;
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
        /// Raw rise time sent unscaled. It feeds the same sweep time formula as SweepExpansionSel,
        /// so the time text updates whichever of the two changes.
        /// </summary>
        public ushort RiseTime
        {
            get { return _riseTime; }
            set
            {
                if (_riseTime == value) return;
                SetProperty(ref _riseTime, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        // Boxed as a ushort from the backing field for the by-ref device write.
                        object obj = this._riseTime;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime, _TLDeviceChannel.NO_CHANNEL, ref obj);

                        // calculate time
                        var time = _sweepExpansion_ActualValue * (10 + 94 * _riseTime / 200.0);
                        // With factor 2 and rise time 50: 2 × (10 + 23.5) = 67, shown as "67.0ms";
                        // at 100 ms or more the value switches to seconds.
                        if (time < 100.0)
                            SweepExpansion_Time = time.ToString("F1") + "ms";
                        else if (time < 1000.0)
                        {
                            time = time / 1000.0;
                            SweepExpansion_Time = time.ToString("F3") + "s";
                        }
                        else
                        {
                            time = time / 1000.0;
                            SweepExpansion_Time = time.ToString("F2") + "s";
                        }

                        SetupLinesAsync();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        public double RiseTimeIncrement
        {
            get { return _riseTimeIncrement; }
            set
            {
                if (_riseTimeIncrement == value) return;
                SetProperty(ref _riseTimeIncrement, value);
            }
        }

        public SolidColorBrush RiseTime_Knob_SolidColorBrush
        {
            get { return _riseTime_Knob_SolidColorBrush; }
            set
            {
                if (_riseTime_Knob_SolidColorBrush == value) return;
                SetProperty(ref _riseTime_Knob_SolidColorBrush, value);
            }
        }

        public SolidColorBrush RiseTime_Knob_SolidColorBrush_Lighter
        {
            get { return _riseTime_Knob_SolidColorBrush_Lighter; }
            set
            {
                if (_riseTime_Knob_SolidColorBrush_Lighter == value) return;
                SetProperty(ref _riseTime_Knob_SolidColorBrush_Lighter, value);
            }
        }
        #endregion

        #region Param Amplitude
        public bool HasParamAmplitude
        {
            get { return _hasParamAmplitude; }
            set
            {
                if (_hasParamAmplitude == value) return;
                SetProperty(ref _hasParamAmplitude, value);
            }
        }

        /// <summary>
        /// Read-back for amplitude. It follows the DC offset scheme, with _amplitudeScale turning
        /// the raw device count into the plugin's unit.
        /// </summary>
        public bool UpdateAmplitudeFromSlider
        {
            get { return _updateAmplitudeFromSlider; }
            set
            {
                if (_updateAmplitudeFromSlider == value) return;
                SetProperty(ref _updateAmplitudeFromSlider, value);

                // if value updated from device, sync Amplitude in plugin
                if (!_updateAmplitudeFromSlider && !isInInit && IsDeviceOpen)
                {
                    try
                    {
                        uint16Value = 0;
                        object obj = this.uint16Value;
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude, _TLDeviceChannel.NO_CHANNEL, ref obj);
                        uint16Value = Convert.ToUInt16(obj);
                        // Scaled exactly as in the Amplitude setter, so a value that was written
                        // and not changed matches here. With a scale of 0.01, raw 300 gives 3.00.
                        var amplitude_actual = (double)uint16Value * _amplitudeScale;
                        if (_amplitude != amplitude_actual)
                        {
                            // The field is set to NaN so that the Amplitude setter does not skip
                            // the reassignment, even of 0, and does re-send the value.
                            var heldAmplitude = _amplitude;
                            _amplitude = double.NaN;
                            Amplitude = heldAmplitude;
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
        /// Amplitude in scaled units. Besides the text refresh and the device write, it records a
        /// copy while the ramp is enabled.
        /// </summary>
        public double Amplitude
        {
            get { return _amplitude; }
            set
            {
                if (_amplitude == value) return;
                SetProperty(ref _amplitude, value);

                // Only while the ramp is enabled, the value and the current minimum limit are
                // copied into _amp_disabled and _amp_MinLimit_disabled; with the ramp off those
                // copies keep their last values.
                if (_rampEnabled)
                {
                    _amp_disabled = _amplitude;
                    _amp_MinLimit_disabled = _amplitude_MinLimit;
                }

                // As with the DC offset, the text is refreshed through the field plus a named
                // notification, so the AmplitudeString parse logic is not triggered.
                _amplitudeString = _amplitude.ToString("F2");
                OnPropertyChanged("AmplitudeString");

                if (IsDeviceOpen)
                {
                    try
                    {
                        // Divided by _amplitudeScale and rounded to a raw count, then capped at
                        // AmplitudeMax_uint16 before the write.
                        uint16Value = (ushort)Math.Round(_amplitude / _amplitudeScale);
                        uint16Value = uint16Value > AmplitudeMax_uint16 ? AmplitudeMax_uint16 : uint16Value;
                        object obj = this.uint16Value;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude, _TLDeviceChannel.NO_CHANNEL, ref obj);

                        SetupLinesAsync();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        public double AmplitudeIncrement
        {
            get { return _amplitudeIncrement; }
            set
            {
                if (_amplitudeIncrement == value) return;
                SetProperty(ref _amplitudeIncrement, value);
            }
        }

        /// <summary>
        /// Unlike DCOffsetString, this setter raises notification for the typed text through
        /// SetProperty before parsing it.
        /// </summary>
        public string AmplitudeString
        {
            get { return _amplitudeString; }
            set
            {
                if (_amplitudeString == value) return;
                SetProperty(ref _amplitudeString, value);

                try
                {
                    double amplitude = Convert.ToDouble(_amplitudeString);
                    // The -1 sentinel forces the Amplitude setter to run when the snapped value
                    // equals the current one but the typed text did not. The formatted text then
                    // replaces what was typed.
                    if (_amplitude != amplitude)
                        _amplitude = -1;
                    Amplitude = Math.Round(amplitude / 0.05) * 0.05;
                }
                catch
                {

                }
            }
        }

        public SolidColorBrush Amplitude_Knob_SolidColorBrush
        {
            get { return _amplitude_Knob_SolidColorBrush; }
            set
            {
                if (_amplitude_Knob_SolidColorBrush == value) return;
                SetProperty(ref _amplitude_Knob_SolidColorBrush, value);
            }
        }

        public SolidColorBrush Amplitude_Knob_SolidColorBrush_Lighter
        {
            get { return _amplitude_Knob_SolidColorBrush_Lighter; }
            set
            {
                if (_amplitude_Knob_SolidColorBrush_Lighter == value) return;
                SetProperty(ref _amplitude_Knob_SolidColorBrush_Lighter, value);
            }
        }

        #endregion

        #region Param Trigger
        public bool HasParamTrigger
        {
            get { return _hasParamTrigger; }
            set
            {
                if (_hasParamTrigger == value) return;
                SetProperty(ref _hasParamTrigger, value);
            }
        }

        /// <summary>
        /// Trigger read-back. As with rise time, the raw value is compared directly and the
        /// plugin's value is written back when they differ.
        /// </summary>
        public bool UpdateTriggerFromSlider
        {
            get { return _updateTriggerFromSlider; }
            set
            {
                if (_updateTriggerFromSlider == value) return;
                SetProperty(ref _updateTriggerFromSlider, value);

                // if value updated from device, sync Trigger in plugin
                if (!_updateTriggerFromSlider && !isInInit && IsDeviceOpen)
                {
                    try
                    {
                        uint16Value = 0;
                        object obj = this.uint16Value;
                        DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTrigger, _TLDeviceChannel.NO_CHANNEL, ref obj);
                        // The object is unboxed straight to ushort, so this compare holds only
                        // when the device read returns a boxed ushort; the rise time path goes
                        // through Convert.ToUInt16 instead.
                        if (_trigger != (ushort)obj)
                        {
                            var heldTrigger = _trigger;
                            // Zero is the sentinel that forces the Trigger setter past its
                            // equality guard.
                            _trigger = 0;
                            Trigger = heldTrigger;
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
        /// Raw trigger value. It is written unscaled and followed by a plot redraw.
        /// </summary>
        public ushort Trigger
        {
            get { return _trigger; }
            set
            {
                if (_trigger == value) return;
                SetProperty(ref _trigger, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object obj = this._trigger;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hTrigger, _TLDeviceChannel.NO_CHANNEL, ref obj);

                        SetupLinesAsync();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        public double TriggerIncrement
        {
            get { return _triggerIncrement; }
            set
            {
                if (_triggerIncrement == value) return;
                SetProperty(ref _triggerIncrement, value);
            }
        }

        public SolidColorBrush Trigger_Knob_SolidColorBrush
        {
            get { return _trigger_Knob_SolidColorBrush; }
            set
            {
                if (_trigger_Knob_SolidColorBrush == value) return;
                SetProperty(ref _trigger_Knob_SolidColorBrush, value);
            }
        }

        public SolidColorBrush Trigger_Knob_SolidColorBrush_Lighter
        {
            get { return _trigger_Knob_SolidColorBrush_Lighter; }
            set
            {
                if (_trigger_Knob_SolidColorBrush_Lighter == value) return;
                SetProperty(ref _trigger_Knob_SolidColorBrush_Lighter, value);
            }
        }
        #endregion

        #region Param PDAmpGain
        public bool HasParamPDAmpGain
        {
            get { return _hasParamPDAmpGain; }
            set
            {
                if (_hasParamPDAmpGain == value) return;
                SetProperty(ref _hasParamPDAmpGain, value);
            }
        }

        public IList<DiscreteValue_ViewModel> PDAmpGainVMs
        {
            get { return _pDAmpGainVMs; }
        }

        public int NumPDAmpGainChoices
        {
            get => _numPDAmpGainChoices;
            set
            {
                if (_numPDAmpGainChoices == value) return;
                SetProperty(ref _numPDAmpGainChoices, value);
            }
        }

        /// <summary>
        /// Gain index written to the device as a ushort. Unlike the waveform parameters, it does
        /// not trigger a plot redraw.
        /// </summary>
        public ushort PDAmpGain
        {
            get { return _pDAmpGain; }
            set
            {
                if (_pDAmpGain == value) return;
                SetProperty(ref _pDAmpGain, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object obj = this._pDAmpGain;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hPDAmpGain, _TLDeviceChannel.NO_CHANNEL, ref obj);
                    }
                    catch (Exception exception)
                    {
                        ErrorHandle(exception);
                    }
                }
            }
        }
        #endregion

        #region Param Waveform Style(CW Modulation Toggle)

        public bool HasParamRampMode
        {
            get { return _hasParamRampMode; }
            set
            {
                if (_hasParamRampMode == value) return;
                SetProperty(ref _hasParamRampMode, value);
            }
        }

        /// <summary>
        /// Waveform style index. It switches which amplitude view model is active, then writes the
        /// mode and redraws the plot.
        /// </summary>
        public byte RampMode
        {
            get { return _rampMode; }
            set
            {
                if (_rampMode == value) return;
                SetProperty(ref _rampMode, value);

                _currentAmplitudeVM.IsActive = false;
                // The mode is used as an index into AmplitudeVMs, so every mode value must be a
                // valid index there.
                _currentAmplitudeVM = AmplitudeVMs[_rampMode]; // sync with bool is_CW
                _currentAmplitudeVM.IsActive = true;

                // The active view model is swapped before this check, so it follows the mode even
                // when no device is open.
                if (IsDeviceOpen)
                {
                    try
                    {
                        object obj = this._rampMode;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hRampMode, _TLDeviceChannel.NO_CHANNEL, ref obj);

                        SetupLinesAsync();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }
        #endregion

        #region Param RampEnabled
        /// <summary>
        /// Turns the amplitude output on or off. It updates the button text and colour, calls
        /// set_amplitude with the new state, and writes 1 or 0 to the enable parameter.
        /// </summary>
        public bool RampEnabled
        {
            get { return _rampEnabled; }
            set
            {
                if (_rampEnabled == value) return;
                SetProperty(ref _rampEnabled, value);

                // The button properties have no setters, so their fields are assigned here and
                // notified by name.
                _rampEnabledBtnText = _rampEnabled ? "Disable Amplitude" : "Enable Amplitude";
                _rampEnabledBtnFGColor = _rampEnabled ? Brushes.Black : Brushes.Red;
                OnPropertyChanged("RampEnabledBtnText");
                OnPropertyChanged("RampEnabledBtnFGColor");

                // set_amplitude runs before the device check, so it is called with the new state
                // whether or not a device is open.
                set_amplitude(_rampEnabled);

                if (IsDeviceOpen)
                {
                    try
                    {
                        // The flag is encoded as a byte, 1 for enabled and 0 for disabled, for the
                        // _hEnableAmplitude parameter.
                        _rampEnableValue = _rampEnabled ? (byte)1 : (byte)0;
                        object obj = _rampEnableValue;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hEnableAmplitude, _TLDeviceChannel.NO_CHANNEL, ref obj);

                        SetupLinesAsync();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandle(ex);
                    }
                }
            }
        }

        public string RampEnabledBtnText
        {
            get { return _rampEnabledBtnText; }
        }

        public SolidColorBrush RampEnabledBtnFGColor
        {
            get { return _rampEnabledBtnFGColor; }
        }
        #endregion

        #region Param SignalChartTitle
        public string SignalChartTitle
        {
            get { return _signalChartTitle; }
            set
            {
                if (_signalChartTitle == value) return;
                SetProperty(ref _signalChartTitle, value);
            }
        }
        #endregion

        #region Param IsBlankSet
        /// <summary>
        /// Byte flag written to the device as-is on change. It does not redraw the plot.
        /// </summary>
        public byte IsBlankSet
        {
            get { return _isBlankSet; }
            set
            {
                if (_isBlankSet == value) return;
                SetProperty(ref _isBlankSet, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object obj = this._isBlankSet;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hIsBlankSet, _TLDeviceChannel.NO_CHANNEL, ref obj);
                    }
                    catch (Exception exception)
                    {
                        ErrorHandle(exception);
                    }
                }
            }
        }
        #endregion

        #region config SaveEnableState
        /// <summary>
        /// Byte flag written to the _hSaveEnableState parameter on change, without a redraw.
        /// </summary>
        public byte SaveEnableState
        {
            get { return _saveEnableState; }
            set
            {
                if (_saveEnableState == value) return;
                SetProperty(ref _saveEnableState, value);

                if (IsDeviceOpen)
                {
                    try
                    {
                        object obj = this._saveEnableState;
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hSaveEnableState, _TLDeviceChannel.NO_CHANNEL, ref obj);
                    }
                    catch (Exception exception)
                    {
                        ErrorHandle(exception);
                    }
                }
            }
        }
        #endregion

        #region bindings - SignalPlot(external UserControl, not plugin dll)

        /// <summary>
        /// Plot height in view units. Once the chart is initialized, a change rebuilds the plot
        /// lines.
        /// </summary>
        public double PlotHeight
        {
            get { return _plotHeight; }
            set
            {
                if (_plotHeight == value) return;
                SetProperty(ref _plotHeight, value);

                // Before isSignalChartInitialized is set, a height change is only stored and does
                // not trigger a redraw.
                if (isSignalChartInitialized)
                    SetupLinesAsync();
            }
        }

        public double BottomOffset
        {
            get { return _bottomOffset; }
            set
            {
                if (_bottomOffset == value) return;
                SetProperty(ref _bottomOffset, value);
            }
        }

        /// <summary>
        /// The series, points, notes, markers and labels are exposed as read-only list references;
        /// the plot control reads their contents.
        /// </summary>
        public IList<LineSeries> Amplitude_LineGraph
        {
            get { return _amplitude_LineGraph; }
        }

        public IList<PlotPoint> Amplitude_DataPoints
        {
            get { return _amplitude_DataPoints; }
        }

        public IList<PlotNote> Amplitude_Notes
        {
            get { return _amplitude_Notes; }
        }

        public IList<PlotMarker> Amplitude_Markers
        {
            get { return _amplitude_Markers; }
        }

        public IList<PlotYAxisLabel> UserYAxisLabels
        {
            get { return _userYAxisLabels; }
        }

        /// <summary>
        /// The axis range and limit properties only store and notify their values; none of them
        /// writes to the device.
        /// </summary>
        public double XMax
        {
            get { return _xMax; }
            set
            {
                if (_xMax == value) return;
                SetProperty(ref _xMax, value);
            }
        }

        public double XMin
        {
            get { return _xMin; }
            set
            {
                if (_xMin == value) return;
                SetProperty(ref _xMin, value);
            }
        }

        public double YMax
        {
            get { return _yMax; }
            set
            {
                if (_yMax == value) return;
                SetProperty(ref _yMax, value);
            }
        }

        public double YMax_Limit
        {
            get { return _yMax_Limit; }
            set
            {
                if (_yMax_Limit == value) return;
                SetProperty(ref _yMax_Limit, value);
            }
        }

        public double YMin
        {
            get { return _yMin; }
            set
            {
                if (_yMin == value) return;
                SetProperty(ref _yMin, value);
            }
        }

        public double YMin_Limit
        {
            get { return _yMin_Limit; }
            set
            {
                if (_yMin_Limit == value) return;
                SetProperty(ref _yMin_Limit, value);
            }
        }

        public string HorizontalAxisTitle
        {
            get { return _horizontalAxisTitle; }
            set
            {
                if (_horizontalAxisTitle == value) return;
                SetProperty(ref _horizontalAxisTitle, value);
            }
        }

        public string VerticalAxisTitle
        {
            get { return _verticalAxisTitle; }
            set
            {
                if (_verticalAxisTitle == value) return;
                SetProperty(ref _verticalAxisTitle, value);
            }
        }

        #endregion

        #region has privilege to close device

        /// <summary>
        /// Creates the privilege parameter handle once, the first time this is called with the
        /// device open; later calls keep the existing handle.
        /// </summary>
        private void InitStateReport(bool is_Device_Open)
        {
            if (is_Device_Open && _hPrivilege == null)
                _hPrivilege = new ParameterObj(_sa201b_DeviceDataService._hDevice, "Privilege");
        }

        public bool HasPrivilege
        {
            get { return _hasPrivilege; }
        }

        /// <summary>
        /// Reads the privilege byte from the device. HasPrivilege is true only when the byte is 1.
        /// </summary>
        private void GetStateReport()
        {
            try
            {
                byteValue = 0;
                object obj = byteValue;
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hPrivilege, _TLDeviceChannel.NO_CHANNEL, ref obj);

                // Notification is raised only when the byte changes, so repeated polls with the
                // same value raise nothing.
                if (_privilege != (byte)obj)
                {
                    _privilege = (byte)obj;
                    _hasPrivilege = (byte)obj == 1;
                    OnPropertyChanged("HasPrivilege");
                }
            }
            catch (Exception ex)
            {
                // The error is thrown again as a plain Exception that carries only the original
                // message, so callers must handle it.
                throw new Exception(ex.Message);
            }
        }

        #endregion

        #region config User settings

        public string ExportConfigPath
        {
            get { return _exportConfigPath; }
        }

        /// <summary>
        /// The command is created on first access and reused after that; its parameter goes to
        /// LoadUserSetting.
        /// </summary>
        public ICommand LoadUserSettingCommand
        {
            get
            {
                return _loadUserSettingCommand ?? (_loadUserSettingCommand = new DelegateCommand<object>(param => { LoadUserSetting(param); }));
            }
        }

        /// <summary>
        /// Applies a user setting passed as the command parameter. A failure while applying it goes
        /// to ErrorHandle.
        /// </summary>
        private void LoadUserSetting(object parameter)
        {
            try
            {
                UserSetting_ViewModel userSetting = parameter as UserSetting_ViewModel;
                // A null parameter, or one that is not a UserSetting_ViewModel, is ignored without
                // any message.
                if (null == userSetting) return;

                ApplyActiveUserSetting(userSetting);
            }
            catch (Exception exception)
            {
                ErrorHandle(exception);
            }
        }
        #endregion


        /// <summary>
        /// Resets the DC offset, trigger, rise time and amplitude limits to their full device
        /// ranges by copying each Min and Max into the matching limit property.
        /// </summary>
        private void SetSignalFullRange()
        {
            DCOffset_MinLimit = DCOffsetMin;
            DCOffset_MaxLimit = DCOffsetMax;
            Trigger_MinLimit = TriggerMin;
            Trigger_MaxLimit = TriggerMax;
            RiseTime_MinLimit = RiseTimeMin;
            RiseTime_MaxLimit = RiseTimeMax;
            Amplitude_MinLimit = AmplitudeMin;
            Amplitude_MaxLimit = AmplitudeMax;
        }

    }
}
