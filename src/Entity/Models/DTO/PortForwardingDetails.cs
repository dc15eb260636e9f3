/*
 * An availability flag and port numbers; ports stays null unless it is assigned.
 */
using System.Collections.Generic;

namespace PelvaTec.Entity.Models.DTO
{
    public class PortForwardingDetails
    {
        public bool is_available { get; set; }

        public List<int> ports { get; set; }
    }
}
