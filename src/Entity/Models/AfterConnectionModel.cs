using PelvaTec.Entity.Enums;

namespace PelvaTec.Entity.Models
{
    public class AfterConnectionModel
    {
        public object Channel { get; set; }

        public object City { get; set; }

        public ConnectingFrom ConnectionType { get; set; }

        public object CountryName { get; set; }

        public bool GotThumbsDown { get; set; }

        public bool GotThumbsUp { get; set; }

        public object NasIdentifier { get; set; }
    }
}
