using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Navigation;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        // In release version the installer will install the plug-in inside a Plugins sub folder.
        // To open documentation files and folders this path need to be accounted.
        // Files and folder from the SA200 inside the Program Files folder need to be references with a '..' in front e.g. '..\SA200\Documentation'
        private const string softwareManualFile = "..\\SA201B\\Documentation\\SA201B Software Operation Manual.pdf";
        /// <summary>
        /// Like the manual path above, this is relative to the application base directory, and the
        /// '..' leaves the plug-in folder.
        /// </summary>
        private const string manualFile = "..\\TL_Device_SDK\\Doc\\TL_DeviceSDK Guide.pdf";
        /// <summary>
        /// The example and licence folders have no '..', so they resolve inside the base directory
        /// itself.
        /// </summary>
        private const string cppSDKFolder = "Examples\\C++\\";
        private const string labViewSDKFolder = "Examples\\LabVIEW\\";
        private const string pythonSDKFolder = "Examples\\Python3\\";
        private const string licenseFolder = "License\\";

        public HelpWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The link's absolute URI is handed to the shell, which opens it with the default handler.
        /// If starting it throws, the error goes to the view model's status list and e.Handled
        /// stays false.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // open link into standard web browser
                ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
                Process.Start(sInfo);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                (DataContext as MainContentViewModel)?.ErrorHandle(ex);
            }
        }

        /// <summary>
        /// The hyperlink's URI carries a key rather than an address, and the key is matched by its
        /// string. Unknown keys open nothing but still mark the event handled.
        /// </summary>
        private void Hyperlink_OpenFolder(object sender, RequestNavigateEventArgs e)
        {
            String path ="";   
            try
            {
                switch (e.Uri.ToString())
                {
                    case "SoftwareManual":
                        // GetFullPath collapses the '..' so the shell receives an absolute path.
                        ProcessStartInfo sInfoSoftManual = new ProcessStartInfo(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, softwareManualFile)));
                        Process.Start(sInfoSoftManual);
                        break;

                    case "Manual":
                        ProcessStartInfo sInfo = new ProcessStartInfo(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, manualFile)));
                        Process.Start(sInfo);
                        break;
                    // If an example folder is absent, the base directory is opened instead, so the
                    // user still gets a folder window.
                    case "CPPSDK":
                        path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cppSDKFolder));
                        if (System.IO.Directory.Exists(path))
                        {
                            Process.Start(path);
                        }
                        else
                        {
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        break;
                    case "LabViewSDK":
                        path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, labViewSDKFolder));
                        if (System.IO.Directory.Exists(path))
                        {
                            Process.Start(path);
                        }
                        else
                        {
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        break;
                    case "PythonSDK":
                        path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pythonSDKFolder));
                        if (System.IO.Directory.Exists(path))
                        {
                            Process.Start(path);
                        }
                        else
                        {
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        break;
                    case "License":
                        path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, licenseFolder));
                        if (System.IO.Directory.Exists(path))
                        {
                            Process.Start(path);
                        }
                        else
                        {
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        break;
                    default:
                        break;

                }

                // This is reached only when no Process.Start threw. Any exception, such as a
                // missing manual, skips it and goes to the view model's status list.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                (DataContext as MainContentViewModel)?.ErrorHandle(ex);
            }
        }
    }
}
