namespace PelvaTec.Entity.Models
{
    public class CityModel
    {
        /// <summary>
        /// Nullable: null means not recorded, distinct from false.
        /// </summary>
        public bool? AddedWithObfFilter { get; set; }

        public bool? AddedWithP2pFilter { get; set; }

        public bool? AddedWithQRFilter { get; set; }

        public bool? AddedWithTorFilter { get; set; }

        public bool? AddedWithVirtualFilter { get; set; }

        public string CountrySlug { get; set; }

        public string FavImgSource { get; set; }

        public bool FromTrayIcon { get; set; }

        public bool GotThumbsDown { get; set; }

        public bool GotThumbsUp { get; set; }

        public bool IsFavorite { get; set; }

        public bool IsFromDashboardRecentBox { get; set; }

        public bool IsLocked { get; set; }

        public bool IsObfuscatedServer { get; set; }

        public bool IsP2P { get; set; }

        public bool IsQrServer { get; set; }

        public bool IsTorServer { get; set; }

        public bool IsVirtual { get; set; }

        /// <summary>
        /// Defaults to 0. ShowPing is set separately, not derived from it.
        /// </summary>
        public int Latency { get; set; }

        public string Name { get; set; }

        public string NasIdentifier { get; set; }

        public bool ShowPing { get; set; }
    }
}
