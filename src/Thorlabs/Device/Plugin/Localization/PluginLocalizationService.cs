/*
 * Provides the plugin's single localization service. The static constructor creates it once and
 * registers it with PluginLocalizationShell, so the shell only has a service after this type is
 * first used.
 */
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Localization
{
    public class PluginLocalizationService : LocalizationServiceTemplate<PluginLocalizationKey>
    {
        static private PluginLocalizationService instance;
        private PluginLocalizationService()
        {

        }
        static PluginLocalizationService()
        {
            instance = new PluginLocalizationService();
            PluginLocalizationShell.RegisterService(instance);
        }

        static public PluginLocalizationService GetInstance()
        {
            return instance;
        }
    }
}
