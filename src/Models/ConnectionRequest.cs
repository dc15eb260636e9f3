/*
 * Property bag for a connection: country, protocol and URL strings plus two flags, all null or
 * false by default.
 */
namespace PelvaTec.App.Models
{
    public class ConnectionRequest
    {
        public string Country { get; set; }

        public bool IsDeepLinks { get; set; }

        public bool IsIntrusive { get; set; }

        public string Protocol { get; set; }

        public string Url { get; set; }
    }
}
