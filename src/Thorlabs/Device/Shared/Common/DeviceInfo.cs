using System;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Shared.Common
{
    /// <summary>
    /// A device found by a scan, with the means to create its plugin.
    /// </summary>
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }

        public string Product { get; set; }

        public string Manufactory { get; set; }

        public string FWVersion { get; set; }

        public string Port { get; set; }

        public Func<DevicePlugin> CreatePlugin { get; set; }
    }
}
