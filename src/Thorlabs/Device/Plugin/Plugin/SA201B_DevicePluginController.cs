using System;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Shared;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// Define a class for a controller of "DeviceName" device. This is derived from PluginControler of Plugin interface.
    /// </summary>
    public class SA201B_DevicePluginController : PluginControler
    {
        /// <summary>
        /// Creates an instance of the class, SA201B_PluginDeviceController, using a view of a plugin.
        /// </summary>
        /// <param name="plugin">The SA201B_DevicePluginUI instance.</param>
        MainContentViewModel mainViewModel;
        LocalizationManager localizationManager;
        /// <summary>
        /// Requires the main view's DataContext to be a MainContentViewModel; otherwise the next
        /// line fails on null.
        /// </summary>
        public SA201B_DevicePluginController(SA201B_DevicePluginUI ui)
        {
            localizationManager = LocalizationManager.GetInstance();
            mainViewModel = ui.GetMainView().DataContext as MainContentViewModel;
            mainViewModel.SetPluginControler(this);
        }
        /// <summary>
        /// Connect device via device name.
        /// </summary>
        /// <param name="id">serial number of the device</param>
        public override void Connect(string id)
        {
            // A negative result from the view model counts as failure and throws, so SerialNo is
            // only updated after a successful connect.
            if (mainViewModel.Connect(id) < 0)
                throw new Exception("connect failed");
            ThorlabsProduct.SerialNo = id;
        }

        /// <summary>
        /// Disconnect a device.
        /// </summary>
        public override void Disconnect()
        {
            mainViewModel.Disconnect();
        }

        /// <summary>
        /// Returns True if this plugin is connected to a "DeviceName" device.
        /// </summary>
        /// <returns></returns>
        public override bool IsConnected()
        {  
            return mainViewModel.IsConnected();
        } 
        public override void SetLocalization(string lanId)
        {
            // Only switches language when it differs from the current one, so listeners are not
            // notified again for the same id.
            if (localizationManager.CurrentLanguage != lanId)
            {
                localizationManager.SetLanguage(lanId);
            }
        }
    }
}
