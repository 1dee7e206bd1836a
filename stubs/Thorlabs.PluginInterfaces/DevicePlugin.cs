// Stand-in for the host application's plugin contract: the plugin of one device.
using System;

namespace Thorlabs.PluginInterfaces
{
    /// <summary>
    /// A device plugin: its controller, script SDK and views.
    /// </summary>
    public abstract class DevicePlugin : IDisposable
    {
        public abstract PluginControler GetControler();

        public abstract DeviceSDK GetDeviceSDK();

        public abstract IPluginUI GetPluginUI();

        public abstract void Dispose();
    }
}
