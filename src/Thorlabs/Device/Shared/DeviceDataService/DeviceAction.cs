using System.Collections.Generic;

namespace Thorlabs.Device.Shared.DeviceDataService
{
    /// <summary>
    /// An exported action as the host reads it from JSON; the property names are that format.
    /// </summary>
    public class DeviceAction
    {
        public string Name { get; set; }

        public BaseType ReturnType { get; set; }

        public string Unit { get; set; }

        public List<ActionParameter> Parameters { get; set; }
    }

    /// <summary>
    /// A parameter of an exported action. EnumDefinition lists "name,value" pairs of an enum
    /// parameter, joined by commas.
    /// </summary>
    public class ActionParameter
    {
        public string Name { get; set; }

        public BaseType ParamType { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public string Unit { get; set; }

        public string EnumDefinition { get; set; }
    }

    /// <summary>
    /// Types an action can take or return.
    /// </summary>
    public enum BaseType
    {
        Void,
        Int,
        Double,
        String,
        Enum
    }
}
