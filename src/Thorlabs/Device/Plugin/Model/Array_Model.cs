/*
 * Copies the description of one array from an ArrayObj into a model with settable properties: its
 * name, data type, dimension count, three sizes, total byte count and unit.
 */
using MVVMFramework;
using BriveTix;

namespace Thorlabs.Device.Plugin.Model
{
    public class Array_Model : ObservableObject
    {
        /// <summary>
        /// The values are copied once, so later changes to the source object are not seen here, and
        /// these setters send no change notice.
        /// </summary>
        public Array_Model(ArrayObj array)
        {
            Name        = array.Name;
            Data_type   = array.Type;
            Dimensions  = array.Dimensions;
            Size1       = array.Size1;
            Size2       = array.Size2;
            Size3       = array.Size3;
            Total_Bytes = array.TotalBytes;
            Unit        = array.Unit;
        }

        public string Name { get; set; }
        public _DataType Data_type { get; set; }
        public int Dimensions { get; set; }
        public int Size1 { get; set; }
        public int Size2 { get; set; }
        public int Size3 { get; set; }
        public int Total_Bytes { get; set; }
        public string Unit { get; set; }        
    }   
}
