/*
 * One entry of SetupDevicesBody.setup_devices, made of title, url and light_x1 strings.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class SetupDevice
    {
        public string light_x1 { get; set; }

        public string title { get; set; }

        public string url { get; set; }
    }
}
