using System;
using System.Windows.Markup;

namespace Thorlabs.Device.Shared.Localization
{
    /// <summary>
    /// Markup extension that yields the text of Kind from the given service in the current
    /// language.
    /// </summary>
    public class LocalizationExtensionTemplate<TKey> : MarkupExtension
    {
        private readonly LocalizationServiceTemplate<TKey> service;

        public LocalizationExtensionTemplate(ILocalizationService service)
        {
            this.service = (LocalizationServiceTemplate<TKey>)service;
        }

        public TKey Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return service.GetLocalizationString(Kind);
        }
    }
}
