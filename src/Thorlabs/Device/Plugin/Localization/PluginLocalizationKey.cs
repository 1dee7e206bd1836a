namespace Thorlabs.Device.Plugin.Localization
{
    /// <summary>
    /// Keys of the plugin's strings; each member name is a Key in Localization/en.xml.
    /// </summary>
    public enum PluginLocalizationKey
    {
        SaveProfileSucceeded,
        SaveProfileFailed,
        LoadProfileSucceeded,
        LoadProfileFailed
    }
}
