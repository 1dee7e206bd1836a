namespace Thorlabs.Device.Shared.Localization
{
    /// <summary>
    /// A source of localized strings that LocalizationManager switches to another language.
    /// </summary>
    public interface ILocalizationService
    {
        void SetLanguage(string language);
    }
}
