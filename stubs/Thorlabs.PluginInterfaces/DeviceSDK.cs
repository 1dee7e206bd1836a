// Stand-in for the host application's plugin contract: the script SDK of a device.
namespace Thorlabs.PluginInterfaces
{
    /// <summary>
    /// Actions a host script can call by name.
    /// </summary>
    public abstract class DeviceSDK
    {
        /// <summary>
        /// Describes the actions as JSON.
        /// </summary>
        public abstract string GetActions();

        public abstract void InvokeQueryAction(string actionName, out double returnValue);

        public abstract void InvokeQueryAction(string actionName, out string returnValue);

        public abstract void InvokeNonQueryAction(string actionName, double paramValue);

        public abstract void InvokeNonQueryAction(string actionName, string strParams);
    }
}
