/*
 * Finds SA201B devices through the PluginManager modules and creates plugin instances for hosted
 * or standalone use. List walks every module, keeps devices from modules whose vendor and product
 * IDs match, and builds a comma and ampersand text record for each serial. GetAvailableDevices
 * parses that text back into DeviceInfo objects. Known serials are kept in instance dictionaries,
 * trimmed against the static list of connected view models, and copied into the data service's
 * static device list after each scan. The static PluginManager is shared by all instances until
 * Dispose releases it.
 */
using System;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared;
using Thorlabs.PluginInterfaces;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.Device.Plugin.ViewModel;
using BriveTix;
using Thorlabs.Device.Plugin;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Shared.Common;
using System.Runtime.InteropServices;
using Thorlabs.Device.Shared.Interfaces;

namespace Thorlabs.Device.Plugin.Plugin
{    
    /// <summary>
    /// Define a class for a plugin entry for SA201B device. This is derived from PluginEntry inherited from IPluginEntry of Plugin interface.
    /// </summary>
    public class SA201B_DevicePluginEntry : PluginEntry,Thorlabs.Device.Shared.Interfaces.IPluginEntry
    {
        private SA201B_DeviceDataService dataService;
        private bool disposed;
        /// <summary>
        /// Shared by every entry. It is set on the first scan and cleared by Dispose, after which
        /// the next scan fetches PluginManager.Instance again.
        /// </summary>
        public static PluginManager _deviceManager = null;
        /// <summary>
        /// Serials reported by earlier scans, with their device objects and text records. A scan
        /// reports only serials that are not in here.
        /// </summary>
        public Dictionary<string, TL_Device> _existing_device_list = new Dictionary<string, TL_Device>();
        public Dictionary<string, string> _existing_device_str_list = new Dictionary<string, string>();
        /// <summary>
        /// View models of connected devices. While this list is non-empty, known serials missing
        /// from it are dropped before each scan's comparison.
        /// </summary>
        public static List<MainContentViewModel> _connectedDevice = new List<MainContentViewModel>();


        public SA201B_DevicePluginEntry()
        {
        }
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the managed pass releases the manager, and the disposed flag makes repeat calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                if (_deviceManager != null)
                {
                    _deviceManager.Dispose();
                    _deviceManager = null;
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Creates an instance of the class, SA201B_DevicePlugin that implements DevicePlugin of Plugin interface. Each plugin project must implement DevicePlugin.
        /// </summary>
        /// <returns></returns>
        public override DevicePlugin CreatePlugin()
        {
            // Hosted mode, in which the plugin sets the culture and takes its SDK from the main
            // view model's data service.
            return new SA201B_DevicePlugin(false,dataService);
        }

        public DevicePlugin CreatePluginStandlone()
        {
            // Standalone mode, used by the CreatePlugin delegate of each DeviceInfo.
            return new SA201B_DevicePlugin(true,dataService);
        }

        /// <summary>
        /// Joins the serial numbers of newly found devices with commas, for example "A1,B2", or
        /// gives an empty string. The return value is always 0.
        /// </summary>
        public override int GetAvailableDevices(out string devices)
        {
            DeviceInfo[] deviceInfos = GetAvailableDevices();
            devices = string.Join(",",deviceInfos.Select(d => { return d.SerialNumber;}));
            return 0;
        }

        public DeviceInfo[] GetAvailableDevices()
        {
            List<DeviceInfo> deviceInfos = new List<DeviceInfo>();
            string result = "";
            if (this.List(ref result) > 0)
            {
                // List gives "SN1,info1,SN2,info2,". Trimming NULs and splitting on commas yields
                // serial and info pairs plus an empty final entry. Entries that start with a NUL
                // are dropped.
                List<string> devicesInfo = result.TrimEnd('\0').Split(',').Where(entry => !entry.StartsWith("\0", StringComparison.Ordinal)).ToList();
                if(devicesInfo.Count > 1)
                {
                    // Steps by two over serial and info pairs. With five entries the loop visits
                    // indexes 0 and 2 and stops before the trailing empty one.
                    for (int index = 0; index < devicesInfo.Count - 1; index += 2)
                    {
                        string info = devicesInfo[index + 1];
                        // Only records whose upper-cased info contains the product's hardware
                        // filter name become devices.
                        if (info.ToUpper().Contains(ThorlabsProduct.HardwareFilterName))
                        {
                            // The info splits into vendor, product ID, product, manufacturer,
                            // firmware version, port and a connection tag. Indexes 2 to 5 fill the
                            // DeviceInfo.
                            string[] infoArray = info.Split('&');
                            deviceInfos.Add(new DeviceInfo() {SerialNumber = devicesInfo[index],Product = infoArray[2],Manufactory = infoArray[3],FWVersion = infoArray[4],Port = infoArray[5],CreatePlugin = () => CreatePluginStandlone()});
                        }
                    }
                }
            }

                return deviceInfos.ToArray();
        }
        /// <summary>
        /// list method，scan to find device, already in the list will not be repeated
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private int List(ref string result)
        {
            string sResult                              = string.Empty;
            int moduleCount                             = 0;
            int deviceCount                             = 0;
            Dictionary<string, TL_Device> device_list   = new Dictionary<string, TL_Device>();
            Dictionary<string, string> device_str_list  = new Dictionary<string, string>();
            if (_deviceManager == null)
            {
                _deviceManager = PluginManager.Instance;
            }
            try
            {
                // A failure reading the module count ends the scan with an empty result and a
                // count of 0.
                moduleCount = _deviceManager.NumAvailablePluginModules();
                ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), string.Empty);
            }
            catch (Exception ex)
            {
                result = sResult;
                return deviceCount;
            }
            // Module and device indexes run from 1 to the reported count.
            for (int moduleIndex = 1; moduleIndex <= moduleCount; moduleIndex++)
            {               
                PluginModule module                                 = null;
                string deviceDriverVendor                           = null;
                string deviceDriverPID                              = null;

                try
                {
                    // A module that fails here leaves vendor and product null, so the check below
                    // skips it instead of ending the scan.
                    IntPtr mod                                      = _deviceManager.GetPluginModule(moduleIndex);
                    ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), string.Empty);
                    module                                          = new PluginModule(mod);
                    deviceDriverVendor                              = module.ModuleVendorID;
                    deviceDriverPID                                 = module.ModuleProductID;
                }
                catch (Exception ex)
                {
                }

                // Only modules whose vendor and product ID strings match these values exactly are
                // searched for devices.
                if (deviceDriverVendor != null && deviceDriverPID != null && deviceDriverVendor.Equals("0x1313") && deviceDriverPID.Equals("0x100A"))
                {
                    try
                    {
                        // Failing to read a matching module's device count abandons the whole scan
                        // with an empty result and 0, even if earlier modules found devices.
                        deviceCount                                 = module.NumDevices();
                        ErrorHandler.ThrowException(module.ModuleHandleRef, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        result = sResult;
                        return 0;
                    }


                    for (int deviceIndex = 1; deviceIndex <= deviceCount; deviceIndex++)
                    {
                        try
                        {
                            IntPtr dev                              = module.GetDevice(deviceIndex);
                            ErrorHandler.ThrowException(module.ModuleHandleRef, string.Empty);
                            TL_Device TL_Dev                        = null;
                            try
                            {
                                TL_Dev                              = new TL_Device(dev);
                                ErrorHandler.ThrowException(TL_Dev.DeviceHandleRef, string.Empty);
                            }
                            catch (Exception ex)
                            {
                                ex.ToString();
                                // A device whose handle reports an error is skipped like any
                                // other failing device.
                                throw;
                            }
                            string sn                               = TL_Dev.SerialNumber;

                            // The hex ID strings become decimal text with a letter prefix; for
                            // example "0x10" would give "v16".
                            string vendor                           = "v" + Convert.ToInt16(deviceDriverVendor, 16).ToString();

                            string productID                        = "p" + Convert.ToInt16(deviceDriverPID, 16).ToString();

                            string product                          = "SA201B";
                            string manufacturer                     = "Thorlabs";
                            string fwVersion                        = TL_Dev.DeviceVersion;
                            string port                             = TL_Dev.CommPortName;

                            // Records are keyed by serial, so a serial seen twice in one scan
                            // keeps the last record. The trailing comma lets records be joined
                            // directly.
                            device_str_list[sn]                     = sn + "," + vendor + "&" + productID + "&" + product + "&" + manufacturer + "&" + fwVersion + "&" + port + "&" + "COM,";
                            device_list[sn]                         = TL_Dev;                            
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }
                }
            }

            // With no connected devices the known lists are emptied, so every device found is
            // reported again as new.
            if (_connectedDevice.Count>0)
            {
                //清空已经移除的设备
                adjustDeviceList();
            }
            else 
            {
                _existing_device_list.Clear();
                _existing_device_str_list.Clear();
            }
            if (device_list.Count() > 0)
            {
                List<string> newDevList = new List<string>();
                //通过判断是否已经存在将其分别放入列表中
                foreach (var item in device_list)
                {
                    // isNew stays true only when the serial is not already known.
                    bool isNew = true;
                    // A serial that is already known is not reported again. Only new serials are
                    // added to the known lists and to the result text.
                    foreach (var existItem in _existing_device_list)
                    {
                        if (item.Key.Equals(existItem.Key))
                        {
                            isNew = false;
                            continue;
                        }
                    }
                    if (isNew)
                    {
                        newDevList.Add(item.Key);
                    }

                }

                foreach (string sn in newDevList)
                {
                    _existing_device_list[sn] = device_list[sn];
                    _existing_device_str_list[sn] = device_str_list[sn];
                    sResult += device_str_list[sn];
                }

                // The returned count is the number of known devices, not only the new ones in the
                // result text, so a positive count can come with an empty result.
                deviceCount = _existing_device_list.Count();
            }

            //确定是否在线
            SA201B_DeviceDataService._existing_device_list.Clear();
            // The data service's static list is cleared and refilled from the known devices on
            // every scan.
            foreach (var existItem in _existing_device_list)
            {
                SA201B_DeviceDataService._existing_device_list[existItem.Key] = existItem.Value;
            }

            result = sResult;
            return deviceCount;
        }
        /// <summary>
        /// 调整设备列表使与现有列表同步
        /// </summary>
        private void adjustDeviceList()
        {
            // Unconnected serials are collected first and removed afterwards, because removing
            // entries while enumerating the dictionary would throw. Only the device dictionary is
            // trimmed, and the text record dictionary keeps its entries.
            List<string> needRemove = new List<string>();
            foreach (var knownDevice in _existing_device_list)
            {
                bool notConnected = true;
                foreach (var matchItem in _connectedDevice)
                {
                    // Matching compares the view model's serialNumber with the known key using
                    // ordinal string equality.
                    if (matchItem.serialNumber.Equals(knownDevice.Key))
                    {
                        notConnected = false;
                        continue;
                    }
                }
                if (notConnected)
                {
                    needRemove.Add(knownDevice.Key);
                }
            }
            foreach (string remove in needRemove)
            {
                _existing_device_list.Remove(remove);
            }            
        }
    }
}
