/*
 * Holds one process-wide language and pushes it to every registered localization service, so a
 * single SetLanguage call switches all of them. AddListener also brings a late joiner up to the
 * current language. Both methods lock the same list, so a switch and a registration never
 * interleave.
 */
using System.Collections.Generic;

namespace Thorlabs.Device.Shared.Localization
{
    /// <summary>
    /// Process-wide language setting. SetLanguage switches every registered service.
    /// </summary>
    public class LocalizationManager
    {
        private static readonly LocalizationManager instance = new LocalizationManager();
        private readonly List<ILocalizationService> listeners = new List<ILocalizationService>();

        private LocalizationManager()
        {
            CurrentLanguage = "en";
        }

        public static LocalizationManager GetInstance()
        {
            return instance;
        }

        public string CurrentLanguage { get; private set; }

        /// <summary>
        /// Registers the service once and sets it to the current language.
        /// </summary>
        public void AddListener(ILocalizationService listener)
        {
            lock (listeners)
            {
                if (!listeners.Contains(listener))
                    listeners.Add(listener);
                listener.SetLanguage(CurrentLanguage);
            }
        }

        public void SetLanguage(string language)
        {
            lock (listeners)
            {
                // Stored before the loop; AddListener reads it under the same lock, so a service
                // registered after this call also gets this language.
                CurrentLanguage = language;
                foreach (ILocalizationService listener in listeners)
                    listener.SetLanguage(language);
            }
        }
    }
}
