namespace Thorlabs.Device.Shared.PollingService
{
    /// <summary>
    /// Periodic polling of a device; the plugin only declares a field of it.
    /// </summary>
    public class PollingService
    {
    }
}
