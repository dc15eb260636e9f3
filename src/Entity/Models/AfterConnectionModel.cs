/*
 * Describes a connection by its country, city or channel name, its NasIdentifier and its
 * ConnectingFrom kind, plus two independent thumbs-up and thumbs-down flags.
 */
using PelvaTec.Entity.Enums;

namespace PelvaTec.Entity.Models
{
    public class AfterConnectionModel
    {
        public string Channel { get; set; }

        public string City { get; set; }

        public ConnectingFrom ConnectionType { get; set; }

        public string CountryName { get; set; }

        public bool GotThumbsDown { get; set; }

        public bool GotThumbsUp { get; set; }

        public string NasIdentifier { get; set; }
    }
}
