using Prism.Events;

namespace Thorlabs.Device.Shared.Event
{
    /// <summary>
    /// Carries a status text to show.
    /// </summary>
    public class UpdateStatusEvent : PubSubEvent<string>
    {
    }
}
