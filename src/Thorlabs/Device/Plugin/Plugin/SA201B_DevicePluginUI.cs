using System.Windows;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Plugin.View;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// Defines a class for a plugin UI of "DeviceName" device. This is derived from PluginControler of Plugin interface.
    /// </summary>
    public class SA201B_DevicePluginUI : IPluginUI
    {
        // member variables
        private TopView topContent;
        private MainContent mainContent;

        /// <summary>
        /// Returns master view to be placed by parent
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetMainView()
        {
            // Created on first request and reused afterwards, so the plugin and the controller
            // share one view and its DataContext.
            if (mainContent == null)
            {
                mainContent = new MainContent();
            }
            return mainContent;
        }

        /// <summary>
        /// Returns another view to be placed by parent
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetTopView()
        {
            // Lazily created and cached like the main view. The plugin gives it the main view's
            // view model.
            if (topContent == null)
            {
                topContent = new TopView();
            }
            return topContent;
        }
    }
}
