using Thorlabs.Device.Shared.Localization;


namespace Thorlabs.Device.Plugin.Localization
{
    /// <summary>
    /// We implement this class because creating the LocalizationService in
    /// XAML environment is not easy, we leverage this class to handle the localization
    /// service creation details
    /// </summary>
    public class LocalString : LocalizationExtensionTemplate<PluginLocalizationKey>
    {
        public LocalString() :
            base(PluginLocalizationService.GetInstance())
        {

        }
        public LocalString(PluginLocalizationKey kind) :
            base(PluginLocalizationService.GetInstance())
        {
            this.Kind = kind;
        }
    }
}
