using System;
using System.Collections.Generic;
using PelvaTec.App;
using PelvaTec.Entity.Models;

namespace PelvaTec.Service.Helper
{
    public static class Common
    {
        public static object AppLanguageLocale { get; set; }

        public static CachedFiles CachedFiles { get; set; }

        public static string ExeName { get; set; }

        public static List<LocationModel> lstFavoriteLocation { get; set; }

        public static List<LocationModel> PendingRemoveFavoriteList { get; set; }

        public static string ProductVersion { get; set; }

        public static void SaveFavorites()
        {
            throw new NotImplementedException(); // GEN
        }

        public static UserSettingsModel UserSettings { get; set; }
    }
}
