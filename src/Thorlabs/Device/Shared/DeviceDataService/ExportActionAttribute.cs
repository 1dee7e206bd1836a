using System;

namespace Thorlabs.Device.Shared.DeviceDataService
{
    /// <summary>
    /// Marks a method of a data service as an action that host scripts can call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportActionAttribute : Attribute
    {
        /// <summary>
        /// Unit of the returned value.
        /// </summary>
        public string Unit { get; set; }
    }
}
