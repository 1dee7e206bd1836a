using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Plugin.View;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Plugin;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// Define a class for a plugin of "DeviceName" device. This is derived from DevicePlugin of Plugin interface.
    /// </summary>
    public class SA201B_DevicePlugin : DevicePlugin
    {
        // member variables
        private SA201B_DevicePluginController controller;
        private SA201B_DevicePluginUI ui;
        private SA201B_DeviceSDK  sdk;
        private MainContentViewModel viewModel;

        public bool Disposed { get ; set; }

        /// <summary>
        /// Constructs a new SA201B_DevicePlugin.
        /// </summary>
        public SA201B_DevicePlugin(bool isStandAlone,SA201B_DeviceDataService dataService)
        {
            // Static, so the last plugin constructed sets this value for every instance.
            IsStandAlone = isStandAlone;
            // Must run before the UI is built, because it sets culture, fonts, styles and
            // localization that the views use.
            PluginExtension.Init(isStandAlone);
            ui = new SA201B_DevicePluginUI();
            controller = new SA201B_DevicePluginController(ui);         

            // In standalone mode the view model and SDK stay null, so GetDeviceSDK returns null
            // and Dispose does not disconnect.
            if (!isStandAlone)
            {
                // GetMainView returns one cached instance, so this is the same view model that the
                // controller holds.
                this.viewModel = ui.GetMainView().DataContext as MainContentViewModel;
                ui.GetTopView().DataContext = this.viewModel;
                sdk = new SA201B_DeviceSDK(viewModel.DeviceDataService);
            }

            Disposed = false;
        }
        /// <summary>
        /// Returns controller of this plugin
        /// </summary>
        /// <returns></returns>
        public override PluginControler GetControler()
        {
            return controller;
        }  

        /// <summary>
        /// Returns SDK (wrapper functions to access SDK) of this plugin
        /// </summary>
        /// <returns></returns>
        public override DeviceSDK GetDeviceSDK()
        {
            return sdk;
        }

        /// <summary>
        /// Returns UI (wrapper functions to access UI) of this plugin
        /// </summary>
        /// <returns></returns>
        public override IPluginUI GetPluginUI()
        {
            return ui;
        }
        public override void Dispose()
        {
            // Repeated calls do nothing; the device is disconnected only once.
            if (Disposed) return;
            Disposed = true;
            viewModel?.Disconnect();
        }
        /// <summary>
        /// under stand alone 
        /// </summary>
        public static bool IsStandAlone = true;
    }
}
