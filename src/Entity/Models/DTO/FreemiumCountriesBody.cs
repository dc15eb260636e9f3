/*
 * Holds the countries list of a freemium countries reply body.
 */
using System.Collections.Generic;

namespace PelvaTec.Entity.Models.DTO
{
    public class FreemiumCountriesBody
    {
        public List<FreemiumCountriesModel> countries { get; set; }
    }
}
