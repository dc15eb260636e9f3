using System;
using System.Collections.Generic;

namespace PelvaTec.Entity.Models
{
    /// <summary>
    /// The properties every analytics event carries; callers add their own to the copy.
    /// </summary>
    public class MixpanelProperties
    {
        public Dictionary<string, object> MixPanelPropertiesDictionary { get; set; } = new Dictionary<string, object>
        {
            ["username"] = AtomModel.Username,
            ["app_version"] = App.Common.ProductVersion,
            ["language"] = App.Common.AppLanguage,
            ["os_version"] = Environment.OSVersion.VersionString,
            ["is_connected"] = AtomModel.IsConnected,
        };
    }
}
