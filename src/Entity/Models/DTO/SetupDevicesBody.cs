/*
 * Wraps a list of SetupDevice entries under the setup_devices name.
 */
using System.Collections.Generic;

namespace PelvaTec.Entity.Models.DTO
{
    public class SetupDevicesBody
    {
        public List<SetupDevice> setup_devices { get; set; }
    }
}
