/*
 * A protocol's display Name paired with its ProtocolSlug.
 */
namespace PelvaTec.Entity.Models
{
    public class ProtocolModel
    {
        public string Name { get; set; }

        public string ProtocolSlug { get; set; }
    }
}
