using System.Collections.Generic;
using Newtonsoft.Json;

namespace NotificationCenter.Infrastructure.Models
{
    /// <summary>
    /// A text in several languages, keyed by two-letter language code ("en", "de", ...). English
    /// is always present and is the fallback.
    /// </summary>
    public class LocalizedText
    {
        public string En { get; set; }

        /// <summary>
        /// The other languages the back end sent, by language code.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> Translations { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// The text for the locale, or the English text when there is none for it.
        /// </summary>
        public string Get(string locale)
        {
            if (!string.IsNullOrEmpty(locale) && Translations != null)
            {
                foreach (var translation in Translations)
                {
                    if (string.Equals(translation.Key, locale, System.StringComparison.OrdinalIgnoreCase)
                        && translation.Value != null && !string.IsNullOrEmpty(translation.Value.ToString()))
                    {
                        return translation.Value.ToString();
                    }
                }
            }
            return En;
        }
    }
}
