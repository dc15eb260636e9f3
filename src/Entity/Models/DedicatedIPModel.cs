namespace PelvaTec.Entity.Models
{
    public class DedicatedIPModel
    {
        public string CountryName { get; set; }

        public object CountrySlug { get; set; }

        public string Host { get; set; }

        public string IP { get; set; }

        public object Latency { get; set; }

        public bool ShowPing { get; set; }
    }
}
