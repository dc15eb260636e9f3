/*
 * A dedicated IP with country name and slug, host, address, integer latency and a show-ping flag.
 */
namespace PelvaTec.Entity.Models
{
    public class DedicatedIPModel
    {
        public string CountryName { get; set; }

        public string CountrySlug { get; set; }

        public string Host { get; set; }

        public string IP { get; set; }

        public int Latency { get; set; }

        public bool ShowPing { get; set; }
    }
}
