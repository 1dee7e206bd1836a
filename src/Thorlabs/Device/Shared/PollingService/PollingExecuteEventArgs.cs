using System;

namespace Thorlabs.Device.Shared.PollingService
{
    /// <summary>
    /// Arguments of a polling round.
    /// </summary>
    public class PollingExecuteEventArgs : EventArgs
    {
    }
}
