// Stand-in for the host application's plugin contract: the controller through which the host drives a device.
using System;

namespace Thorlabs.PluginInterfaces
{
    /// <summary>
    /// Connects and disconnects the device and tells the host when the device was unplugged.
    /// </summary>
    public abstract class PluginControler
    {
        /// <summary>
        /// Raised by DeviceDropped with the serial number of the unplugged device.
        /// </summary>
        public event Action<string> Dropped;

        public abstract void Connect(string id);

        public abstract void Disconnect();

        public abstract bool IsConnected();

        public abstract void SetLocalization(string lanId);

        /// <summary>
        /// Called by the plugin when its device was unplugged; raises Dropped for the host.
        /// </summary>
        public void DeviceDropped(string serialNo)
        {
            Dropped?.Invoke(serialNo);
        }
    }
}
