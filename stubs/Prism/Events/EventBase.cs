// Stand-in for Prism's EventBase (Prism is not served here).
namespace Prism.Events
{
    /// <summary>
    /// Base of the events that EventAggregator hands out.
    /// </summary>
    public abstract class EventBase
    {
    }
}
