namespace Thorlabs.Device.Shared.Localization
{
    /// <summary>
    /// Base of a static shell that holds the localization service registered for TKey.
    /// </summary>
    public class LocalizationClassTemplate<TKey>
    {
        protected static ILocalizationService serviceInstance;
    }
}
