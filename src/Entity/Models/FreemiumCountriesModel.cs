namespace PelvaTec.Entity.Models
{
    public class FreemiumCountriesModel
    {
        public bool is_recommended { get; set; }

        public object iso2 { get; set; }
    }
}
