/*
 * A freemium countries reply that carries only its body, with no header.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class FreemiumCountriesReply
    {
        public FreemiumCountriesBody body { get; set; }
    }
}
