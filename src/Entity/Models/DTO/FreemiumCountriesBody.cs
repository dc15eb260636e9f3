using System.Collections.Generic;
using PelvaTec.Entity.Models;

namespace PelvaTec.Entity.Models.DTO
{
    public class FreemiumCountriesBody
    {
        public List<FreemiumCountriesModel> countries { get; set; }
    }
}
