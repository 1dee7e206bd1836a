using Prism.Events;

namespace Thorlabs.Device.Shared.Event
{
    /// <summary>
    /// Raised by the host's ribbon to load a device profile.
    /// </summary>
    public class LoadProfileEvent : PubSubEvent<string>
    {
    }
}
