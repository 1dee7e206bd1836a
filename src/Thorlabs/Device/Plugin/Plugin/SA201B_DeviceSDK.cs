/*
 * Maps action names from the plugin host onto the SA201B data service: GetActions lists the names,
 * InvokeQueryAction reads a value by name and InvokeNonQueryAction writes one. Only the double
 * overloads act on the device. The string query returns an empty string and the string command is
 * ignored. The data service passed in at construction is used for every call.
 */
using System;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// Define a class for a SDK of "DeviceName" of "VendorName". This is derived from DevicePlugin of Plugin interface.
    /// </summary>
    public class SA201B_DeviceSDK : DeviceSDK
    {
        private SA201B_DeviceDataService _sa201b_data_service;

        public SA201B_DeviceSDK(SA201B_DeviceDataService dataService)
        {
            _sa201b_data_service = dataService;
        }

        public override string GetActions()
        {
            // The list comes from a static helper given the data service type, not from the cases
            // below, so keep the two in step when adding an action.
            return SA201B_DeviceDataService.GetActions(typeof(SA201B_DeviceDataService));
        }

        /// <summary>
        /// Unknown action names give 0. An exception from the data service, such as no device
        /// being open, reaches the caller.
        /// </summary>
        public override void InvokeQueryAction(string actionName, out double returnValue)
        {
            // Starts at 0 so that an unknown name returns 0. Each known name reads the matching
            // value from the data service.
            returnValue = 0;
            try
            {
                switch (actionName)
                {
                    // Each Get name pairs with a Set name handled by InvokeNonQueryAction.
                    case "GetDCOffset":
                        returnValue = _sa201b_data_service.GetDCOffset();
                        break;
                    case "GetSweepExpansion":
                        returnValue = _sa201b_data_service.GetSweepExpansion();
                        break;
                    case "GetPDAmpGain":
                        returnValue = _sa201b_data_service.GetPDAmpGain();
                        break;
                    case "GetTrigger":
                        returnValue = _sa201b_data_service.GetTrigger();
                        break;
                    case "GetRiseTime":
                        returnValue = _sa201b_data_service.GetRiseTime();
                        break;
                    case "GetAmplitude":
                        returnValue = _sa201b_data_service.GetAmplitude();
                        break;
               
                   
                    default:
                        returnValue = 0;
                        break;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void InvokeQueryAction(string actionName, out string returnValue)
        {
            // No string queries are defined, so every name returns an empty string.
            returnValue = "";

            switch (actionName)
            {
               
                default:
                    returnValue = "";
                    break;
            }
        }
      

        /// <summary>
        /// Unknown action names are ignored. An exception from the data service reaches the caller,
        /// so a failed set is not taken as applied.
        /// </summary>
        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            try
            {
                switch (actionName)
                {
                    case "SetDCOffset":
                        _sa201b_data_service.SetDCOffset(paramValue);
                        break;
                    case "SetSweepExpansion":
                        // Integer settings are truncated toward zero by the cast: 2.9 sets 2 and
                        // -1.5 sets -1. DC offset and amplitude keep the full double.
                        _sa201b_data_service.SetSweepExpansion((int)paramValue);
                        break;
                    case "SetPDAmpGain":
                        _sa201b_data_service.SetPDAmpGain((int)paramValue);
                        break;
                    case "SetTrigger":
                        _sa201b_data_service.SetTrigger((int)paramValue);
                        break;
                    case "SetRiseTime":
                        _sa201b_data_service.SetRiseTime((int)paramValue);
                        break;
                    case "SetAmplitude":
                        _sa201b_data_service.SetAmplitude(paramValue);
                        break;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// String commands are accepted and ignored.
        /// </summary>
        public override void InvokeNonQueryAction(string actionName, string strParams)
        {
        }
    }
}
