using Prism.Events;

namespace Thorlabs.Device.Shared.Event
{
    /// <summary>
    /// Reports a change of a device's connection.
    /// </summary>
    public class ConnectDeviceEvent : PubSubEvent<DeviceStatus>
    {
    }

    /// <summary>
    /// Payload of ConnectDeviceEvent: which device and its connection state.
    /// </summary>
    public class DeviceStatus
    {
        public DeviceStatus(string serialNumber, ConnectState state)
        {
            SerialNumber = serialNumber;
            State = state;
        }

        public string SerialNumber { get; }

        public ConnectState State { get; }
    }

    public enum ConnectState
    {
        Disconnecting
    }
}
