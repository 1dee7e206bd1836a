using Thorlabs.Device.Shared.Common;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Shared.Interfaces
{
    /// <summary>
    /// Entry of a plugin that also runs as a standalone application.
    /// </summary>
    public interface IPluginEntry
    {
        DeviceInfo[] GetAvailableDevices();

        DevicePlugin CreatePluginStandlone();
    }
}
