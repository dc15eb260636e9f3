namespace PelvaTec.Service.Helper
{
    /// <summary>
    /// Names of the files the caching service keeps (remote configuration, add-on pages).
    /// </summary>
    public class CachedFiles
    {
        /// <summary>
        /// The cached file of a page in a language: "dedicated-ip-addon-details" in "en" is
        /// "dedicated-ip-addon-details_en.html"; without a language, "dedicated-ip-addon-details.html".
        /// </summary>
        public string GetLocalizedFilename(string name, string locale)
        {
            string language = locale?.Trim().ToLowerInvariant();
            return string.IsNullOrEmpty(language) ? name + ".html" : name + "_" + language + ".html";
        }

        /// <summary>
        /// The name of the cached remote configuration.
        /// </summary>
        public string RemoteConfig { get; set; }
    }
}
