namespace Thorlabs.Device.Plugin.Model
{
    /// <summary>
    /// Profile written to and read from an XML file by the ribbon's save and load commands.
    /// </summary>
    public class DeviceProfileModel
    {
        public DeviceProfileModel()
        {

        }

        public string ProductName { get; set; }
        public int Parameter1 { get; set; }
        public int Parameter2 { get; set; }
    }
}
