using System;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.PluginInterfaces;

namespace SA201B.Host
{
    /// <summary>
    /// The host application's part in its shortest form: finds the SA201B devices, creates the
    /// plugin, connects the first device and shows the plugin's two views in one window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            // The plugin merges its styles into Application.Current, so the application comes first.
            Application app = new Application();
            SA201B_DevicePluginEntry entry = new SA201B_DevicePluginEntry();
            entry.GetAvailableDevices(out string devices);
            string serialNo = devices.Split(',')[0];
            if (serialNo.Length == 0)
            {
                MessageBox.Show("No SA201B device found.");
                entry.Dispose();
                return 1;
            }

            DevicePlugin plugin = entry.CreatePlugin();
            plugin.GetControler().Connect(serialNo);

            DockPanel panel = new DockPanel();
            FrameworkElement topView = plugin.GetPluginUI().GetTopView();
            DockPanel.SetDock(topView, Dock.Top);
            panel.Children.Add(topView);
            panel.Children.Add(plugin.GetPluginUI().GetMainView());

            Window window = new Window { Title = "SA201B " + serialNo, Content = panel, Width = 1200, Height = 800 };
            // Disposing the hosted plugin disconnects the device.
            window.Closed += (s, e) => { plugin.Dispose(); entry.Dispose(); };
            return app.Run(window);
        }
    }
}
