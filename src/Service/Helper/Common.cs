using System.Collections.Generic;
using System.Globalization;
using PelvaTec.Entity.Models;

namespace PelvaTec.Service.Helper
{
    /// <summary>
    /// The service layer's view of the program's shared state. The members that
    /// PelvaTec.App.Common also has are the same values (one store, two names).
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The interface language as a two-letter code ("en" for "en-US"), used to pick localized
        /// cached files.
        /// </summary>
        public static string AppLanguageLocale
        {
            get
            {
                string language = PelvaTec.App.Common.AppLanguage;
                if (string.IsNullOrWhiteSpace(language))
                {
                    return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                }
                try
                {
                    return new CultureInfo(language.Trim()).TwoLetterISOLanguageName;
                }
                catch (CultureNotFoundException)
                {
                    return language.Trim().Split('-', '_')[0].ToLowerInvariant();
                }
            }
        }

        public static CachedFiles CachedFiles
        {
            get { return PelvaTec.App.Common.CachedFiles; }
            set { PelvaTec.App.Common.CachedFiles = value; }
        }

        public static string ExeName
        {
            get { return PelvaTec.App.Common.ExeName; }
            set { PelvaTec.App.Common.ExeName = value; }
        }

        public static List<LocationModel> lstFavoriteLocation
        {
            get { return PelvaTec.App.Common.lstFavoriteLocation; }
            set { PelvaTec.App.Common.lstFavoriteLocation = value; }
        }

        /// <summary>
        /// Favourites the user unmarked while connected to them.
        /// </summary>
        public static List<LocationModel> PendingRemoveFavoriteList { get; set; } = new List<LocationModel>();

        public static string ProductVersion
        {
            get { return PelvaTec.App.Common.ProductVersion; }
            set { PelvaTec.App.Common.ProductVersion = value; }
        }

        /// <summary>
        /// Writes the favourite locations of the selected VPN username.
        /// </summary>
        public static void SaveFavorites()
        {
            PelvaTec.App.Common.SaveFavoriteJson();
        }

        public static UserSettingsModel UserSettings
        {
            get { return PelvaTec.App.Common.UserSettings; }
            set { PelvaTec.App.Common.UserSettings = value; }
        }
    }
}
