/*
 * Holds nullable IsObfFilter, IsP2PFilter and IsQRFilter flags.
 */
namespace PelvaTec.Entity.Models
{
    public class LocationFilters
    {
        public bool? IsObfFilter { get; set; }

        public bool? IsP2PFilter { get; set; }

        public bool? IsQRFilter { get; set; }
    }
}
