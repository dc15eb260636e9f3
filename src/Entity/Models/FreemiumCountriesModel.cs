/*
 * A country given by iso2 code, with an is_recommended flag.
 */
namespace PelvaTec.Entity.Models
{
    public class FreemiumCountriesModel
    {
        public bool is_recommended { get; set; }

        public string iso2 { get; set; }
    }
}
