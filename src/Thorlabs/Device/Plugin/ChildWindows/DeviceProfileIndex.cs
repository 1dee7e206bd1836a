namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Device profile slot; 0 is the startup profile.
    /// </summary>
    public enum DeviceProfileIndex : byte
    {
        Startup = 0,
        Profile1 = 1,
        Profile2 = 2,
        Profile3 = 3,
        Profile4 = 4,
        Profile5 = 5
    }
}
