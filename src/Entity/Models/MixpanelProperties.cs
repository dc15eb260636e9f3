using System.Collections.Generic;

namespace PelvaTec.Entity.Models
{
    public class MixpanelProperties
    {
        public Dictionary<string, object> MixPanelPropertiesDictionary { get; set; } = new Dictionary<string, object>();
    }
}
