using System.Collections.Generic;

namespace PelvaTec.Entity.Models
{
    public class LocationModel
    {
        public List<LocationFilter> ActiveFiltersWhenAdded { get; set; }

        public bool? AddedWithObfFilter { get; set; }

        public bool? AddedWithP2pFilter { get; set; }

        public bool? AddedWithQRFilter { get; set; }

        public bool? AddedWithTorFilter { get; set; }

        public bool? AddedWithVirtualFilter { get; set; }

        public ChannelModel Channel { get; set; }

        public CityModel City { get; set; }

        public CountryModel Country { get; set; }

        public string CountrySlug { get; set; }

        public object DateCreated { get; set; }

        public string DisplayNameWithSlug { get; set; }

        public string FavImgSource { get; set; }

        public string Flag { get; set; }

        public bool FromTrayIcon { get; set; }

        public object GotThumbsDown { get; set; }

        public object GotThumbsUp { get; set; }

        public object Id { get; set; }

        public bool IsChannel { get; set; }

        public bool IsCity { get; set; }

        public bool IsFavorite { get; set; }

        public object IsP2P { get; set; }

        public string Name { get; set; }

        public object NasIdentifier { get; set; }

        public bool ProtocolSupported { get; set; }

        public object Rank { get; set; }

        public bool ShowPing { get; set; }
    }
}
