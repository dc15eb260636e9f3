/*
 * Describes one selectable location, which can carry a country, city or channel model, along with
 * display data, favourite and thumbs-up or thumbs-down flags, and its rank. It also records the
 * location filters that were active when it was added, both as a list and as nullable per-filter
 * flags.
 */
using System;
using System.Collections.Generic;

namespace PelvaTec.Entity.Models
{
    public class LocationModel
    {
        /// <summary>
        /// Stores LocationFilter values, so every alias of a filter is kept as the same value.
        /// </summary>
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

        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Recomputed on each read and never stored: Name "Paris" with CountrySlug "fr" gives
        /// "Paris, fr", and a null part just leaves its side empty.
        /// </summary>
        public string DisplayNameWithSlug => Name + ", " + CountrySlug;

        public string FavImgSource { get; set; }

        public string Flag { get; set; }

        public bool FromTrayIcon { get; set; }

        public bool GotThumbsDown { get; set; }

        public bool GotThumbsUp { get; set; }

        public string Id { get; set; }

        public bool IsChannel { get; set; }

        public bool IsCity { get; set; }

        public bool IsFavorite { get; set; }

        public bool? IsP2P { get; set; }

        public string Name { get; set; }

        public string NasIdentifier { get; set; }

        public bool ProtocolSupported { get; set; }

        public int Rank { get; set; }

        public bool ShowPing { get; set; }
    }
}
