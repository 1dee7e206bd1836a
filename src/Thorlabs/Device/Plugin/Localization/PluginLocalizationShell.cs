using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Localization
{
    public class PluginLocalizationShell : LocalizationClassTemplate<PluginLocalziationKey>
    {
        /// <summary>
        /// Replaces the shared service used by LocalizationClassTemplate; the last registration
        /// wins.
        /// </summary>
        static public void ResiterService(ILocalizationService service)
        {
            serviceInstance = service;
        }
    }
}
