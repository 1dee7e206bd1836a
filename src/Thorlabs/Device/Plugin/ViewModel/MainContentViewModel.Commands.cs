/*
 * Supplies the commands that the main device view binds to; each is built on first read of its
 * property and cached in a backing field, so the same instance is returned afterwards. Most
 * commands wrap their work in try/catch and pass any exception to ErrorHandle instead of letting
 * it reach the UI. The dialog commands share one pattern: in hosted mode they return early when
 * the host process has no titled main window, otherwise they parent the modal window to the host's
 * native window handle, while standalone mode parents it to the application's main window. The
 * remaining commands move values between this view model, the option objects the settings dialog
 * works on, the device handle in _sa201b_DeviceDataService and XML files, and the DC offset sweep
 * runs on the calling thread until its flag is cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Serialization;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Thorlabs.Device.Plugin.Classes;
using Thorlabs.Device.Plugin.ChildWindows;
using Thorlabs.Device.Plugin.ClassesShared;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.UserControls;
using BriveTix;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable, INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// Static fields are initialized once for the type, before its first use, so
        /// ServiceLocator.Current must already be configured by then or the type fails to
        /// initialize; every instance shares the same aggregator and localization service.
        /// </summary>
        private static Localization.PluginLocalizationService localizationService = Localization.PluginLocalizationService.GetInstance();
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        #endregion Private fields

        #region Command Methods

        /// <summary>
        /// The ?? assignment builds the delegate once per view model, and bound controls pass the
        /// clicked item as the parameter.
        /// </summary>
        public ICommand SelectAmplitudeCommand
        {
            get
            {
                return _selectAmplitudeCommand ?? (_selectAmplitudeCommand =
                  new DelegateCommand<object>(param =>
                  {
                      SelectAmplitudeWaveform(param);
                  }
                    )
                    );
            }
        }

        /// <summary>
        /// Makes the passed amplitude item the current one. Anything that is not an
        /// Amplitude_ViewModel, including null, is ignored. Reselecting the current item only
        /// reasserts IsActive without reapplying anything. Choosing a different item clears
        /// IsActive on the previous one, marks the new one and pushes its waveform index into
        /// RampMode. Exceptions go to ErrorHandle.
        /// </summary>
        private void SelectAmplitudeWaveform(object parameter)
        {
            try
            {
                Amplitude_ViewModel ampVM = parameter as Amplitude_ViewModel;

                if (ampVM == null)
                    return;

                if (_currentAmplitudeVM == ampVM)
                {
                    _currentAmplitudeVM.IsActive = true;
                    return;
                }                
                else if (_currentAmplitudeVM != null)
                {
                    _currentAmplitudeVM.IsActive = false;
                }

                // Example: with item A current, selecting B sets A.IsActive to false and
                // B.IsActive to true, and if B's model has AmplitudeWaveformIndex 2, RampMode
                // becomes 2.
                _currentAmplitudeVM = ampVM;

                _currentAmplitudeVM.IsActive = true;

                ApplySelectedAmplitude();

            }
            catch (Exception ex)
            {
                ErrorHandle(ex);
            }
        }

        /// <summary>
        /// Requires _currentAmplitudeVM to be non-null; in this file it is called only right after
        /// that field has been assigned.
        /// </summary>
        private void ApplySelectedAmplitude()
        {
            this.RampMode = _currentAmplitudeVM.Model.AmplitudeWaveformIndex;
        }

        /// <summary>
        /// Opens the device's COM port, shows COMPortWindow modally with this view model as its
        /// data context, and closes the port once the window returns. In hosted mode a missing main
        /// window title ends the command before the port is touched.
        /// </summary>
        public ICommand COMPortCommand
        {
            get
            {
                return _comPortCommand ?? (_comPortCommand =
                    new DelegateCommand(() =>
                    {
                        try
                        {
                            // Get this current process.
                            Process currentProcess = null;
                            // currentProcess stays null in standalone mode, which is why it is
                            // read only in the non-standalone branches below.
                            if (!IsStandAlone)
                            {
                                currentProcess = Process.GetCurrentProcess();

                                // If there is no main window, just return.
                                if (currentProcess.MainWindowTitle.Equals(""))
                                {
                                    return;
                                }
                            }

                            try
                            {
                                // Open the COMPort.
                                if (!DeviceService.OpenComPort(_sa201b_DeviceDataService._hDevice))
                                {
                                    throw new Exception(
                                        "Failed to open COM Port. The COM Port may be in use by another application");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception here, including the one thrown just above, is
                                // rethrown as a new Exception carrying only its message, which the
                                // outer catch passes to ErrorHandle.
                                throw new Exception(ex.Message);
                            }

                            // Create a new COMPort window.
                            COMPortWindow dialog = new COMPortWindow(SerialNumber, _sa201b_DeviceDataService._hDevice);
                            dialog.DataContext = this;

                            // This is a normal window.
                            if (IsStandAlone)
                            {
                                dialog.Owner = Application.Current.MainWindow;
                            }
                            // Is dialog.
                            else
                            {
                                // Get the window handle.
                                // Set the owner of the new dialog to the parent.
                                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(dialog);
                                // A WPF Window cannot take a Win32 handle as its Owner, so the
                                // interop helper assigns the host's native main window handle as
                                // owner instead.
                                windowInteropHelper.Owner = currentProcess.MainWindowHandle;
                            }

                            // Set the window placement.
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            dialog.ShowInTaskbar = true;

                            // Blocks until the user closes the window; only then does execution go
                            // on to close the port.
                            dialog.ShowDialog();

                            // Close the COMPort.
                            DeviceService.CloseComPort(_sa201b_DeviceDataService._hDevice);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle(ex);
                        }
                    })
                );
            }
        }

        public ICommand AppSettingsCommand
        {
            get
            {
                // Runs appSettings and routes any exception to ErrorHandle.
                return _appSettingsCommand ?? (_appSettingsCommand =
                    new DelegateCommand(() =>
                    {
                        try
                        {
                            appSettings();
                        }
                        catch (Exception ex)
                        {
                            ErrorHandle(ex);
                        }
                    })
                );
            }
        }

        /// <summary>
        /// Shows the three-page settings dialog. Before showing it, the current values are copied
        /// into App_General_Settings, Device_General_Settings and Knob_Controls. Only when the
        /// dialog returns true are the values held in those objects copied back, the auto-save
        /// timer reset and the configuration saved. On any other result this view model's own
        /// values stay as they were, and the next call overwrites whatever the option objects held.
        /// </summary>
        public void appSettings()
        {
            // Get this current process.
            Process currentProcess = null;
            // In hosted mode the method ends silently when the host has no titled main window,
            // before any option object is touched.
            if (!IsStandAlone)
            {
                currentProcess = Process.GetCurrentProcess();

                // If there is no main window, just return.
                if (currentProcess.MainWindowTitle.Equals(""))
                {
                    return;
                }
            }

            #region General Settings
            // Create the general settings option.
            AppGeneralSettingsOption generalOption = new AppGeneralSettingsOption()
            {
                DataContext = this,
            };
            // Setup general settings
            Option_Model generalConfig = new Option_Model()
            {
                DisplayName = "Application Settings",
                // Setup the model, which was assigned to its DataContext
                View = generalOption,
            };
            // The application values come from the _app_general_settings field, while the device
            // and knob values below come from this view model's properties.
            this.App_General_Settings.AutoSaveUserSettings = this._app_general_settings.AutoSaveUserSettings;
            this.App_General_Settings.AutoSaveTimeInterval = this._app_general_settings.AutoSaveTimeInterval;
            #endregion

            #region Device Settings
            // Create the device settings option.
            DeviceGeneralSettingsOption generalDevOption = new DeviceGeneralSettingsOption()
            {
                DataContext = this,
            };
            // Setup device settings
            Option_Model generalDevConfig = new Option_Model()
            {
                DisplayName = "Device General",
                // Setup the model, which was assigned to its DataContext
                View = generalDevOption,
            };

            this.Device_General_Settings.KnobTimeout = this.KnobTimeout;
            this.Device_General_Settings.KnobBrightness = this.KnobBrightness;
            // Device flags are stored as bytes, and any nonzero byte shows as true; for example
            // KnobBacklightDisable 2 becomes DisableKnobBacklight true and is written back as 1 if
            // the dialog is accepted.
            this.Device_General_Settings.DisableKnobBacklight = this.KnobBacklightDisable != 0;
            this.Device_General_Settings.EnableBlanking = this.IsBlankSet != 0;
            this.Device_General_Settings.AllowSavingAmplitudeEnabledStatus = this.SaveEnableState != 0;
            #endregion

            #region Knob Controls
            // Create the knob controls option.
            KnobControlsOption knobControlOption = new KnobControlsOption()
            {
                DataContext = this,
            };
            // Setup knob control settings
            Option_Model knobControlsConfig = new Option_Model()
            {
                DisplayName = "Knob Controls",
                // Setup the model, which was assigned to its DataContext
                View = knobControlOption,
            };
            // Each of the six knobs passes its colour in RGB565 form together with its
            // sensitivity.
            this.Knob_Controls.DCOffset_KnobColor_RGB565 = this.DCOffsetColor_RGB565;
            this.Knob_Controls.DCOffset_Sensitivity = this.DCOffset_Sensitivity;

            this.Knob_Controls.SweepExpansion_KnobColor_RGB565 = this.SweepExpansionColor_RGB565;
            this.Knob_Controls.SweepExpansion_Sensitivity = this.SweepExpansion_Sensitivity;

            this.Knob_Controls.PDAmpGain_KnobColor_RGB565 = this.PDAmpGainColor_RGB565;
            this.Knob_Controls.PDAmpGain_Sensitivity = this.PDAmpGain_Sensitivity;

            this.Knob_Controls.Trigger_KnobColor_RGB565 = this.TriggerColor_RGB565;
            this.Knob_Controls.Trigger_Sensitivity = this.Trigger_Sensitivity;

            this.Knob_Controls.RiseTime_KnobColor_RGB565 = this.RiseTimeColor_RGB565;
            this.Knob_Controls.RiseTime_Sensitivity = this.RiseTime_Sensitivity;

            this.Knob_Controls.Amplitude_KnobColor_RGB565 = this.AmplitudeColor_RGB565;
            this.Knob_Controls.Amplitude_Sensitivity = this.Amplitude_Sensitivity;
            #endregion

            //Create a window
            AppSettingsWindow dialog = new AppSettingsWindow(this.SerialNumber);
            dialog.DataContext = this;

            // This is a normal window.
            if (IsStandAlone)
            {
                dialog.Owner = Application.Current.MainWindow;
            }
            // Is dialog.
            else
            {
                // Get the window handle.
                // Set the owner of the new dialog to the parent.
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(dialog);
                windowInteropHelper.Owner = currentProcess.MainWindowHandle;
            }

            // Set the window placement.
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialog.ShowInTaskbar = true;

            // Add all options to the config windows
            dialog.Options.Add(generalConfig);
            dialog.Options.Add(generalDevConfig);
            dialog.Options.Add(knobControlsConfig);

            bool? result = dialog.ShowDialog();
            // Only an explicit true result applies the edits; false or null leaves this view model
            // unchanged.
            if (result == true)
            {
                //Setup general settings
                this._app_general_settings.AutoSaveUserSettings = this.App_General_Settings.AutoSaveUserSettings;
                this._app_general_settings.AutoSaveTimeInterval = this.App_General_Settings.AutoSaveTimeInterval;

                this.KnobTimeout = this.Device_General_Settings.KnobTimeout;
                this.KnobBrightness = this.Device_General_Settings.KnobBrightness;
                // The booleans go back into the byte fields as exactly 1 or 0.
                this.KnobBacklightDisable = this.Device_General_Settings.DisableKnobBacklight ? (byte)1 : (byte)0;
                this.IsBlankSet = this.Device_General_Settings.EnableBlanking ? (byte)1 : (byte)0;
                this.SaveEnableState = this.Device_General_Settings.AllowSavingAmplitudeEnabledStatus ? (byte)1 : (byte)0;

                //Setup knobcontrol settings
                this.DCOffsetColor_RGB565 = this.Knob_Controls.DCOffset_KnobColor_RGB565;
                // For DC offset, trigger, rise time and amplitude, the RGB565 value is stored and
                // both brushes are rebuilt from the Knob_Controls colour: a solid brush and a
                // second one made by CreateFromColor with factor 0.6.
                this.DCOffset_Knob_SolidColorBrush = new SolidColorBrush(this.Knob_Controls.DCOffset_KnobColor);
                this.DCOffset_Knob_SolidColorBrush_Lighter = CreateFromColor(this.Knob_Controls.DCOffset_KnobColor, 0.6);
                this.DCOffset_Sensitivity = this.Knob_Controls.DCOffset_Sensitivity;

                this.SweepExpansionColor_RGB565 = this.Knob_Controls.SweepExpansion_KnobColor_RGB565;
                this.SweepExpansion_Sensitivity = this.Knob_Controls.SweepExpansion_Sensitivity;

                this.PDAmpGainColor_RGB565 = this.Knob_Controls.PDAmpGain_KnobColor_RGB565;
                this.PDAmpGain_Sensitivity = this.Knob_Controls.PDAmpGain_Sensitivity;

                this.TriggerColor_RGB565 = this.Knob_Controls.Trigger_KnobColor_RGB565;
                this.Trigger_Knob_SolidColorBrush = new SolidColorBrush(this.Knob_Controls.Trigger_KnobColor);
                this.Trigger_Knob_SolidColorBrush_Lighter = CreateFromColor(this.Knob_Controls.Trigger_KnobColor, 0.6);
                this.Trigger_Sensitivity = this.Knob_Controls.Trigger_Sensitivity;

                this.RiseTimeColor_RGB565 = this.Knob_Controls.RiseTime_KnobColor_RGB565;
                this.RiseTime_Knob_SolidColorBrush = new SolidColorBrush(this.Knob_Controls.RiseTime_KnobColor);
                this.RiseTime_Knob_SolidColorBrush_Lighter = CreateFromColor(this.Knob_Controls.RiseTime_KnobColor, 0.6);
                this.RiseTime_Sensitivity = this.Knob_Controls.RiseTime_Sensitivity;

                this.AmplitudeColor_RGB565 = this.Knob_Controls.Amplitude_KnobColor_RGB565;
                this.Amplitude_Knob_SolidColorBrush = new SolidColorBrush(this.Knob_Controls.Amplitude_KnobColor);
                this.Amplitude_Knob_SolidColorBrush_Lighter = CreateFromColor(this.Knob_Controls.Amplitude_KnobColor, 0.6);
                this.Amplitude_Sensitivity = this.Knob_Controls.Amplitude_Sensitivity;

                //Setup Timer For Auto Save
                setTimer(this._app_general_settings.AutoSaveUserSettings);

                //Save configuration
                lock (_autoSaveLock)
                {
                    saveConfiguration();
                }
            }
        }


        /// <summary>
        /// Lets the user pick a folder and writes the device's parameter and command definition XML
        /// there. Before the browser opens, a configured ExportConfigPath that does not exist is
        /// created so the browser can start in it; if the user then cancels, the folders listed for
        /// creation are removed again.
        /// </summary>
        public ICommand ExportReportsAndCmdsCommand
        {
            get
            {
                return _exportReportsAndCmdsCommand ?? (_exportReportsAndCmdsCommand =
                  new DelegateCommand(() =>
                  {
                      try
                      {
                          bool createFlag = false;
                          List<string> path2CreateList = new List<string>();
                          string existPath = string.Empty;

                          if (!String.IsNullOrEmpty(this.ExportConfigPath))
                          {
                              //check if the file path exist:
                              existPath = this.ExportConfigPath;

                              // A single trailing backslash is dropped so the walk below starts at
                              // the folder itself: C:\Data\Out\ becomes C:\Data\Out.
                              existPath = (existPath.Length == existPath.LastIndexOf("\\") + 1) ? existPath.Substring(0, existPath.LastIndexOf("\\")) : existPath;
                              // Walks up one level at a time until an existing folder is found or
                              // no backslash is left, listing the missing ones from deepest to
                              // shallowest.
                              while (!Directory.Exists(existPath) && existPath.Contains("\\"))
                              {
                                  // Example: for ExportConfigPath C:\Data\Out\Sub where only
                                  // C:\Data exists, the list gets C:\Data\Out\Sub and then
                                  // C:\Data\Out, the walk stops at C:\Data, and createFlag is set.
                                  path2CreateList.Add(existPath);
                                  int lastIndexPath = existPath.LastIndexOf("\\");
                                  existPath = existPath.Substring(0, lastIndexPath);
                                  createFlag = true;
                              }

                              // A path with no existing folder on it, e.g. on a drive that is gone,
                              // is neither created nor removed; the browser opens without it.
                              if (!Directory.Exists(existPath))
                                  path2CreateList.Clear();
                              else if (createFlag)
                                  System.IO.Directory.CreateDirectory(this.ExportConfigPath);
                          }

                          // Create the FolderBrowserDialog.
                          System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                          // With no New Folder button, the browser itself creates no folders, so
                          // the only folders this command adds are the listed ones.
                          dlg.ShowNewFolderButton = false;
                          if (!String.IsNullOrEmpty(this.ExportConfigPath))
                          {
                              dlg.SelectedPath = this.ExportConfigPath;
                          }

                          System.Windows.Forms.DialogResult result = FolderBrowserLauncher.ShowFolderBrowser(dlg, null);
                          // Only DialogResult.OK leads to an export; any other result goes to the
                          // cleanup branch.
                          if (result == System.Windows.Forms.DialogResult.OK)
                          {
                              // The chosen folder is written to the field, so the ExportConfigPath
                              // setter does not run; the file path below then reads it through the
                              // property.
                              this._exportConfigPath = dlg.SelectedPath;
                              // The file name carries the device's configuration version; for
                              // example, version 3 in folder D:\Exp gives
                              // D:\Exp\SA201B_Param_Cmd_Definition_3.xml.
                              string filePath = this.ExportConfigPath + @"\SA201B_Param_Cmd_Definition_" + this._sa201b_DeviceDataService._hDevice.ConfigurationVer + ".xml";
                              DeviceService.ExportConfigurationToFile(this._sa201b_DeviceDataService._hDevice, filePath);
                          }
                          else
                          {
                              //cancel and remove empty path
                              if (path2CreateList.Count > 0)
                              {
                                  // The listed order, deepest first, matters because
                                  // Directory.Delete without recursion removes only empty folders,
                                  // and each parent is empty only after its child is gone.
                                  foreach (string path in path2CreateList)
                                  {
                                      System.IO.Directory.Delete(path);
                                  }
                              }
                          }

                      }
                      catch (Exception ex)
                      {
                          ErrorHandle(ex);
                      }
                  }
                    )
                    );
            }
        }

        public ICommand ExportDeviceProfileCommand
        {
            get
            {
                return _exportDeviceProfileCommand ?? (_exportDeviceProfileCommand =
                  new DelegateCommand(() =>
                  {
                      return;
                  }
                    )
                    );
            }
        }

        public ICommand ImportDeviceProfileCommand
        {
            get
            {
                return _importDeviceProfileCommand ?? (_importDeviceProfileCommand =
                  new DelegateCommand(() =>
                  {
                      return;
                  }
                    )
                    );
            }
        }

        /// <summary>
        /// Loads user settings from an XML file the user picks, deserializes it into
        /// SA201B_Configuration and rebuilds _userSettingVMs from its UserSettings list; a
        /// cancelled dialog changes nothing.
        /// </summary>
        public ICommand ImportUserSettingsCommand
        {
            get
            {
                return _importUserSettingsCommand ?? (_importUserSettingsCommand =
                  new DelegateCommand(() =>
                  {
                      try
                      {
                          Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                          ofd.Title = "Load SA201B User Settings";
                          ofd.InitialDirectory = this._appDataDirBase;
                          ofd.DefaultExt = "xml";
                          ofd.Filter = "SA201B Configuration fiile (.xml)|*.xml";
                          ofd.Multiselect = false;

                          Nullable<bool> rs = ofd.ShowDialog();
                          if (rs == true)
                          {
                              //safe file opening:
                              bool safe = true;
                              if (!String.IsNullOrEmpty(ofd.FileName))
                              {
                                  // Encoding to ASCII turns every non-ASCII character into '?', so
                                  // any such character in the path, for example an accented
                                  // letter, makes the two strings differ and the file is refused.
                                  string encoded_str = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(ofd.FileName));
                                  safe = ofd.FileName.Equals(encoded_str);
                              }
                              if (!safe)
                              {
                                  throw new Exception("Loading user settings failed: The file path '" + ofd.FileName + "' contains invalid characters");
                              }

                              //Deserializing file input.
                              FileStream fileStream = null;
                              XmlSerializer serializer = new XmlSerializer(typeof(SA201B_Configuration));

                              //Open file stream for deserializing:
                              fileStream = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read);

                              // Call Deserialize method to load the user settings configuration.
                              try
                              {
                                  // DTD processing is prohibited and no resolver is set, so the
                                  // reader does not fetch DTDs or external entities; a document
                                  // containing a DTD makes the reader throw, which lands in the
                                  // catch below.
                                  System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
                                  SA201B_Configuration loadedConfiguration = (SA201B_Configuration)serializer.Deserialize(System.Xml.XmlReader.Create(fileStream, readerSettings));

                                  //Close fileStream
                                  fileStream.Close();

                                  // The list is cleared only after deserialization has succeeded,
                                  // so a file that fails to parse leaves the current settings in
                                  // place.
                                  this._userSettingVMs.Clear();
                                  // index always equals the position of the item just added, so
                                  // the loop can read back its view model.
                                  int index = 0;

                                  foreach (UserSetting_Model userSetting in loadedConfiguration.UserSettings)
                                  {
                                      this._userSettingVMs.Add(new UserSetting_ViewModel(userSetting));
                                      // Allocated slots get the MarkerBrushKey brush; unallocated
                                      // ones get ReadOnlyBorderBrushKey and have their loaded name
                                      // replaced on the model itself. Both resources must be
                                      // SolidColorBrush instances, or the cast throws into the
                                      // catch below.
                                      if (this._userSettingVMs[index].Model.IsAllocated)
                                      {
                                          this._userSettingVMs[index].CB_Foreground = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                                      }
                                      else
                                      {
                                          this._userSettingVMs[index].CB_Foreground = (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
                                          this._userSettingVMs[index].Model.UserSettingName = "(Empty)";
                                      }
                                      index++;
                                  }
                              }
                              catch (Exception ex)
                              { //Close file stream to be safe.
                                  // The stream is closed here too, in case the failure came before
                                  // the close above; the error is rewrapped with a prefix and
                                  // reported by the outer ErrorHandle call.
                                  fileStream.Close();
                                  throw new Exception("Deserializing the loaded application configuration file failed: " + ex.Message);
                              }
                          }
                      }
                      catch (Exception ex)
                      {
                          ErrorHandle(ex);
                      }
                  }
                    )
                    );
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                // Shows HelpWindow modally with this view model as data context, parented like the
                // other dialogs; nothing is read back after it closes.
                return _helpCommand ?? (_helpCommand =
                  new DelegateCommand(() =>
                  {
                      try
                      {
                          // Get this current process.
                          Process currentProcess = null;
                          if (!IsStandAlone)
                          {
                              currentProcess = Process.GetCurrentProcess();

                              // If there is no main window, just return.
                              if (currentProcess.MainWindowTitle.Equals(""))
                              {
                                  return;
                              }
                          }
                          // Create a new Help window.
                          HelpWindow dialog = new HelpWindow()
                          {
                              DataContext = this,
                          };

                          // This is a normal window.
                          if (IsStandAlone)
                          {
                              dialog.Owner = Application.Current.MainWindow;
                          }
                          // Is dialog.
                          else
                          {
                              // Get the window handle.
                              // Set the owner of the new dialog to the parent.
                              WindowInteropHelper windowInteropHelper = new WindowInteropHelper(dialog);
                              windowInteropHelper.Owner = currentProcess.MainWindowHandle;
                          }

                          // Set the window placement.
                          dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                          dialog.ShowInTaskbar = true;

                          dialog.ShowDialog();
                      }
                      catch (Exception ex)
                      {
                          ErrorHandle(ex);
                      }
                  }
                    )
                    );
            }
        }

        public ICommand ViewAppManualCommand
        {
            get
            {
                return _viewAppManualCommand ?? (_viewAppManualCommand =
                  new DelegateCommand(() =>
                  {
                      try
                      {
                          // Path.Combine gets one already-joined string, so the path is just
                          // _documentationDirBase plus a backslash and the file name; any
                          // exception from Process.Start, such as for a missing file, goes to
                          // ErrorHandle.
                          Process.Start(Path.Combine(this._documentationDirBase + "\\SA201B Software Operation Manual.pdf"));
                      }
                      catch (Exception ex)
                      {
                          ErrorHandle(ex);
                      }
                  }
                    )
                    );
            }
        }

        public ICommand ViewHardwareManualCommand
        {
            get
            {
                return _viewHardwareManualCommand ?? (_viewHardwareManualCommand =
                  new DelegateCommand(() =>
                  {
                      try
                      {
                          // Same pattern as the application manual, pointing at the hardware guide
                          // in the same folder.
                          Process.Start(Path.Combine(this._documentationDirBase + "\\Pockels Cell Driver User Guide.pdf"));
                      }
                      catch (Exception ex)
                      {
                          ErrorHandle(ex);
                      }
                  }
                    )
                    );
            }
        }

        public ICommand ToolbarButtonContextMenuCommand
        {
            get
            {
                return _toolbarButtonContextMenuCommand ?? (_toolbarButtonContextMenuCommand =
                  new DelegateCommand<object>(param =>
                  {
                      toolbarButtonContextMenu(param);
                  }
                    )
                    );
            }
        }

        /// <summary>
        /// Opens the clicked button's context menu below it. The parameter must be a Button that
        /// has a ContextMenu, since nothing here checks for null. A context menu does not inherit
        /// DataContext from the button, so it is set to this view model explicitly. PlacementTarget
        /// and Placement are set before IsOpen so the menu opens already positioned.
        /// </summary>
        private void toolbarButtonContextMenu(object parameter)
        {
            (parameter as System.Windows.Controls.Button).ContextMenu.IsEnabled = true;
            (parameter as System.Windows.Controls.Button).ContextMenu.PlacementTarget = (parameter as System.Windows.Controls.Button);
            (parameter as System.Windows.Controls.Button).ContextMenu.DataContext = this;
            (parameter as System.Windows.Controls.Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            (parameter as System.Windows.Controls.Button).ContextMenu.IsOpen = true;
        }

        public int TimeIntervalSet
        {
            get
            { return _timeIntervalSet; }
            set
            {
                if (_timeIntervalSet == value)
                    return;
                SetProperty(ref _timeIntervalSet, value);
            }
        }

        /// <summary>
        /// Milliseconds between successive steps of the DC offset sweep, written by
        /// startUpdateDCOffset after each step.
        /// </summary>
        public double TimeIntervalMeasured
        {
            get
            { return _timeIntervalMeasured; }
            set
            {
                if (_timeIntervalMeasured == value)
                    return;
                SetProperty(ref _timeIntervalMeasured, value);
            }
        }

        /// <summary>
        /// Run flag of the DC offset sweep: startUpdateDCOffset sets it and loops while it stays
        /// true, and stopUpdateDCOffset clears it.
        /// </summary>
        public bool DCOffsetUpdateStarted
        {
            get
            { return _dcOffsetUpdateStarted; }
            set
            {
                if (_dcOffsetUpdateStarted == value)
                    return;
                SetProperty(ref _dcOffsetUpdateStarted, value);
            }
        }

        /// <summary>
        /// Checked on every sweep step; when true, that step also calls SetupLinesAsync.
        /// </summary>
        public bool UpdateGraph
        {
            get
            { return _updateGraph; }
            set
            {
                if (_updateGraph == value)
                    return;
                SetProperty(ref _updateGraph, value);
            }
        }

        public ICommand StartUpdateDCOffsetCommand
        {
            get
            {
                // Starts the DC offset sweep; the command does not return until the sweep ends,
                // and an exception from a device write ends the sweep and goes to ErrorHandle.
                return _startUpdateDCOffsetCommand ?? (_startUpdateDCOffsetCommand =
                  new DelegateCommand(() =>
                  {
                      try
                      {
                          startUpdateDCOffset();
                      }
                      catch (Exception ex)
                      {
                          ErrorHandle(ex);
                      }
                  }
                    )
                    );
            }
        }

        /// <summary>
        /// Steps the device's DC offset from 5% to 75% in 5% steps, over and over, on the calling
        /// thread. The run flag is checked only between full passes, so after stopUpdateDCOffset
        /// the current pass of 15 steps still finishes. UpdateDCOffsetFromSlider is set to true at
        /// the start and is not changed here.
        /// </summary>
        private void startUpdateDCOffset()
        {
            DCOffsetUpdateStarted = true;
            UpdateDCOffsetFromSlider = true;

            while (DCOffsetUpdateStarted)
            {
                var now = DateTime.Now.ToUniversalTime();
                // Timestamps are milliseconds since the Unix epoch in UTC; only their differences
                // are used.
                double lastTS = now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

                //From 5% to 75%
                for (int index = 1; index < 16; index++)
                {
                    // Example: index 3 gives _dcOffset 0.15; with a _dcOffsetScale of 0.01 that
                    // rounds to 15, which is then capped at DCOffsetMax_uint16.
                    _dcOffset = index * 0.05;
                    uint16Value = (ushort)Math.Round(_dcOffset / _dcOffsetScale);
                    // Keep in bounds.
                    uint16Value = (uint16Value > DCOffsetMax_uint16) ? DCOffsetMax_uint16 : uint16Value;
                    // The value is boxed into an object because SetParameterValueToDevice takes it
                    // by ref; it is written to the _hDCOffset parameter with no channel.
                    object parameterValue = uint16Value;
                    DeviceService.SetParameterValueToDevice(this._sa201b_DeviceDataService._hDevice, this._hDCOffset, BriveTix._TLDeviceChannel.NO_CHANNEL, ref parameterValue);

                    if (UpdateGraph)
                    {
                        SetupLinesAsync();
                    }

                    now = DateTime.Now.ToUniversalTime();
                    double newTS = now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

                    // The interval spans this step's device write and optional graph update, plus
                    // the previous step's DoEvents call, except on the first step of a pass, where
                    // the start time is taken at the top of the outer loop.
                    TimeIntervalMeasured = newTS - lastTS;
                    lastTS = newTS;

                    // Called after the interval has been recorded, so its time counts toward the
                    // next step's interval.
                    DoEvents();
                }

            }
        }

        public ICommand StopUpdateDCOffsetCommand
        {
            get
            {
                // Ends the sweep by clearing DCOffsetUpdateStarted; a running sweep notices at the
                // end of its current pass.
                return _stopUpdateDCOffsetCommand ?? (_stopUpdateDCOffsetCommand =
                  new DelegateCommand(() =>
                  {
                      try
                      {
                          stopUpdateDCOffset();
                      }
                      catch (Exception ex)
                      {
                          ErrorHandle(ex);
                      }
                  }
                    )
                    );
            }
        }

        private void stopUpdateDCOffset()
        {
            DCOffsetUpdateStarted = false;
        }

        #endregion Command Methods
    }
}
