using System;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Prism.Events;
using Thorlabs.Device.Shared.Event;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.PluginInterfaces;

namespace SA201B.Host
{
    /// <summary>
    /// The host application's part in its shortest form: finds the SA201B devices, creates the
    /// plugin, connects the first device and shows the plugin's two views in one window, under a
    /// ribbon whose Save Profile and Load Profile buttons publish the host's profile events.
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
            // The ribbon publishes on the EventAggregator that the plugin registered.
            EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
            Button saveProfile = new Button { Content = "Save Profile" };
            saveProfile.Click += (s, e) => eventAggregator.GetEvent<SaveProfileEvent>().Publish("");
            Button loadProfile = new Button { Content = "Load Profile" };
            loadProfile.Click += (s, e) => eventAggregator.GetEvent<LoadProfileEvent>().Publish("");
            StackPanel ribbon = new StackPanel { Orientation = Orientation.Horizontal };
            ribbon.Children.Add(saveProfile);
            ribbon.Children.Add(loadProfile);
            DockPanel.SetDock(ribbon, Dock.Top);
            panel.Children.Add(ribbon);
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
