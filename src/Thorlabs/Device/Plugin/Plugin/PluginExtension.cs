/*
 * Prepares the process for the plugin in a fixed order: culture and bootstrapping when hosted,
 * then the default font, theme resources, the localization listener, and the work and install
 * directories. The directory values go into shared static properties of ThorlabsProduct, which
 * other code reads later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Thorlabs.Device.Plugin;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class PluginExtension
    {
        public static void Init(bool isStandAlone)
        {
            // Only a hosted plugin forces the invariant culture on current and future threads and
            // runs the bootstrapper. A standalone run keeps the culture it started with.
            if (!isStandAlone)
            {
                //set globalization
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                System.Globalization.CultureInfo.CurrentUICulture = cultureInfo;
                System.Globalization.CultureInfo.CurrentCulture = cultureInfo;
                PluginBootstrapper pluginBootStrapper = new PluginBootstrapper();
                pluginBootStrapper.Run();
            };

            //set font
            SetDefaultFont();

            //set theme
            PluginTheme.LoadTelerikResource(isStandAlone);

            //init localization
            LocalizationManager.GetInstance().AddListener(PluginLocalizationService.GetInstance());

            //work directory
            SetWorkDirectory(isStandAlone);

        }

        /// <summary>
        /// WorkDirectory is always the current directory. InstallDirectory comes from the
        /// executable's folder when standalone. Otherwise it comes from the AppPath value under the
        /// product's key in the 32-bit view of the local machine registry.
        /// </summary>
        public static void SetWorkDirectory(bool isStandAlone)
        {
            ThorlabsProduct.WorkDirectory = Environment.CurrentDirectory;
            if (isStandAlone)
            {
                ThorlabsProduct.InstallDirectory = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                return;
            }
            using var software32BitsRegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
            var registryBaseKeyPath = $@"Software\Thorlabs\{ThorlabsProduct.ProductName}";
            using Microsoft.Win32.RegistryKey thorlabsRegKey = software32BitsRegKey.OpenSubKey(registryBaseKeyPath);
            if (thorlabsRegKey != null)
            {
                string appPath = System.Convert.ToString(thorlabsRegKey.GetValue($@"AppPath"));
                // A missing key, a missing value or a path that does not exist leaves
                // InstallDirectory as it was. A null value converts to an empty string, which
                // fails this check.
                if (System.IO.Directory.Exists(appPath))
                {
                    ThorlabsProduct.InstallDirectory = appPath;
                }
            }
        }        

        public static void SetDefaultFont()
        {
            FontFamily defaultFontFamily = new FontFamily("Segoe UI");
            // Each override is applied only when the registered default is not already Segoe UI,
            // so text in TextElement and TextBlock with no explicit font uses it.
            if (!TextElement.FontFamilyProperty.DefaultMetadata.DefaultValue.Equals(defaultFontFamily))
            {
                TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(defaultFontFamily));
            }
            if (!TextBlock.FontFamilyProperty.DefaultMetadata.DefaultValue.Equals(defaultFontFamily))
            {
                TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(defaultFontFamily));
            }
        }
    }
}
