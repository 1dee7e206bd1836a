// Stand-in for the host application's plugin contract: the entry the host creates to scan for devices.
using System;

namespace Thorlabs.PluginInterfaces
{
    /// <summary>
    /// Entry of a device plugin: lists the available devices and creates the plugin.
    /// </summary>
    public abstract class PluginEntry : IDisposable
    {
        public abstract DevicePlugin CreatePlugin();

        /// <summary>
        /// Gives the serial numbers of the available devices, joined by commas.
        /// </summary>
        public abstract int GetAvailableDevices(out string devices);

        public abstract void Dispose();
    }
}
