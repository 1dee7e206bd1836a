namespace Thorlabs.Device.Plugin.ViewModel
{
    /// <summary>
    /// Fields of the device's profile operation report (HID report 160).
    /// </summary>
    public enum Profile_OpStatus : byte
    {
        ProfileOp_Status = 0,
        CommandCode = 1,
        Idx = 2
    }

    /// <summary>
    /// Values of the device parameter profile_OpStatus.
    /// </summary>
    public enum profileOpStatusCode : byte
    {
        IDLE = 0
    }

    /// <summary>
    /// Values of the device parameter profile_Op: the last profile operation.
    /// </summary>
    public enum commandCode : byte
    {
        UPDATE_NAME = 1,
        REQUEST_PROFILE_STATES = 2,
        UPDATE_STATE = 3,
        GET_NAME = 4,
        CLEAR_PROFILE = 5,
        CLEAR_ACTIVE_CFG_ID = 6
    }

    /// <summary>
    /// Ramp mode; the value is also the index into AmplitudeVMs.
    /// </summary>
    public enum RampModes : byte
    {
        ModulationSignal = 0
    }
}
