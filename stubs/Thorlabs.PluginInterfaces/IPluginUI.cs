// Stand-in for the host application's plugin contract: the views the host places in its window.
using System.Windows;

namespace Thorlabs.PluginInterfaces
{
    /// <summary>
    /// The plugin's main view and top (toolbar) view.
    /// </summary>
    public interface IPluginUI
    {
        FrameworkElement GetMainView();

        FrameworkElement GetTopView();
    }
}
