/*
 * Stores the service passed to RegisterService in the inherited serviceInstance field; a later
 * call replaces the earlier one.
 */
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Localization
{
    public class PluginLocalizationShell : LocalizationClassTemplate<PluginLocalizationKey>
    {
        static public void RegisterService(ILocalizationService service)
        {
            serviceInstance = service;
        }
    }
}
