/*
 * Copies a ParameterObj's name, data type, size and unit into plain auto-properties. These do not
 * go through SetProperty.
 */
using MVVMFramework;
using BriveTix;

namespace Thorlabs.Device.Plugin.Model
{
    public class Parameter_Model : ObservableObject
    {
        /// <summary>
        /// A null param throws NullReferenceException on the first read.
        /// </summary>
        public Parameter_Model(ParameterObj param)
        {
            Name      = param.Name;
            Data_type = param.Type;
            Data_size = param.DataSize;
            Unit      = param.Unit;
        }

        public string    Name      { get; set; }
        public _DataType Data_type { get; set; }
        public int       Data_size { get; set; }
        public string    Unit      { get; set; }
    }
}
