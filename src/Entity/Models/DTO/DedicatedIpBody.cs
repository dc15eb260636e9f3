/*
 * Body of a dedicated IP reply, holding its dedicated_ip_detail.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class DedicatedIpBody
    {
        public DedicatedIpDetail dedicated_ip_detail { get; set; }
    }
}
