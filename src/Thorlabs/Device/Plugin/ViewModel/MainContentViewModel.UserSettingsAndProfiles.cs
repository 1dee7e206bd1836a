/*
 * Manages the user-setting slots, the device profiles and the status list for this view model, and
 * opens its dialogs. SaveUserSetting copies the live view-model values into a UserSetting model.
 * ApplyActiveUserSetting copies a model back into the live properties, and saveConfiguration
 * persists the changes under _autoSaveLock. Device-profile commands write the profile index
 * parameter through DeviceService and then run a named command on
 * _sa201b_DeviceDataService._hDevice. The _requesting_profile_data flag is set here and then
 * polled until other code clears it. Each dialog is owned by the WPF main window when IsStandAlone
 * is set, and otherwise by the current process's main window handle.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.Device.Plugin.ChildWindows;
using BriveTix;
using TL_WPF_UserControls;
using File = System.IO.File;
using Interop = System.Windows.Interop;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Copies every value of the chosen slot's model into the live properties that drive the UI
        /// and device. It does this after first calling SetSignalFullRange and before calling
        /// SetupLinesAsync. Boolean general settings become bytes, with true giving 1 and false
        /// giving 0, matching the byte fields that SaveUserSetting reads back.
        /// </summary>
        private void ApplyActiveUserSetting(UserSetting_ViewModel usvm)
        {
            // Runs before any property is assigned, so the full-range step always precedes the new
            // slot values.
            SetSignalFullRange();

            SweepExpansionSel = usvm.Model.SweepExpansionValue;
            DCOffset = usvm.Model.DC_Offset;
            RiseTime = usvm.Model.Calibration.RiseTime;
            Amplitude = usvm.Model.Calibration.Amplitude;
            PDAmpGain = usvm.Model.PDAmpGainValue;
            Trigger = usvm.Model.Trigger;
            RampMode = usvm.Model.RampModeSel;

            // The limits are assigned after their current values, in the same order in which
            // SaveUserSetting stores them.
            DCOffset_MinLimit = usvm.Model.DC_Offset_MinLimit;
            DCOffset_MaxLimit = usvm.Model.DC_Offset_MaxLimit;
            Trigger_MinLimit = usvm.Model.Trigger_MinLimit;
            Trigger_MaxLimit = usvm.Model.Trigger_MaxLimit;
            RiseTime_MinLimit = usvm.Model.Calibration.RiseTime_MinLimit;
            RiseTime_MaxLimit = usvm.Model.Calibration.RiseTime_MaxLimit;
            Amplitude_MinLimit = usvm.Model.Calibration.Amplitude_MinLimit;
            Amplitude_MaxLimit = usvm.Model.Calibration.Amplitude_MaxLimit;

            KnobTimeout = usvm.Model.DeviceGeneralSettings.KnobTimeout;
            KnobBrightness = usvm.Model.DeviceGeneralSettings.KnobBrightness;
            KnobBacklightDisable = usvm.Model.DeviceGeneralSettings.DisableKnobBacklight ? (byte)1 : (byte)0;
            IsBlankSet = usvm.Model.DeviceGeneralSettings.EnableBlanking ? (byte)1 : (byte)0;
            SaveEnableState = usvm.Model.DeviceGeneralSettings.AllowSavingAmplitudeEnabledStatus ? (byte)1 : (byte)0;

            // Each knob keeps two forms of its colour: an RGB565 word and WPF brushes built from
            // the model's Color.
            DCOffsetColor_RGB565 = usvm.Model.KnobControls.DCOffset_KnobColor_RGB565;
            DCOffset_Knob_SolidColorBrush = new SolidColorBrush(usvm.Model.KnobControls.DCOffset_KnobColor);
            // The lighter brush comes from CreateFromColor with a factor of 0.6. Sweep-expansion
            // and PD-gain knobs get only the RGB565 value and sensitivity here, with no brushes.
            DCOffset_Knob_SolidColorBrush_Lighter = CreateFromColor(usvm.Model.KnobControls.DCOffset_KnobColor, 0.6);
            DCOffset_Sensitivity = usvm.Model.KnobControls.DCOffset_Sensitivity;

            SweepExpansionColor_RGB565 = usvm.Model.KnobControls.SweepExpansion_KnobColor_RGB565;
            SweepExpansion_Sensitivity = usvm.Model.KnobControls.SweepExpansion_Sensitivity;
            PDAmpGainColor_RGB565 = usvm.Model.KnobControls.PDAmpGain_KnobColor_RGB565;
            PDAmpGain_Sensitivity = usvm.Model.KnobControls.PDAmpGain_Sensitivity;

            TriggerColor_RGB565 = usvm.Model.KnobControls.Trigger_KnobColor_RGB565;
            Trigger_Knob_SolidColorBrush = new SolidColorBrush(usvm.Model.KnobControls.Trigger_KnobColor);
            Trigger_Knob_SolidColorBrush_Lighter = CreateFromColor(usvm.Model.KnobControls.Trigger_KnobColor, 0.6);
            Trigger_Sensitivity = usvm.Model.KnobControls.Trigger_Sensitivity;

            RiseTimeColor_RGB565 = usvm.Model.KnobControls.RiseTime_KnobColor_RGB565;
            RiseTime_Knob_SolidColorBrush = new SolidColorBrush(usvm.Model.KnobControls.RiseTime_KnobColor);
            RiseTime_Knob_SolidColorBrush_Lighter = CreateFromColor(usvm.Model.KnobControls.RiseTime_KnobColor, 0.6);
            RiseTime_Sensitivity = usvm.Model.KnobControls.RiseTime_Sensitivity;

            AmplitudeColor_RGB565 = usvm.Model.KnobControls.Amplitude_KnobColor_RGB565;
            Amplitude_Knob_SolidColorBrush = new SolidColorBrush(usvm.Model.KnobControls.Amplitude_KnobColor);
            Amplitude_Knob_SolidColorBrush_Lighter = CreateFromColor(usvm.Model.KnobControls.Amplitude_KnobColor, 0.6);
            Amplitude_Sensitivity = usvm.Model.KnobControls.Amplitude_Sensitivity;

            // Called last, so it sees all of the values assigned above.
            SetupLinesAsync();
        }

        /// <summary>
        /// Built lazily on first access and cached in _removeUserSettingCommand, so bindings always
        /// get the same instance.
        /// </summary>
        public ICommand RemoveUserSettingCommand
        {
            get
            {
                return _removeUserSettingCommand ?? (_removeUserSettingCommand = new DelegateCommand<object>((param) =>
                {
                    RemoveUserSetting(param);
                }));
            }
        }

        /// <summary>
        /// Frees a user-setting slot. A parameter that is not a UserSetting_ViewModel, including
        /// null, returns with no change. Only the allocation flag, name, foreground brush and
        /// deletable flag change; the stored setting values stay in the model until the slot is
        /// saved again.
        /// </summary>
        private void RemoveUserSetting(object parameter)
        {
            try
            {
                UserSetting_ViewModel usvm = parameter as UserSetting_ViewModel;
                if (usvm == null)
                    return;

                usvm.Model.IsAllocated = false;
                // "(Empty)" is the placeholder name that SaveUserSetting turns into an empty
                // string when the slot is next edited.
                usvm.Model.UserSettingName = "(Empty)";

                // The cast assumes the application resource under this key is a SolidColorBrush;
                // any other type throws and reaches ErrorHandle.
                usvm.CB_Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["ReadOnlyBorderBrushKey"];

                usvm.IsDeletable = false;

                // saveConfiguration runs under _autoSaveLock so that the write of the changed slot
                // list is serialized with other holders of that lock.
                lock (_autoSaveLock)
                {
                    saveConfiguration();
                }
            }
            catch (Exception e)
            {
                ErrorHandle(e);
            }
        }

        /// <summary>
        /// Lazily created and cached like the other commands; the parameter is expected to be the
        /// UserSetting_ViewModel of the clicked slot.
        /// </summary>
        public ICommand SaveUserSettingCommand
        {
            get
            {
                return _saveUserSettingCommand ?? (_saveUserSettingCommand = new DelegateCommand<object>((param) =>
                {
                    SaveUserSetting(param);
                }));
            }
        }

        /// <summary>
        /// Captures the live values into a slot and asks for a name and note in
        /// NewUserSettingWindow. On OK it marks the slot allocated and persists it; on Cancel or
        /// close it puts every model field back. The model is filled before the dialog opens
        /// because the dialog receives usvm.Model both as a constructor argument and as its
        /// DataContext.
        /// </summary>
        private void SaveUserSetting(object parameter)
        {
            try
            {
                UserSetting_ViewModel usvm = parameter as UserSetting_ViewModel;
                if (usvm == null)
                    return;

                // When hosted, the host process's main window becomes the dialog owner. An empty
                // main-window title makes the method return before any model value is touched.
                Process curProcess = null;
                if (!IsStandAlone)
                {
                    curProcess = Process.GetCurrentProcess();
                    if (curProcess.MainWindowTitle.Equals(""))
                        return;
                }

                // Snapshot of every model field the method overwrites, so a cancelled dialog can
                // restore the slot exactly. The allocation flag, brush and deletable flag are not
                // captured because they change only on OK.
                string origUserSettingName = usvm.Model.UserSettingName;
                string origNote = usvm.Model.Note;
                double origDCOffset = usvm.Model.DC_Offset;
                double origDCOffsetMin = usvm.Model.DC_Offset_MinLimit;
                double origDCOffsetMax = usvm.Model.DC_Offset_MaxLimit;
                string origSweepExpansion = usvm.Model.SweepExpansion;
                string origPDAmpGain = usvm.Model.PDAmpGain;
                UInt16 origTrigger = usvm.Model.Trigger;
                UInt16 origTriggerMin = usvm.Model.Trigger_MinLimit;
                UInt16 origTriggerMax = usvm.Model.Trigger_MaxLimit;
                byte origRampMode = usvm.Model.RampModeSel;

                UInt16 origRiseTime = usvm.Model.Calibration.RiseTime;
                UInt16 origRiseTimeMin = usvm.Model.Calibration.RiseTime_MinLimit;
                UInt16 origRiseTimeMax = usvm.Model.Calibration.RiseTime_MaxLimit;

                Double origAmplitude = usvm.Model.Calibration.Amplitude;
                Double origAmplitudeMin = usvm.Model.Calibration.Amplitude_MinLimit;
                Double origAmplitudeMax = usvm.Model.Calibration.Amplitude_MaxLimit;

                UInt16 origKnobTimeout = usvm.Model.DeviceGeneralSettings.KnobTimeout;
                UInt16 origKnobBrightness = usvm.Model.DeviceGeneralSettings.KnobBrightness;
                bool origKnobBacklightDisable = usvm.Model.DeviceGeneralSettings.DisableKnobBacklight;
                bool origIsBlankSet = usvm.Model.DeviceGeneralSettings.EnableBlanking;
                bool origSaveEnableState = usvm.Model.DeviceGeneralSettings.AllowSavingAmplitudeEnabledStatus;

                UInt16 orig_DC_Offset_KnobColor_RGB565 = usvm.Model.KnobControls.DCOffset_KnobColor_RGB565;
                UInt16 orig_DC_Offset_Sensitivity = usvm.Model.KnobControls.DCOffset_Sensitivity;

                UInt16 orig_SweepExpansion_KnobColor_RGB565 = usvm.Model.KnobControls.SweepExpansion_KnobColor_RGB565;
                UInt16 orig_SweepExpansion_Sensitivity = usvm.Model.KnobControls.SweepExpansion_Sensitivity;

                UInt16 orig_PDAmpGain_KnobColor_RGB565 = usvm.Model.KnobControls.PDAmpGain_KnobColor_RGB565;
                UInt16 orig_PDAmpGain_Sensitivity = usvm.Model.KnobControls.PDAmpGain_Sensitivity;

                UInt16 orig_Trigger_KnobColor_RGB565 = usvm.Model.KnobControls.Trigger_KnobColor_RGB565;
                UInt16 orig_Trigger_Sensitivity = usvm.Model.KnobControls.Trigger_Sensitivity;

                UInt16 orig_RiseTime_KnobColor_RGB565 = usvm.Model.KnobControls.RiseTime_KnobColor_RGB565;
                UInt16 orig_RiseTime_Sensitivity = usvm.Model.KnobControls.RiseTime_Sensitivity;

                UInt16 orig_Amplitude_KnobColor_RGB565 = usvm.Model.KnobControls.Amplitude_KnobColor_RGB565;
                UInt16 orig_Amplitude_Sensitivity = usvm.Model.KnobControls.Amplitude_Sensitivity;

                // A free slot shows "(Empty)". Clearing it gives the dialog a blank name field,
                // while an existing name such as "Scan A" is kept as is.
                usvm.Model.UserSettingName = origUserSettingName.Equals("(Empty)") ? "" : origUserSettingName;

                // Doubles are stored rounded to two decimals, so a live offset of 1.236 is saved
                // as 1.24.
                usvm.Model.DC_Offset = Math.Round(DCOffset, 2);
                usvm.Model.DC_Offset_MinLimit = Math.Round(DCOffset_MinLimit, 2);
                usvm.Model.DC_Offset_MaxLimit = Math.Round(DCOffset_MaxLimit, 2);

                // Maps the selector index to the stored text: 0 to 6 give 1X, 2X, 5X, 10X, 20X,
                // 50X and 100X. Any other index also resets the live selector to 0, and that reset
                // is not undone if the dialog is cancelled.
                if (SweepExpansionSel == 0)
                    usvm.Model.SweepExpansion = "1X";
                else if (SweepExpansionSel == 1)
                    usvm.Model.SweepExpansion = "2X";
                else if (SweepExpansionSel == 2)
                    usvm.Model.SweepExpansion = "5X";
                else if (SweepExpansionSel == 3)
                    usvm.Model.SweepExpansion = "10X";
                else if (SweepExpansionSel == 4)
                    usvm.Model.SweepExpansion = "20X";
                else if (SweepExpansionSel == 5)
                    usvm.Model.SweepExpansion = "50X";
                else if (SweepExpansionSel == 6)
                    usvm.Model.SweepExpansion = "100X";
                else
                {
                    SweepExpansionSel = 0;
                    usvm.Model.SweepExpansion = "1X";
                }

                // Same pattern for the gain: index 0, 1 and 2 give "10K", "100K" and "1M". Any
                // other value resets the live gain to 0 and stores "10K".
                if (PDAmpGain == 0)
                    usvm.Model.PDAmpGain = "10K";
                else if (PDAmpGain == 1)
                    usvm.Model.PDAmpGain = "100K";
                else if (PDAmpGain == 2)
                    usvm.Model.PDAmpGain = "1M";
                else
                {
                    PDAmpGain = 0;
                    usvm.Model.PDAmpGain = "10K";
                }

                usvm.Model.Trigger = Trigger;
                usvm.Model.Trigger_MinLimit = Trigger_MinLimit;
                usvm.Model.Trigger_MaxLimit = Trigger_MaxLimit;

                usvm.Model.RampModeSel = RampMode;

                usvm.Model.Calibration.RiseTime = RiseTime;
                usvm.Model.Calibration.RiseTime_MinLimit = RiseTime_MinLimit;
                usvm.Model.Calibration.RiseTime_MaxLimit = RiseTime_MaxLimit;

                usvm.Model.Calibration.Amplitude = Math.Round(Amplitude, 2);
                usvm.Model.Calibration.Amplitude_MinLimit = Math.Round(Amplitude_MinLimit, 2);
                usvm.Model.Calibration.Amplitude_MaxLimit = Math.Round(Amplitude_MaxLimit, 2);

                usvm.Model.DeviceGeneralSettings.KnobTimeout = KnobTimeout;
                usvm.Model.DeviceGeneralSettings.KnobBrightness = KnobBrightness;
                // The backlight flag is true only for exactly 1, while the next two are true for
                // any non-zero byte. A stored byte of 2 would therefore give DisableKnobBacklight
                // false but EnableBlanking true.
                usvm.Model.DeviceGeneralSettings.DisableKnobBacklight = KnobBacklightDisable == 1;
                usvm.Model.DeviceGeneralSettings.EnableBlanking = IsBlankSet != 0;
                usvm.Model.DeviceGeneralSettings.AllowSavingAmplitudeEnabledStatus = SaveEnableState != 0;

                usvm.Model.KnobControls.DCOffset_KnobColor_RGB565 = DCOffsetColor_RGB565;
                usvm.Model.KnobControls.DCOffset_Sensitivity = DCOffset_Sensitivity;

                usvm.Model.KnobControls.SweepExpansion_KnobColor_RGB565 = SweepExpansionColor_RGB565;
                usvm.Model.KnobControls.SweepExpansion_Sensitivity = SweepExpansion_Sensitivity;

                usvm.Model.KnobControls.PDAmpGain_KnobColor_RGB565 = PDAmpGainColor_RGB565;
                usvm.Model.KnobControls.PDAmpGain_Sensitivity = PDAmpGain_Sensitivity;

                usvm.Model.KnobControls.Trigger_KnobColor_RGB565 = TriggerColor_RGB565;
                usvm.Model.KnobControls.Trigger_Sensitivity = Trigger_Sensitivity;

                usvm.Model.KnobControls.RiseTime_KnobColor_RGB565 = RiseTimeColor_RGB565;
                usvm.Model.KnobControls.RiseTime_Sensitivity = RiseTime_Sensitivity;

                usvm.Model.KnobControls.Amplitude_KnobColor_RGB565 = AmplitudeColor_RGB565;
                usvm.Model.KnobControls.Amplitude_Sensitivity = Amplitude_Sensitivity;

                // Collects the name of every slot, this one included, and passes the list to the
                // dialog. If this slot was empty, its entry is now the empty string rather than
                // "(Empty)".
                List<string> existingUserSetting = new List<string>();
                foreach (UserSetting_ViewModel setting in _userSettingVMs)
                {
                    existingUserSetting.Add(setting.Model.UserSettingName);
                }

                NewUserSettingWindow newUserSettingWindow = new NewUserSettingWindow(SerialNumber, existingUserSetting, usvm.Model) { DataContext = usvm.Model };

                if (IsStandAlone)
                    newUserSettingWindow.Owner = Application.Current.MainWindow;
                else
                {
                    // WindowInteropHelper sets a Win32 owner handle, because the host's window is
                    // not a WPF Window that can go into the Owner property.
                    Interop.WindowInteropHelper helper = new Interop.WindowInteropHelper(newUserSettingWindow);
                    helper.Owner = curProcess.MainWindowHandle;
                }
                newUserSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                newUserSettingWindow.ShowInTaskbar = false;

                // ShowDialog returns a bool?. Only true counts as acceptance; false and null both
                // take the restore branch.
                var ret = newUserSettingWindow.ShowDialog();
                if (ret == true)
                {
                    // Name and note come from the dialog's own properties, not from the model
                    // bound as its DataContext.
                    usvm.Model.UserSettingName = newUserSettingWindow.UserSettingName;
                    usvm.Model.Note = newUserSettingWindow.UserSettingNote;

                    usvm.Model.IsAllocated = true;

                    usvm.IsDeletable = true;

                    // Allocated slots use the MarkerBrushKey resource, while RemoveUserSetting
                    // sets ReadOnlyBorderBrushKey for free ones.
                    usvm.CB_Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["MarkerBrushKey"];

                    lock (_autoSaveLock)
                    {
                        saveConfiguration();
                    }
                }
                else
                {
                    // Writes back each snapshot value from above, so the model matches its state
                    // before this call. Live view-model fields reset by the selector fallbacks
                    // stay reset.
                    usvm.Model.UserSettingName = origUserSettingName;
                    usvm.Model.Note = origNote;
                    usvm.Model.DC_Offset = origDCOffset;
                    usvm.Model.DC_Offset_MinLimit = origDCOffsetMin;
                    usvm.Model.DC_Offset_MaxLimit = origDCOffsetMax;
                    usvm.Model.SweepExpansion = origSweepExpansion;
                    usvm.Model.PDAmpGain = origPDAmpGain;
                    usvm.Model.Trigger = origTrigger;
                    usvm.Model.Trigger_MinLimit = origTriggerMin;
                    usvm.Model.Trigger_MaxLimit = origTriggerMax;
                    usvm.Model.RampModeSel = origRampMode;
                    usvm.Model.Calibration.RiseTime = origRiseTime;
                    usvm.Model.Calibration.RiseTime_MinLimit = origRiseTimeMin;
                    usvm.Model.Calibration.RiseTime_MaxLimit = origRiseTimeMax;
                    usvm.Model.Calibration.Amplitude = origAmplitude;
                    usvm.Model.Calibration.Amplitude_MinLimit = origAmplitudeMin;
                    usvm.Model.Calibration.Amplitude_MaxLimit = origAmplitudeMax;
                    usvm.Model.DeviceGeneralSettings.KnobTimeout = origKnobTimeout;
                    usvm.Model.DeviceGeneralSettings.KnobBrightness = origKnobBrightness;
                    usvm.Model.DeviceGeneralSettings.DisableKnobBacklight = origKnobBacklightDisable;
                    usvm.Model.DeviceGeneralSettings.EnableBlanking = origIsBlankSet;
                    usvm.Model.DeviceGeneralSettings.AllowSavingAmplitudeEnabledStatus = origSaveEnableState;
                    usvm.Model.KnobControls.DCOffset_KnobColor_RGB565 = orig_DC_Offset_KnobColor_RGB565;
                    usvm.Model.KnobControls.DCOffset_Sensitivity = orig_DC_Offset_Sensitivity;
                    usvm.Model.KnobControls.SweepExpansion_KnobColor_RGB565 = orig_SweepExpansion_KnobColor_RGB565;
                    usvm.Model.KnobControls.SweepExpansion_Sensitivity = orig_SweepExpansion_Sensitivity;
                    usvm.Model.KnobControls.PDAmpGain_KnobColor_RGB565 = orig_PDAmpGain_KnobColor_RGB565;
                    usvm.Model.KnobControls.PDAmpGain_Sensitivity = orig_PDAmpGain_Sensitivity;
                    usvm.Model.KnobControls.Trigger_KnobColor_RGB565 = orig_Trigger_KnobColor_RGB565;
                    usvm.Model.KnobControls.Trigger_Sensitivity = orig_Trigger_Sensitivity;
                    usvm.Model.KnobControls.RiseTime_KnobColor_RGB565 = orig_RiseTime_KnobColor_RGB565;
                    usvm.Model.KnobControls.RiseTime_Sensitivity = orig_RiseTime_Sensitivity;
                    usvm.Model.KnobControls.Amplitude_KnobColor_RGB565 = orig_Amplitude_KnobColor_RGB565;
                    usvm.Model.KnobControls.Amplitude_Sensitivity = orig_Amplitude_Sensitivity;
                }
            }
            catch (Exception e)
            {
                ErrorHandle(e);
            }
        }

        /// <summary>
        /// Opens the status popup when it exists; with a null StatusListPopup the command does
        /// nothing.
        /// </summary>
        public ICommand ShowMoreStatusListCommand
        {
            get
            {
                return _showMoreStatusListCommand ?? (_showMoreStatusListCommand = new DelegateCommand(() =>
                {
                    if(StatusListPopup!=null)
                        StatusListPopup.IsOpen = true;
                }));
            }
        }

        public ICommand ClearStatusListCommand
        {
            get
            {
                return _clearStatusListCommand ?? (_clearStatusListCommand = new DelegateCommand(() =>
                {
                    try
                    {
                        // The byte 128 is boxed into an object because SetParameterValueToDevice
                        // takes its value by ref as object.
                        object errClear = (byte)128;
                        // The write to the error-request parameter happens first. If it throws,
                        // neither list is cleared and ErrorHandle receives the exception.
                        DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hErrorRequest, _TLDeviceChannel.NO_CHANNEL, ref errClear);
                        StatusList.Clear();
                        IsStatusListEmpty = true;

                        // The popup copy is cleared through a synchronous Dispatcher.Invoke at
                        // Render priority, so both collections are empty by the time the command
                        // returns.
                        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(
                        delegate
                        {
                            StatusList_Popup.Clear();
                            IsStatusListEmpty_Popup = true;
                        }
                        ));
                    }
                    catch (Exception e)
                    {
                        ErrorHandle(e);
                    }
                }));
            }
        }

        public ICommand ExportStatusListCommand
        {
            get
            {
                return _exportStatusListCommand ?? (_exportStatusListCommand = new DelegateCommand(() =>
                {
                    try
                    {
                        // Each entry is prefixed with a newline, so ["A","B"] gives "\nA\nB" with
                        // a leading blank line, and an empty list writes an empty file.
                        string info = string.Empty;
                        foreach (string status in StatusList)
                        {
                            info += "\n" + status;
                        }
                        Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                        {
                            DefaultExt = "csv",
                            AddExtension = true,
                            Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*",
                            FilterIndex = 0,

                        };

                        var ret = saveFileDialog.ShowDialog();
                        // Nothing is written unless the user confirms a file name.
                        if (ret.Value == true)
                        {
                            // The stream from OpenFile is wrapped in a StreamWriter, which writes
                            // UTF-8 by default; disposing the writer also closes the stream.
                            using (StreamWriter file = new StreamWriter(saveFileDialog.OpenFile()))
                            {
                                file.Write(info);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandle(e);
                    }
                }));
            }
        }

        public ICommand RestoreDefaultCommand
        {
            get
            {
                // Delegates to RestoreDefault and sends its exceptions to ErrorHandle, because
                // RestoreDefault has no try block of its own.
                return _restoreDefaultCommand ?? (_restoreDefaultCommand = new DelegateCommand(() =>
                {
                    try
                    {
                        RestoreDefault();
                    }
                    catch (Exception e)
                    {
                        ErrorHandle(e);
                    }
                }));
            }
        }

        /// <summary>
        /// Puts the signal into full range, pauses through wait(20), then asks the device to run
        /// its "restoreDefault" command. The live properties are not reset here.
        /// </summary>
        private void RestoreDefault()
        {
            SetSignalFullRange();

            wait(20);

            CommandObj restoreDefaultCommand = new CommandObj(_sa201b_DeviceDataService._hDevice, "restoreDefault");
            DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, restoreDefaultCommand, _TLDeviceChannel.NO_CHANNEL);
        }

        public ICommand SaveAsStartupSettingCommand
        {
            get
            {
                return _saveAsStartupSettingCommand ?? (_saveAsStartupSettingCommand = new DelegateCommand(() =>
                {
                    try
                    {
                        // Sends the device's "save" command with no parameters. The settings saved
                        // are whatever the device currently holds, not the view-model values.
                        CommandObj saveAsStartupSettingCommand = new CommandObj(_sa201b_DeviceDataService._hDevice, "save");
                        DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, saveAsStartupSettingCommand, _TLDeviceChannel.NO_CHANNEL);
                    }
                    catch (Exception e)
                    {
                        ErrorHandle(e);
                    }

                }));
            }
        }

        public ICommand DeleteDeviceProfileCommand
        {
            get
            {
                // The parameter is expected to be the DeviceProfile_ViewModel of the profile row.
                return _deleteDeviceProfileCommand ?? (_deleteDeviceProfileCommand = new DelegateCommand<object>((param) =>
                {
                    DeleteDeviceProfile(param);
                }));
            }
        }

        /// <summary>
        /// Clears one profile stored on the device. The profile index parameter is written before
        /// "clearProfile" runs, the same index-then-command order that the load and store paths
        /// use. Other parameter types return without any device call.
        /// </summary>
        private void DeleteDeviceProfile(object parameter)
        {
            try
            {
                DeviceProfile_ViewModel dpvm = parameter as DeviceProfile_ViewModel;
                if (dpvm == null)
                    return;

                CommandObj deleteDeviceProfile = new CommandObj(_sa201b_DeviceDataService._hDevice, "clearProfile");
                // ProfileIndex is boxed into an object to match the ref object signature of
                // SetParameterValueToDevice.
                object index = dpvm.ProfileIndex;
                DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hProfileIndex, _TLDeviceChannel.NO_CHANNEL, ref index);

                DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, deleteDeviceProfile, _TLDeviceChannel.NO_CHANNEL);
            }
            catch (Exception e)
            {
                ErrorHandle(e);
            }
        }

        public ICommand LoadDeviceProfileCommand
        {
            get
            {
                return _loadDeviceProfileCommand ?? (_loadDeviceProfileCommand = new DelegateCommand<object>((param) =>
                {
                    LoadDeviceProfile(param);
                }));
            }
        }

        /// <summary>
        /// Loads one profile stored on the device. Like ApplyActiveUserSetting, it first calls
        /// SetSignalFullRange, then writes the index and runs "loadProfile". The resulting values
        /// are not read back in this method.
        /// </summary>
        private void LoadDeviceProfile(object parameter )
        {
            try
            {
                DeviceProfile_ViewModel dpvm = parameter as DeviceProfile_ViewModel;
                if (dpvm == null)
                    return;

                SetSignalFullRange();

                CommandObj loadDeviceProfile = new CommandObj(_sa201b_DeviceDataService._hDevice, "loadProfile");
                object index = dpvm.ProfileIndex;
                DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hProfileIndex, _TLDeviceChannel.NO_CHANNEL, ref index);
                DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, loadDeviceProfile, _TLDeviceChannel.NO_CHANNEL);
            }
            catch (Exception e)
            {
                ErrorHandle(e);
            }
        }


        public ICommand StoreSettingsCommand
        {
            get
            {
                return _storeSettingsCommand ?? (_storeSettingsCommand = new DelegateCommand<object>((param) =>
                {
                    StoreSetting(param);
                }));
            }
        }

        /// <summary>
        /// Stores the device's current settings into one profile slot under a name chosen in
        /// StoreToDeviceWindow. The name is sent as a byte array through the profile-data parameter
        /// before "saveProfile" runs. Cancelling the dialog sends nothing to the device.
        /// </summary>
        private void StoreSetting(object parameter)
        {
            try
            {
                DeviceProfile_ViewModel dpvm = parameter as DeviceProfile_ViewModel;
                if (dpvm == null)
                    return;

                // Same host check as SaveUserSetting: a host window with an empty title stops the
                // store before the dialog opens.
                Process curProcess = null;
                if (!IsStandAlone)
                {
                    curProcess = Process.GetCurrentProcess();
                    if (curProcess.MainWindowTitle.Equals(""))
                        return;
                }

                // Every profile name, the current one included, is passed to the dialog.
                List<string> existingConfigurationName = new List<string>();
                foreach (DeviceProfile_ViewModel profile in _deviceProfileVMs)
                {
                    existingConfigurationName.Add(profile.Profile_Name);
                }

                // ProfileIndex is 1-based against _deviceProfileVMs, so index 1 reads element 0.
                // An index of 0 or one larger than the count throws and reaches ErrorHandle.
                string origConfigName = _deviceProfileVMs[dpvm.ProfileIndex - 1].Profile_Name;
                // The same number is cast to DeviceProfileIndex for the dialog.
                StoreToDeviceWindow storeToDeviceWindow = new StoreToDeviceWindow(SerialNumber, existingConfigurationName, (DeviceProfileIndex)dpvm.ProfileIndex);

                if (IsStandAlone)
                    storeToDeviceWindow.Owner = Application.Current.MainWindow;
                else
                {
                    Interop.WindowInteropHelper helper = new Interop.WindowInteropHelper(storeToDeviceWindow);
                    helper.Owner = curProcess.MainWindowHandle;
                }

                storeToDeviceWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                storeToDeviceWindow.ShowInTaskbar = false;

                var ret = storeToDeviceWindow.ShowDialog();
                if (ret == true)
                {
                    // Raised before the store commands are sent; get_config_names uses the same
                    // flag and waits for other code to clear it.
                    _requesting_profile_data = true;
                    CommandObj saveProfile = new CommandObj(_sa201b_DeviceDataService._hDevice, "saveProfile");
                    object index = dpvm.ProfileIndex;
                    DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hProfileIndex, _TLDeviceChannel.NO_CHANNEL, ref index);

                    // The chosen name is kept in DeviceConfigName as well as written into the
                    // buffer below.
                    DeviceConfigName = storeToDeviceWindow.ConfigurationName;
                  
                    // If the profile-data handle is null, no name is written, but "saveProfile"
                    // still runs with the index set above.
                    if (_hProfileData != null)
                    {
                        // The buffer is _hProfileData.Size1 bytes long. The name goes in as UTF-8
                        // followed by a zero terminator: "Cal-A" fills bytes 0 to 4 and byte 5 is
                        // 0. The name's byte count plus one must not exceed Size1, or the copy
                        // throws and saveProfile is never executed.
                        byte[] profileDataBytes = new byte[_hProfileData.Size1];
                        IntPtr ptrProfileData;
                        if (!string.IsNullOrEmpty(DeviceConfigName))
                        {
                            byte[] nameBytes = Encoding.UTF8.GetBytes(DeviceConfigName);
                            for (int i = 0; i < nameBytes.Length; i++)
                                profileDataBytes[i] = nameBytes[i];

                            profileDataBytes[nameBytes.Length] = 0;
                        }
                        else
                        {
                            // Without a name the first 17 bytes are zero, which needs Size1 of at
                            // least 17.
                            for (int i = 0; i < 16; i++)
                                profileDataBytes[i] = 0;

                            profileDataBytes[16] = 0;
                        }

                        // The array is copied to unmanaged memory because SetArrayDataToDevice
                        // takes a pointer, and the block is freed right after that call returns or throws.
                        ptrProfileData = Marshal.AllocHGlobal(profileDataBytes.Length);
                        try
                        {
                            Marshal.Copy(profileDataBytes, 0, ptrProfileData, profileDataBytes.Length);

                            DeviceService.SetArrayDataToDevice(_sa201b_DeviceDataService._hDevice, _hProfileData, _TLDeviceChannel.NO_CHANNEL, ptrProfileData);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(ptrProfileData);
                        }
                    }

                    // Runs last, after both the index and the name data have been written.
                    DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, saveProfile, _TLDeviceChannel.NO_CHANNEL);
                }
            }
            catch (Exception e)
            {
                ErrorHandle(e);
            }
        }

        /// <summary>
        /// Asks the device for the names of profiles 1 to 5, one at a time. Each round raises
        /// _requesting_profile_data, writes the index, runs "getProfileName", then polls with
        /// wait(20) until other code clears the flag. This method never reads the names or touches
        /// name_list.
        /// </summary>
        private void get_config_names(ref List<string> name_list)
        {
            _requesting_profile_data = true;
            CommandObj getProfileName = new CommandObj(_sa201b_DeviceDataService._hDevice, "getProfileName");
            // The index goes through the shared byteValue field, and that field is left at 5 when
            // the method returns.
            byteValue = 1;
            object index = byteValue;
            DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hProfileIndex, _TLDeviceChannel.NO_CHANNEL, ref index);
            DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, getProfileName, _TLDeviceChannel.NO_CHANNEL);

            // This loop, and the ones that follow, stops only when the flag is cleared outside
            // this method, so a reply must come back before the next index is requested.
            while (_requesting_profile_data)
            {
                wait(20);
            }
           
            // Second round: index 2, with the same steps and the same wait.
            _requesting_profile_data = true;
            byteValue = 2;
            index = byteValue;
            DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hProfileIndex, _TLDeviceChannel.NO_CHANNEL, ref index);
            DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, getProfileName, _TLDeviceChannel.NO_CHANNEL);

            while (_requesting_profile_data)
            {
                wait(20);
            }

            // Third round: index 3.
            _requesting_profile_data = true;
            byteValue = 3;
            index = byteValue;
            DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hProfileIndex, _TLDeviceChannel.NO_CHANNEL, ref index);
            DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, getProfileName, _TLDeviceChannel.NO_CHANNEL);

            while (_requesting_profile_data)
            {
                wait(20);
            }

            // Fourth round: index 4.
            _requesting_profile_data = true;
            byteValue = 4;
            index = byteValue;
            DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hProfileIndex, _TLDeviceChannel.NO_CHANNEL, ref index);
            DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, getProfileName, _TLDeviceChannel.NO_CHANNEL);

            while (_requesting_profile_data)
            {
                wait(20);
            }

            // Fifth and last round: index 5.
            _requesting_profile_data = true;
            byteValue = 5;
            index = byteValue;
            DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hProfileIndex, _TLDeviceChannel.NO_CHANNEL, ref index);
            DeviceService.ExecuteCommand(_sa201b_DeviceDataService._hDevice, getProfileName, _TLDeviceChannel.NO_CHANNEL);

            while (_requesting_profile_data)
            {
                wait(20);
            }
        }

        public ICommand CalibrateCommand
        {
            get
            {
                // Opens CalibrateWindow modally and passes it this view model. Its result is
                // ignored, so any changes it makes have to go through the view model it was given.
                return _calibrateCommand ?? (_calibrateCommand = new DelegateCommand(() =>
                {
                    try
                    {
                        // Same hosting rule as the other dialogs: under a host whose main window
                        // has no title, nothing opens.
                        Process curProcess = null;
                        if (!IsStandAlone)
                        {
                            curProcess = Process.GetCurrentProcess();
                            if (curProcess.MainWindowTitle.Equals(""))
                                return;
                        }

                        CalibrateWindow calibrateWindow = new CalibrateWindow(SerialNumber, this);

                        if (IsStandAlone)
                            calibrateWindow.Owner = Application.Current.MainWindow;
                        else
                        {
                            Interop.WindowInteropHelper helper = new Interop.WindowInteropHelper(calibrateWindow);
                            helper.Owner = curProcess.MainWindowHandle;
                        }

                        calibrateWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        // Unlike the other dialogs here, this window shows in the taskbar and is
                        // centered on the screen.
                        calibrateWindow.ShowInTaskbar = true;

                        calibrateWindow.ShowDialog();
                    }
                    catch (Exception e)
                    {
                        ErrorHandle(e);
                    }
                }));
            }
        }

        public ICommand EnableAmplitudeCommand
        {
            get
            {
                return _enableAmplitudeCommand ?? (_enableAmplitudeCommand = new DelegateCommand(() =>
                {
                    // The new value is the inverse of the backing field _rampEnabled and is
                    // assigned through the RampEnabled property.
                    RampEnabled = !_rampEnabled;
                }));
            }
        }
    }
}
