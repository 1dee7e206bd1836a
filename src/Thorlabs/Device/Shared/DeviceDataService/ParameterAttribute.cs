using System;

namespace Thorlabs.Device.Shared.DeviceDataService
{
    /// <summary>
    /// Describes a parameter of an exported action: its name for scripts, range and unit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        public string Name { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public string Unit { get; set; }
    }
}
