/*
 * Runs the connection lifecycle of the SA201B main view model: it sets offline defaults, opens a
 * device and wires it to the UI, keeps per-device user settings in an XML file, and tears
 * everything down. Connect opens the device through the data service and, on success, calls
 * prepUI_AfterOpen, which reads scaling values, fills the UI from device reports, registers
 * removal and HID callbacks and builds the profile rows. The device parameter handles are shared
 * state: the Init methods create a handle only while its field is null, and DisposeHandles
 * disposes and nulls them. Disconnect calls Close, which stops auto-save, unsubscribes callbacks,
 * saves the settings under _autoSaveLock and closes the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

using BriveTix;

using Prism.Commands;

using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.View;
using Thorlabs.Device.Plugin.Classes;

namespace Thorlabs.Device.Plugin.ViewModel
{
	public partial class MainContentViewModel : Prism.Mvvm.BindableBase, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Resets the view model to its closed-device state. It derives the storage folders from
		/// the wrapper paths and creates the auto-save timer without starting it, since setTimer
		/// enables it later. The FirmwareVersion set here is replaced by the device's own version
		/// at the end of prepUI_AfterOpen.
		/// </summary>
		private void prepUI()
		{
			StatusList.Clear();
			StatusList_Popup.Clear();

			_softwareTargetDirBase = BriveTix.DotNetWrapper.InstallationPath;
			_appDataDirBase = BriveTix.DotNetWrapper.ApplicationDataDirectory + @"\Thorlabs\TL_Devices\SA201B";
			_userDataDirBase = BriveTix.DotNetWrapper.UserDataDirectory + @"\Thorlabs\TL_Devices\SA201B";
			_documentationDirBase = BriveTix.DotNetWrapper.InstallationPath + @"\SA201B\Documentation";
			_exportConfigPath = _userDataDirBase;

			FirmwareVersion = "1.2";
			SoftwareVersion = "1.3";

			//Auto-Save
			autoSaveTimer = new System.Timers.Timer();

			AllowCalibrationFeature = false;

			//Amplitude Icons
			AmplitudeVMs.Clear();

			// Two waveform entries are built, with index 0 for triangle and 1 for sawtooth, so
			// AmplitudeWaveformChoices becomes 2.
			DrawingImage tri = Application.Current.FindResource("TriangleSignal_OutlineDrawingImage") as DrawingImage;
			Amplitude_ViewModel tri_vm = new Amplitude_ViewModel(new Amplitude_Model { AmplitudeWaveformIndex = 0, IconDrawingImage = tri, Info = "Triangle" });
			AmplitudeVMs.Add(tri_vm);

			DrawingImage saw = Application.Current.FindResource("SawtoothSignal_OutlineDrawingImage") as DrawingImage;
			Amplitude_ViewModel saw_vm = new Amplitude_ViewModel(new Amplitude_Model { AmplitudeWaveformIndex = 1, IconDrawingImage = saw, Info = "Sawtooth" });
			AmplitudeVMs.Add(saw_vm);

			AmplitudeWaveformChoices = AmplitudeVMs.Count;

			//Prep for the General Settings Tab in the Device Setting Tab
			App_General_Settings = new AppGeneralSettings();
			Device_General_Settings = new DeviceGeneralSettings();
			Knob_Controls = new KnobControls();

			// When IsDeviceOpen is false, the Init methods write offline defaults instead of
			// creating device handles.
			init(IsDeviceOpen);
		}

		#region Init UI after Open
		/// <summary>
		/// Wires an opened device into the UI. Connect calls it after IsDeviceOpen is set, so init
		/// here creates handles. The order matters: handles come first, then report values, then
		/// the profile rows, then get_active_profile, which indexes those rows. Any exception skips
		/// the remaining steps and is logged as a fatal error.
		/// </summary>
		public void prepUI_AfterOpen()
		{
			try
			{
				// Each scaling factor is read once per handle lifetime, because the handle stays
				// non-null until DisposeHandles. The current float is boxed as the ref argument
				// and the returned object is converted back.
				if (_hDCOffsetScale == null)
				{
					_hDCOffsetScale = new ParameterObj(_sa201b_DeviceDataService._hDevice, "DCOffsetScaling");
					object param_obj = _dcOffsetScale;
					DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffsetScale, _TLDeviceChannel.NO_CHANNEL, ref param_obj);
					_dcOffsetScale = Convert.ToSingle(param_obj);
				}
				if (_hAmplitudeScale == null)
				{
					_hAmplitudeScale = new ParameterObj(_sa201b_DeviceDataService._hDevice, "AmplitudeScaling");
					object param_obj = _amplitudeScale;
					DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitudeScale, _TLDeviceChannel.NO_CHANNEL, ref param_obj);
					_amplitudeScale = Convert.ToSingle(param_obj);
				}

				init(IsDeviceOpen);

				getParameters();

				// Handles only Device_Removal. It rescans every plugin module and device (both
				// 1-based) for one whose serial number matches this view model's. IsDeviceOperable
				// is cleared when no match is found or when counting modules or devices fails. A
				// failure while querying a single module or device is swallowed, so the scan goes
				// on.
				DeviceChange_Notification = (notification_param) =>
							{
								_NotificationParam param_ = (_NotificationParam)Marshal.PtrToStructure(notification_param, typeof(_NotificationParam));

								if (param_._device_change_notification == _DeviceChangeNotification.Device_Removal)
								{
									bool is_device_present = false;
									int num_module = 0;
									int num_dev = 0;

									try
									{
										num_module = Plugin.SA201B_DevicePluginEntry._deviceManager.NumAvailablePluginModules();
										ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), String.Empty);
									}
									catch
									{
										IsDeviceOperable = false;
									}

									for (int i = 1; i <= num_module; i++)
									{
										PluginModule plugin_module = null;
										string vendor_id = null, product_id = null;

										try
										{
											var plugin_module_handle = Plugin.SA201B_DevicePluginEntry._deviceManager.GetPluginModule(i);
											ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), String.Empty);

											plugin_module = new PluginModule(plugin_module_handle);

											vendor_id = plugin_module.ModuleVendorID;
											product_id = plugin_module.ModuleProductID;
										}
										catch { }

										// Only modules whose ID strings match these values are
										// searched. A module whose IDs could not be read keeps
										// null IDs and is skipped.
										if (vendor_id != null && product_id != null && vendor_id.Equals("0x1313") && product_id.Equals("0x100A"))
										{
											try
											{
												num_dev = plugin_module.NumDevices();
												ErrorHandler.ThrowException(plugin_module.ModuleHandleRef, String.Empty);
											}
											catch
											{
												IsDeviceOperable = false;
											}

											for (int ii = 1; ii <= num_dev; ii++)
											{
												try
												{
													var device_handle_ptr = plugin_module.GetDevice(ii);
													ErrorHandler.ThrowException(plugin_module.ModuleHandleRef, String.Empty);

													var device = new TL_Device(device_handle_ptr);
													ErrorHandler.ThrowException(device.DeviceHandleRef, String.Empty);

													if (device.SerialNumber.Equals(_sa201b_DeviceDataService.SerialNO))
													{
														is_device_present = true;
													}
												}
												catch { }
											}
										}
									}

									if (!is_device_present)
									{
										IsDeviceOperable = false;
									}
								}
							};

				// The delegate is stored in a field rather than a local, so it stays reachable as
				// long as the view model.
				Plugin.SA201B_DevicePluginEntry._deviceManager.RegisterDeviceChangeNotification(DeviceChange_Notification, ref device_change_notification_handler_id);

				// Each handled report id goes to its parser: 128 setting, 129 min-max scaling, 144
				// front panel, 160 profile, 1 core info, 2 extra info, 96 state, 176 error. Other
				// ids are ignored. BeginInvoke queues the work on the UI thread without blocking
				// the caller, and parser exceptions go to ErrorHandle.
				HID_Callback = (report_id) =>
				{
					Application.Current.Dispatcher.BeginInvoke((Action)(() =>
					{
						try
						{
							if (report_id == 128)
							{
								GetSettingReport();
							}
							else if (report_id == 129)
							{
								GetMinMaxScalingSettingReport();
							}
							else if (report_id == 144)
							{
								GetFrontPanelSettingReport();
							}
							else if (report_id == 160)
							{
								GetProfileReport();
							}
							else if (report_id == 1)
							{
								GetCoreInfoReport();
							}
							else if (report_id == 2)
							{
								GetExtraInfoReport();
							}
							else if (report_id == 96)
							{
								GetStateReport();
							}
							else if (report_id == 176)
							{
								GetErrorReport();
							}
						}
						catch (Exception e)
						{
							ErrorHandle(e);
						}
					}));
				};


				//register for HID input report
				if (_sa201b_DeviceDataService._hid_event_handler_id == 0) // To avoid running it twice on opened device
				{

					// A failed subscription surfaces through ThrowException and lands in the outer
					// catch. Close resets the id to 0, so a later open subscribes again.
					DeviceService.SubscribeToHIDEvent(_sa201b_DeviceDataService._hDevice, HID_Callback, ref _sa201b_DeviceDataService._hid_event_handler_id);
					ErrorHandler.ThrowException(_sa201b_DeviceDataService._hDevice.DeviceHandleRef, String.Empty);
				}

				//Create DeviceProfile_ViewModels
				List<string> cfg_list = new List<string>() { "(Empty)", "(Empty)", "(Empty)", "(Empty)", "(Empty)" };

				// Five rows are always built with ProfileIndex 1 to 5, so slot N in
				// get_active_profile maps to _deviceProfileVMs[N - 1]. IsAllocated is read right
				// after construction, before get_config_names runs.
				_deviceProfileVMs.Clear();
				byte idx = 1;
				foreach (string item in cfg_list)
				{
					DeviceProfile_ViewModel vm = new DeviceProfile_ViewModel
					{
						Profile_Name = item,
					};

					if (vm.IsAllocated)
					{
						vm.CB_Foreground = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
					}
					else
					{
						vm.CB_Foreground = (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
					}

					vm.ProfileIndex = idx;
					_deviceProfileVMs.Add(vm);
					idx++;
				}

				//Get config names
				get_config_names(ref cfg_list);

				//Align Profile table
				get_active_profile();

				//Align Amplitude settings
				set_amplitude(RampEnabled);

				//Get firmware version
				FirmwareVersion = _sa201b_DeviceDataService._hDevice.DeviceVersion;
			}
			catch (Exception e)
			{
				// The same timestamped line goes to StatusList directly and to StatusList_Popup
				// through a synchronous Render-priority dispatcher call. The hh specifier gives a
				// 12-hour time with no AM/PM marker.
				ErrorHandle(e);
				DateTime dt = DateTime.Now;
				StatusList.Add(dt.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Fatal Error; " + "Failed to create the SA201B ViewModel");
				Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
				{
					StatusList_Popup.Add(dt.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Fatal Error; " + "Failed to create the SA201B ViewModel");
				}));
			}
		}
		#endregion

		/// <summary>
		/// Unsubscribe events when this object is no longer in use.
		/// </summary>
		public void Close() 
		{
			// Stopping the timer first prevents new Elapsed saves during teardown. A save that has
			// already begun still holds _autoSaveLock, and the final save below waits for it.
			autoSaveTimer.Stop();
			autoSaveTimer.Dispose();

			UnregisterDeviceChangeNotification();

			if(IsDeviceOperable)
			{
				// The HID unsubscribe is sent only while the device is operable. Either way the id
				// ends at 0.
				if (_sa201b_DeviceDataService._hid_event_handler_id != 0) // To avoid running it twice
				{
					BriveTix.DeviceService.UnSubscribeToHIDEvent(_sa201b_DeviceDataService._hDevice, _sa201b_DeviceDataService._hid_event_handler_id);
					ErrorHandler.ThrowException(_sa201b_DeviceDataService._hDevice.DeviceHandleRef, String.Empty);
					_sa201b_DeviceDataService._hid_event_handler_id = 0;
				}
			}
			else
			{
				_sa201b_DeviceDataService._hid_event_handler_id = 0;
			}
			
			// Takes the same lock as OnTimedEvent, so this save never overlaps an auto-save.
			lock (_autoSaveLock)
			{
				saveConfiguration();
			}

			DateTime now = DateTime.Now;
			DateTime start_time = now;
			double time_diff = 0;

			if(IsDeviceOperable)
			{
				try
				{
					// Waits at most about 3 seconds for the HID unsubscribe to finish before
					// closing the device. Ticks are 100 ns, so ticks * 100 gives nanoseconds and
					// dividing by 1e9 gives seconds: 30,000,000 ticks = 3.0 s. start_time stays at
					// the loop start, so time_diff is the total time waited.
					while (!BriveTix.DeviceService.IsHIDEventUnsubscribed(_sa201b_DeviceDataService._hDevice) && time_diff < 3)
					{
						now = DateTime.Now;
						time_diff = ((now.Ticks - start_time.Ticks) * 100.0) / 1000000000L;
					}

					BriveTix.DeviceService.CloseDevice(_sa201b_DeviceDataService._hDevice);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Initialize the view model
		/// </summary>
		/// <param name="is_Device_Open"></param>
		private void init(bool is_Device_Open)
		{
			// Calls each report initializer in a fixed order. Each one creates its handles when
			// the device is open and writes defaults when it is closed, as InitCoreInfoReport
			// shows.
			InitProfileReport(is_Device_Open);
			InitMinMaxScalingSettingReport(is_Device_Open);
			InitFrontPanelSettingReport(is_Device_Open);
			InitSettingReport(is_Device_Open);
			InitStateReport(is_Device_Open);
			InitCoreInfoReport(is_Device_Open);
			InitExtraInfoReport(is_Device_Open);
			InitErrorReport(is_Device_Open);
		}

		/// <summary>
		/// Finds the active configuration slot and builds LoadUserSettingText. The name buffer is
		/// Size1 bytes of unmanaged memory, freed in finally even if the read throws, then decoded
		/// as UTF-8.
		/// </summary>
		private void get_active_profile()
		{
			if(_hActiveCfgName != null)
			{
				byte[] value = new byte[_hActiveCfgName.Size1];
				IntPtr p_value = Marshal.AllocHGlobal(value.Length);
				try
				{
					DeviceService.GetArrayDataFromDevice(_sa201b_DeviceDataService._hDevice, _hActiveCfgName, _TLDeviceChannel.NO_CHANNEL, p_value);
					Marshal.Copy(p_value, value, 0, value.Length);
				}
				finally
				{
					Marshal.FreeHGlobal(p_value);
				}
				_cfgName = Encoding.UTF8.GetString(value, 0, value.Length);

				// The device will return a name followed by '\0' and some random characters. It causes issue to extract only the 
				// name. Therefore, we need to return from _cfgName from the beginning until the first '\0'.
				_cfgName = _cfgName.Split(new[] { '\0' }, 2)[0];
				// The name is kept only if File.ReadAllText can read a file at that path; any
				// exception empties it. When _hActiveCfgName is null this block is skipped and
				// _cfgName keeps its previous value.
				try
				{
					File.ReadAllText(_cfgName, Encoding.UTF7);
				}
				catch (Exception)
				{
					_cfgName = string.Empty;
				}
			}

			// A slot from 1 to the row count marks that row active and takes its name. Slot 0, or
			// a slot past the last row, keeps the name read from the device.
			object slot_index = DeviceConfigSlotIndex;
			DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hActiveCfg, _TLDeviceChannel.NO_CHANNEL, ref slot_index);
			DeviceConfigSlotIndex = Convert.ToByte(slot_index);
			DeviceConfigName = _cfgName;

			if (DeviceConfigSlotIndex != 0 && _deviceProfileVMs.Count >= DeviceConfigSlotIndex)
			{
				_deviceProfileVMs[DeviceConfigSlotIndex - 1].IsActive = true;

				DeviceConfigName = _deviceProfileVMs[DeviceConfigSlotIndex - 1].Profile_Name;
			}

			string profile_load_message = "";

			if (string.IsNullOrEmpty(DeviceConfigName))
			{
				profile_load_message = " (Device Profile " + DeviceConfigSlotIndex.ToString() + ")";
			}
			else
			{
				profile_load_message = " (Device Profile " + DeviceConfigSlotIndex.ToString() + ": " + DeviceConfigName + ")";
			}

			// For example, slot 0 gives " (Device Profile: Startup)", slot 2 named A gives "
			// (Device Profile 2: A)", and slot 2 with an empty name gives " (Device Profile 2)".
			LoadUserSettingText = (DeviceConfigSlotIndex == 0) ? " (Device Profile: Startup)" : profile_load_message;
		}

		/// <summary>
		/// Pack parameter/array firmware requests into list
		/// </summary>
		/// <param name="is_Device_Open"></param>
		public void create_param_array_list(bool is_Device_Open)
		{
			if (is_Device_Open)
			{
				if (_hErrorRequest == null) { _hErrorRequest = new ParameterObj(_sa201b_DeviceDataService._hDevice, "request"); }
			}
		}

		/// <summary>
		/// Update UI from current device data
		/// </summary>
		public void getParameters()
		{
			GetMinMaxScalingSettingReport(); //Update min-max controls first
			// The remaining reports are then read through handles from init(true).
			// GetProfileReport is not in this sequence; it runs when HID report 160 arrives.
			GetFrontPanelSettingReport();
			GetSettingReport();
			GetStateReport();
			GetCoreInfoReport();
			GetExtraInfoReport();
			GetErrorReport();
		}

		/// <summary>
		/// Get user settings
		/// </summary>
		private void getUserSettings()
		{
			// Loads <app data>\<serial>\config.xml into _userSettingVMs after clearing it. A
			// missing folder is created and seeded by saveConfiguration, which writes five
			// unallocated defaults because the list is empty at that point.
			_userSettingVMs.Clear();

			string UsrPath = _appDataDirBase + "\\" + SerialNumber;
			AppConfigFilePath = UsrPath + @"\config.xml";
			if (Directory.Exists(UsrPath) == false)
			{
				Directory.CreateDirectory(UsrPath);
				saveConfiguration();
			}

			FileStream fs = null;
			XmlSerializer fileSerializer = new XmlSerializer(typeof(SA201B_Configuration));
			if (File.Exists(AppConfigFilePath))
			{
				fs = new FileStream(AppConfigFilePath, FileMode.Open);

				try
				{
					SA201B_Configuration SA201BDevConfig_Model = (SA201B_Configuration)fileSerializer.Deserialize(fs);
					fs.Close();

					int index = 0;
					// Unallocated entries get the read-only brush, and their name becomes (Empty)
					// in the model itself. A later saveConfiguration therefore writes (Empty) back
					// to the file.
					foreach (UserSetting_Model model in SA201BDevConfig_Model.UserSettings)
					{
						_userSettingVMs.Add(new UserSetting_ViewModel(model));

						if (_userSettingVMs[index].Model.IsAllocated)
						{
							_userSettingVMs[index].CB_Foreground = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
						}
						else
						{
							_userSettingVMs[index].CB_Foreground = (SolidColorBrush)Application.Current.Resources["ReadOnlyBorderBrushKey"];
							_userSettingVMs[index].Model.UserSettingName = "(Empty)";
						}

						index++;
					}
				}
				catch (Exception ex)
				{
					// After any failure the user is told, and the file is deleted and rewritten
					// with five unallocated default settings.
					fs.Close();

					MessageBox.Show("Failed to deserialize the application configuration file.\n\nError: " + ex.Message + "\n\nThis indicates that the content of the configuration file may be broken. An empty configuration file will be created to replace the old one.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					File.Delete(AppConfigFilePath);

					XmlSerializer re_fileSerializer = new XmlSerializer(typeof(SA201B_Configuration));
					TextWriter writer = new StreamWriter(AppConfigFilePath);

					SA201B_Configuration re_SA201BDevConfig_Model = new SA201B_Configuration();
					List<UserSetting_Model> re_SA201Users = new List<UserSetting_Model>();

					for (int k = 0; k < 5; k++)
					{
						UserSetting_Model re_SA201User = new UserSetting_Model()
						{
							UserSettingName = "User Setting " + (k + 1).ToString(),
							IsAllocated = false,
							Calibration = new Model.FabryPerotInterferometerCalibration_Model(),
							DeviceGeneralSettings = new DeviceGeneralSettings(),
							KnobControls = new KnobControls()
						};
						re_SA201Users.Add(re_SA201User);
					}
					re_SA201BDevConfig_Model.UserSettings = re_SA201Users;
					re_fileSerializer.Serialize(writer, re_SA201BDevConfig_Model);
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Save user settings
		/// </summary>
		public void saveConfiguration()
		{
			// Writes to AppConfigFilePath, so getUserSettings must have set that path first. It
			// saves the models of the current rows in order. With no rows, it writes five
			// unallocated defaults named User Setting 1 to User Setting 5. StreamWriter creates or
			// overwrites the file.
			XmlSerializer fileSerializer = new XmlSerializer(typeof(SA201B_Configuration));
			TextWriter writer = new StreamWriter(AppConfigFilePath);

			SA201B_Configuration SA201BDevConfig_Model = new SA201B_Configuration();
			List<UserSetting_Model> users = new List<UserSetting_Model>();

			if (_userSettingVMs.Count != 0)
			{
				foreach (UserSetting_ViewModel vm in _userSettingVMs)
				{
					users.Add(vm.Model);
				}

				SA201BDevConfig_Model.UserSettings = users;
			}
			else
			{
				for (int k = 0; k < 5; k++)
				{
					UserSetting_Model SA201User = new UserSetting_Model()
					{
						UserSettingName = "User Setting " + (k + 1).ToString(),
						IsAllocated = false,
						Calibration = new Model.FabryPerotInterferometerCalibration_Model(),
						DeviceGeneralSettings = new DeviceGeneralSettings(),
						KnobControls = new KnobControls()
					};
					users.Add(SA201User);
				}

				SA201BDevConfig_Model.UserSettings = users;
			}

			fileSerializer.Serialize(writer, SA201BDevConfig_Model);
			writer.Close();
		}

		/// <summary>
		/// Timer control for auto-saving
		/// </summary>
		/// <param name="AutoOn"></param>
		private void setTimer(bool AutoOn)
		{
			if (AutoOn)
			{
				// AutoSaveTimeInterval is in minutes: 5 becomes 5 * 60 * 1000 = 300,000 ms.
				// AutoReset makes the timer fire repeatedly until Enabled is set to false.
				autoSaveTimer.Interval = _app_general_settings.AutoSaveTimeInterval * 60 * 1000; //Units: milliseconds
				autoSaveTimer.Elapsed += OnTimedEvent;
				autoSaveTimer.AutoReset = true;
			}
			else
			{
				autoSaveTimer.Elapsed -= OnTimedEvent;
			}

			autoSaveTimer.Enabled = AutoOn;
		}

		public SolidColorBrush CreateFromColor(Color color, double scale)
		{
			// Each channel is 20% of the input plus scale times 255, with alpha unchanged. For R =
			// 100 and scale 0.5, 0.2 * 100 + 127.5 = 147.5, which the byte cast truncates to 147.
			SolidColorBrush brush = new SolidColorBrush();
			brush.Color = new Color()
			{
				A = color.A,
				R = (byte)(0.2 * color.R + scale * 255),
				G = (byte)(0.2 * color.G + scale * 255),
				B = (byte)(0.2 * color.B + scale * 255)
			};
			return brush;
		}

		public void SetPluginControler(PluginInterfaces.PluginControler controller)
		{
			pluginController = controller;
		}

		private void OnStatusChange(string status)
		{
			StatusString = status;
		}
		private void PollingExecuteEvent(object sender, Shared.PollingService.PollingExecuteEventArgs e)
		{
			// Do nothing for now
		}


		/// <summary>
		/// Does all the work synchronously on the UI dispatcher and returns the TryOpenDevice
		/// result. A negative result means the open failed, and the remaining steps are skipped. On
		/// success, IsDeviceOpen is set before prepUI_AfterOpen, whose init call reads it. The view
		/// model then joins the plugin's connected-device list.
		/// </summary>
		public int Connect(string id)
		{
			int ret = -1;

			//unify using the UI invoker
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				InitViewModel(id);

				ret = _sa201b_DeviceDataService.TryOpenDevice(id);
				if (ret >= 0)
				{
					this.create_param_array_list(true);
					IsDeviceOpen = true;
					this.prepUI_AfterOpen();

					Plugin.SA201B_DevicePluginEntry._connectedDevice.Add(this);
				}
			});

			return ret;
		}

		/// <summary>
		/// Runs Close first, then the data service's close. Handles are disposed here only when the
		/// device is no longer operable. The view model then leaves the connected-device list and,
		/// when standalone, announces the disconnect.
		/// </summary>
		public void Disconnect()
		{
			this.Close();
			_sa201b_DeviceDataService.TryCloseDevice();

			// Dispose Parameters
			if (!IsDeviceOperable)
			{
				DisposeHandles();
			}

			Plugin.SA201B_DevicePluginEntry._connectedDevice.Remove(this);

			if (IsStandAlone)
			{
				BroadcastDeviceDisconnectedMessage();
			}
		}

		private void BroadcastDeviceDisconnectedMessage()
		{
			// Standalone mode publishes a Disconnecting status for this serial number. Otherwise
			// the plugin controller, if one is set, is told the device dropped.
			if (Plugin.SA201B_DevicePlugin.IsStandAlone)
			{
				eventAggregator.GetEvent<Shared.Event.ConnectDeviceEvent>().Publish(new Shared.Event.DeviceStatus(serialNumber, Shared.Event.ConnectState.Disconnecting));
			}
			else
			{
				if (pluginController != null)
				{
					pluginController.DeviceDropped(Shared.ThorlabsProduct.SerialNo);
				}
			}
		}

		public bool IsConnected()
		{
			return _sa201b_DeviceDataService != null && _sa201b_DeviceDataService.IsConnected;
		}

		#region Private Method
		/// <summary>
		/// Auto-save handler; it takes _autoSaveLock so it never writes while Close is saving.
		/// </summary>
		private void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			lock (_autoSaveLock)
			{
				saveConfiguration();
			}
		}

		/// <summary>
		/// Disposes every existing parameter and array handle and nulls its field. Nulling lets the
		/// null-checked creation in the Init methods and prepUI_AfterOpen build fresh handles on
		/// the next open. A repeat call skips handles already released.
		/// </summary>
		private void DisposeHandles()
		{
			if (_hDCOffset_Min != null)
			{
				_hDCOffset_Min.Dispose();
				_hDCOffset_Min = null;
			}

			if (_hDCOffset_Max != null)
			{
				_hDCOffset_Max.Dispose();
				_hDCOffset_Max = null;
			}

			if (_hDCOffset_MinLimit != null)
			{
				_hDCOffset_MinLimit.Dispose();
				_hDCOffset_MinLimit = null;
			}

			if (_hDCOffset_MaxLimit != null)
			{
				_hDCOffset_MaxLimit.Dispose();
				_hDCOffset_MaxLimit = null;
			}

			if (_hSweepExpansion_Min != null)
			{
				_hSweepExpansion_Min.Dispose();
				_hSweepExpansion_Min = null;
			}

			if (_hSweepExpansion_Max != null)
			{
				_hSweepExpansion_Max.Dispose();
				_hSweepExpansion_Max = null;
			}

			if (_hSweepExpansion_MinLimit != null)
			{
				_hSweepExpansion_MinLimit.Dispose();
				_hSweepExpansion_MinLimit = null;
			}

			if (_hSweepExpansion_MaxLimit != null)
			{
				_hSweepExpansion_MaxLimit.Dispose();
				_hSweepExpansion_MaxLimit = null;
			}

			if (_hTrigger_Min != null)
			{
				_hTrigger_Min.Dispose();
				_hTrigger_Min = null;
			}

			if (_hTrigger_Max != null)
			{
				_hTrigger_Max.Dispose();
				_hTrigger_Max = null;
			}

			if (_hTrigger_MinLimit != null)
			{
				_hTrigger_MinLimit.Dispose();
				_hTrigger_MinLimit = null;
			}

			if (_hTrigger_MaxLimit != null)
			{
				_hTrigger_MaxLimit.Dispose();
				_hTrigger_MaxLimit = null;
			}

			if (_hRiseTime_Min != null)
			{
				_hRiseTime_Min.Dispose();
				_hRiseTime_Min = null;
			}

			if (_hRiseTime_Max != null)
			{
				_hRiseTime_Max.Dispose();
				_hRiseTime_Max = null;
			}

			if (_hRiseTime_MinLimit != null)
			{
				_hRiseTime_MinLimit.Dispose();
				_hRiseTime_MinLimit = null;
			}

			if (_hRiseTime_MaxLimit != null)
			{
				_hRiseTime_MaxLimit.Dispose();
				_hRiseTime_MaxLimit = null;
			}

			if (_hAmplitude_Min != null)
			{
				_hAmplitude_Min.Dispose();
				_hAmplitude_Min = null;
			}

			if (_hAmplitude_Max != null)
			{
				_hAmplitude_Max.Dispose();
				_hAmplitude_Max = null;
			}

			if (_hAmplitude_MinLimit != null)
			{
				_hAmplitude_MinLimit.Dispose();
				_hAmplitude_MinLimit = null;
			}

			if (_hAmplitude_MaxLimit != null)
			{
				_hAmplitude_MaxLimit.Dispose();
				_hAmplitude_MaxLimit = null;
			}

			if (_hDCOffsetScale != null)
			{
				_hDCOffsetScale.Dispose();
				_hDCOffsetScale = null;
			}

			if (_hAmplitudeScale != null)
			{
				_hAmplitudeScale.Dispose();
				_hAmplitudeScale = null;
			}

			if (_hKnobTimeout != null)
			{
				_hKnobTimeout.Dispose();
				_hKnobTimeout = null;
			}

			if (_hKnobBrightness != null)
			{
				_hKnobBrightness.Dispose();
				_hKnobBrightness = null;
			}

			if (_hKnobBacklightDisable != null)
			{
				_hKnobBacklightDisable.Dispose();
				_hKnobBacklightDisable = null;
			}

			if (_hDCOffsetClr != null)
			{
				_hDCOffsetClr.Dispose();
				_hDCOffsetClr = null;
			}

			if (_hSweepExpansionClr != null)
			{
				_hSweepExpansionClr.Dispose();
				_hSweepExpansionClr = null;
			}

			if (_hPDAmpGainClr != null)
			{
				_hPDAmpGainClr.Dispose();
				_hPDAmpGainClr = null;
			}

			if (_hTriggerClr != null)
			{
				_hTriggerClr.Dispose();
				_hTriggerClr = null;
			}

			if (_hRiseTimeClr != null)
			{
				_hRiseTimeClr.Dispose();
				_hRiseTimeClr = null;
			}

			if (_hAmplitudeClr != null)
			{
				_hAmplitudeClr.Dispose();
				_hAmplitudeClr = null;
			}

			if (_hDCOffsetSensitivity != null)
			{
				_hDCOffsetSensitivity.Dispose();
				_hDCOffsetSensitivity = null;
			}

			if (_hSweepExpansionSensitivity != null)
			{
				_hSweepExpansionSensitivity.Dispose();
				_hSweepExpansionSensitivity = null;
			}

			if (_hPDAmpGainSensitivity != null)
			{
				_hPDAmpGainSensitivity.Dispose();
				_hPDAmpGainSensitivity = null;
			}

			if (_hTriggerSensitivity != null)
			{
				_hTriggerSensitivity.Dispose();
				_hTriggerSensitivity = null;
			}

			if (_hRiseTimeSensitivity != null)
			{
				_hRiseTimeSensitivity.Dispose();
				_hRiseTimeSensitivity = null;
			}

			if (_hAmplitudeSensitivity != null)
			{
				_hAmplitudeSensitivity.Dispose();
				_hAmplitudeSensitivity = null;
			}

			if (_hDCOffset != null)
			{
				_hDCOffset.Dispose();
				_hDCOffset = null;
			}

			if (_hSweepExpansion != null)
			{
				_hSweepExpansion.Dispose();
				_hSweepExpansion = null;
			}

			if (_hPDAmpGain != null)
			{
				_hPDAmpGain.Dispose();
				_hPDAmpGain = null;
			}

			if (_hTrigger != null)
			{
				_hTrigger.Dispose();
				_hTrigger = null;
			}

			if (_hRiseTime != null)
			{
				_hRiseTime.Dispose();
				_hRiseTime = null;
			}

			if (_hAmplitude != null)
			{
				_hAmplitude.Dispose();
				_hAmplitude = null;
			}

			if (_hRampMode != null)
			{
				_hRampMode.Dispose();
				_hRampMode = null;
			}

			if (_hEnableAmplitude != null)
			{
				_hEnableAmplitude.Dispose();
				_hEnableAmplitude = null;
			}

			if (_hIsBlankSet != null)
			{
				_hIsBlankSet.Dispose();
				_hIsBlankSet = null;
			}

			if (_hSaveEnableState != null)
			{
				_hSaveEnableState.Dispose();
				_hSaveEnableState = null;
			}

			if (_hActiveCfg != null)
			{
				_hActiveCfg.Dispose();
				_hActiveCfg = null;
			}

			if (_hActiveCfgName != null)
			{
				_hActiveCfgName.Dispose();
				_hActiveCfgName = null;
			}

			if (_hPrivilege != null)
			{
				_hPrivilege.Dispose();
				_hPrivilege = null;
			}

			if (_hFriendlyName != null)
			{
				_hFriendlyName.Dispose();
				_hFriendlyName = null;
			}

			if (_hManufacturerName != null)
			{
				_hManufacturerName.Dispose();
				_hManufacturerName = null;
			}

			if (_hProductName != null)
			{
				_hProductName.Dispose();
				_hProductName = null;
			}

			if (_hSerialNumber != null)
			{
				_hSerialNumber.Dispose();
				_hSerialNumber = null;
			}

			if (_hErrorRequest != null)
			{
				_hErrorRequest.Dispose();
				_hErrorRequest = null;
			}

			if (_hErrors != null)
			{
				_hErrors.Dispose();
				_hErrors = null;
			}

			if (_hErrorString != null)
			{
				_hErrorString.Dispose();
				_hErrorString = null;
			}

			if (_hProfileIndex != null)
			{
				_hProfileIndex.Dispose();
				_hProfileIndex = null;
			}

			if (_hProfileOpIndex != null)
			{
				_hProfileOpIndex.Dispose();
				_hProfileOpIndex = null;
			}

			if (_hProfileOp != null)
			{
				_hProfileOp.Dispose();
				_hProfileOp = null;
			}

			if (_hProfileOpStatus != null)
			{
				_hProfileOpStatus.Dispose();
				_hProfileOpStatus = null;
			}

			if (_hProfileData != null)
			{
				_hProfileData.Dispose();
				_hProfileData = null;
			}
		}
		#endregion



		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Private Method
		/// <summary>
		/// Handles are released only for an explicit Dispose call, and _disposed makes later calls
		/// do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					DisposeHandles();
				}
			}
			_disposed = true;
		}
		#endregion

		#region Core Info Report
		/// <summary>
		/// With the device open, it creates each identity array handle once. Offline, it assigns
		/// fixed product text and empty versions to the backing fields and raises PropertyChanged
		/// by hand so bindings refresh.
		/// </summary>
		private void InitCoreInfoReport(bool is_Device_Open)
		{
			// Handles
			if (is_Device_Open)
			{
				if (_hManufacturerName == null) { _hManufacturerName = new ArrayObj(_sa201b_DeviceDataService._hDevice, "manufacturerName"); }
				if (_hProductName == null) { _hProductName = new ArrayObj(_sa201b_DeviceDataService._hDevice, "productName"); }
				if (_hSerialNumber == null) { _hSerialNumber = new ArrayObj(_sa201b_DeviceDataService._hDevice, "serialNumber"); }
			}
			else
			{
				_manufacturer = "Thorlabs, Inc.";
				OnPropertyChanged("Manufacturer");
				_productName = "Fabry-Perot Interferometer Controller - SA201B";
				OnPropertyChanged("ProductName");
				_productVersion = "";
				OnPropertyChanged("ProductVersion");
				_displayVersion = "";
				OnPropertyChanged("DisplayVersion");
			}
		}
		#endregion
	}
}
