using Prism.Events;

namespace Thorlabs.Device.Shared.Event
{
    /// <summary>
    /// Raised by the host's ribbon to save the device profile.
    /// </summary>
    public class SaveProfileEvent : PubSubEvent<string>
    {
    }
}
