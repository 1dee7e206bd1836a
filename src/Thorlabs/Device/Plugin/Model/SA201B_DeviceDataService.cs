/*
 * Opens one device at a time, chosen by serial number from a static table shared by all instances,
 * and publishes set/get actions that act on the view model rather than on the device. Setters hand
 * the value over through InvokeAsync without waiting. Getters read it inside Invoke and return
 * what the lambda stored. OpenDevice closes any current connection first. GetActions turns a
 * type's ExportAction methods into a JSON list of names, types, units and parameter ranges.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BriveTix;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Shared.DeviceDataService;
using Thorlabs.PluginInterfaces;
using Newtonsoft.Json;

namespace Thorlabs.Device.Plugin.Model
{
    public class SA201B_DeviceDataService : DataService
    {
        /// <summary>
        /// deviceHandle is set to ERROR to mark that no device is open; a successful open stores
        /// DeviceService's non-negative handle instead.
        /// </summary>
        public const int ERROR   = -1;
        public const int SUCCESS =  1;

        public TL_Device                _hDevice;
        /// <summary>
        /// Must be assigned before any action runs or a connected device is closed, since both
        /// dereference it.
        /// </summary>
        public MainContentViewModel     _main_vm;
        public UInt32                   _hid_event_handler_id;

        /// <summary>
        /// Keyed by serial number and shared by every instance; this class only reads it, so
        /// TryOpenDevice returns ERROR for any serial not already listed.
        /// </summary>
        public static Dictionary<string, TL_Device> _existing_device_list = new Dictionary<string, TL_Device>();

        // The factors and gains of the view model's selection positions, in their lists' order.
        private static readonly int[] SweepExpansionFactors = { 1, 2, 5, 10, 20, 50, 100 };
        private static readonly int[] PDAmpGains = { 10000, 100000, 1000000 };


        public SA201B_DeviceDataService()
        {
        }

        public override int TryOpenDevice(string serialNo)
        {
            if (_existing_device_list.ContainsKey(serialNo))
                return OpenDevice(serialNo);
            else
                return ERROR;
        }

        public override int TryCloseDevice()
        {
            if (IsConnected) //Only when my device is connected, do I disconnect it.
            {
                // The service takes no more calls before the handle is released.
                StopQueueThread();

                // When the view model reports the device as not operable, the handle is dropped
                // without calling CloseDevice. When it is operable but _hDevice is null, SUCCESS
                // is returned with deviceHandle unchanged.
                if (_main_vm.IsDeviceOperable)
                {
                    if (_hDevice != null)
                    {
                        int ret = DeviceService.CloseDevice(_hDevice);
                        // Marked closed whatever CloseDevice returned, and that result is passed
                        // back as is.
                        deviceHandle = ERROR;
                        return ret;
                    }
                }
                else
                {
                    deviceHandle = ERROR;
                    return SUCCESS;
                }
            }

            return SUCCESS;
        }

        public int OpenDevice(string serialNo)
        {
            // Its result is ignored, so a failed close of the previous device does not stop the
            // new open.
            TryCloseDevice();

            // Throws KeyNotFoundException for an unlisted serial. _hDevice keeps this entry even
            // if the open below fails.
            _hDevice = _existing_device_list[serialNo];

            deviceHandle = DeviceService.OpenDevice(_hDevice);

            // Any negative handle counts as failure, and SerialNO is then cleared to an empty
            // string.
            if (deviceHandle >= 0)
            {
                SerialNO = serialNo;
                StartQueueThread();
                return SUCCESS;
            }
            else
            {
                SerialNO = "";
                return ERROR;
            }
        }

        //Exported GUI Utility Functions
        [ExportAction]
        public void SetDCOffset([Parameter(Name = "DC_Offset", Min = 0, Max = 15, Unit = "V")] double dc_offset)
        {
            InvokeAsync(() => _main_vm.DCOffset = dc_offset);
        }

        [ExportAction(Unit = "V")]
        public double GetDCOffset()
        {
            double dc_offset = 0;

            Invoke(() =>
            {
                dc_offset = _main_vm.DCOffset;
                return 0;
            });

            return dc_offset;
        }

        [ExportAction]
        public void SetSweepExpansion([Parameter(Name = "Sweep_Expansion", Min = 1, Max = 100, Unit = "")] int sweep_expansion)
        {
            // The factor selects its position in the 1X...100X list; any other value changes nothing.
            int sel = Array.IndexOf(SweepExpansionFactors, sweep_expansion);
            // For example 20 is at index 4, so SweepExpansionSel becomes 4; 3 gives -1.
            if (sel >= 0)
                InvokeAsync(() => _main_vm.SweepExpansionSel = (UInt16)sel);
        }

        [ExportAction(Unit = "")]
        public int GetSweepExpansion()
        {
            int sweep_expansion = 1;

            Invoke(() =>
            {
                sweep_expansion = _main_vm.SweepExpansion_ActualValue;
                return 0;
            });

            return sweep_expansion;
        }

        [ExportAction]
        public void SetPDAmpGain([Parameter(Name = "PD_Amp_Gain", Min = 10000, Max = 1000000, Unit = "")] int pd_amp_gain)
        {
            // The gain selects its position in the 10K/100K/1M list; any other value changes nothing.
            int sel = Array.IndexOf(PDAmpGains, pd_amp_gain);
            if (sel >= 0)
                InvokeAsync(() => _main_vm.PDAmpGain = (UInt16)sel);
        }

        [ExportAction(Unit = "")]
        public int GetPDAmpGain()
        {
            int pd_amp_gain = 1;

            Invoke(() =>
            {
                // Maps the stored position back to its gain, e.g. position 1 gives 100000.
                pd_amp_gain = PDAmpGains[_main_vm.PDAmpGain];
                return 0;
            });

            return pd_amp_gain;
        }

        [ExportAction]
        public void SetTrigger([Parameter(Name = "Trigger", Min = 1, Max = 99, Unit = "%")] int trigger)
        {
            // The 1..99 range is only advertised through GetActions. The unchecked cast does not
            // enforce it, so -1 becomes 65535 and 70000 becomes 4464.
            InvokeAsync(() => _main_vm.Trigger = (UInt16)trigger);
        }

        [ExportAction(Unit = "%")]
        public int GetTrigger()
        {
            int trigger = 1;

            Invoke(() =>
            {
                trigger = _main_vm.Trigger;
                return 0;
            });

            return trigger;
        }

        [ExportAction]
        public void SetRiseTime([Parameter(Name = "Rise_Time", Min = 1, Max = 200, Unit = "")] int rise_time)
        {
            InvokeAsync(() => _main_vm.RiseTime = (UInt16)rise_time);
        }

        [ExportAction(Unit = "")]
        public int GetRiseTime()
        {
            int rise_time = 1;

            Invoke(() =>
            {
                rise_time = _main_vm.RiseTime;
                return 0;
            });

            return rise_time;
        }

        [ExportAction]
        public void SetAmplitude([Parameter(Name = "Amplitude", Min = 0, Max = 30, Unit = "V")] double amp)
        {
            InvokeAsync(() => _main_vm.Amplitude = amp);
        }

        [ExportAction(Unit = "V")]
        public double GetAmplitude()
        {
            double amp = 0;

            Invoke(() =>
            {
                amp = _main_vm.Amplitude;
                return 0;
            });

            return amp;
        }

        //Get Device Driver GUI Utility Actions
        public static string GetActions(Type t)
        {
            // Scans every public method of t, instance and static, including inherited ones. It
            // keeps those carrying ExportActionAttribute, in the order GetMethods returns them.
            List<DeviceAction> actions = new List<DeviceAction>();

            foreach (MethodInfo m in t.GetMethods())
            {
                ExportActionAttribute eaa = (ExportActionAttribute)Attribute.GetCustomAttribute(m, typeof(ExportActionAttribute));

                if (eaa != null)
                {
                    DeviceAction action = new DeviceAction();
                    action.Name = m.Name;
                    action.ReturnType = ConvertToBaseType(m.ReturnType);
                    action.Unit = eaa.Unit;
                    action.Parameters = new List<ActionParameter>();

                    foreach (ParameterInfo p in m.GetParameters())
                    {
                        // Every parameter of an exported method needs a ParameterAttribute;
                        // without one pa is null and the next lines throw NullReferenceException.
                        ParameterAttribute pa = (ParameterAttribute)Attribute.GetCustomAttribute(p, typeof(ParameterAttribute));

                        ActionParameter ap = new ActionParameter();

                        // An empty attribute name falls back to the C# parameter name.
                        if (String.IsNullOrEmpty(pa.Name))
                            ap.Name = p.Name;
                        else
                            ap.Name = pa.Name;

                        ap.Max = pa.Max;
                        ap.Min = pa.Min;
                        ap.Unit = pa.Unit;
                        ap.ParamType = ConvertToBaseType(p.ParameterType);

                        //If it's an enum type, add EnumDefinition
                        if (ap.ParamType == BaseType.Enum)
                        {
                            string[] enumNames = Enum.GetNames(p.ParameterType);
                            for (int i = 0; i < enumNames.Length; i++)
                            {
                                // Builds a flat name,value list, e.g. an enum { Low = 0, High = 5
                                // } gives "Low,0,High,5".
                                ap.EnumDefinition += string.Format("{0},{1}", enumNames[i], Convert.ToInt32(Enum.Parse(p.ParameterType, enumNames[i])));
                                if (i != enumNames.Length - 1)
                                    ap.EnumDefinition += ",";
                            }
                        }

                        action.Parameters.Add(ap);
                    }

                    actions.Add(action);
                }
            }

            // Serialized by Json.NET with indentation; an exported method with no parameters gets
            // an empty Parameters list.
            return JsonConvert.SerializeObject(actions, Formatting.Indented);
        }

        /// <summary>
        /// Only void, int, double, string and enums are mapped, checked in that order. Any other
        /// type, such as UInt16 or bool, throws, and GetActions then produces no JSON.
        /// </summary>
        private static BaseType ConvertToBaseType(Type t)
        {
            if (t == typeof(void))
                return BaseType.Void;
            else if (t == typeof(int))
                return BaseType.Int;
            else if (t == typeof(double))
                return BaseType.Double;
            else if (t == typeof(string))
                return BaseType.String;
            else if (t.IsEnum)
                return BaseType.Enum;

            throw new Exception("Unknown type");
        }
    }
}
