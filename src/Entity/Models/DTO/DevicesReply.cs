/*
 * A devices reply pairing a ReplyHeader with a SetupDevicesBody.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class DevicesReply
    {
        public SetupDevicesBody body { get; set; }

        public ReplyHeader header { get; set; }
    }
}
