namespace PelvaTec.Entity.Models
{
    public class BgVpnModel
    {
        public string ConnectedProtocol { get; set; }

        /// <summary>
        /// DateTime.MinValue until set; its Kind is not fixed here.
        /// </summary>
        public System.DateTime ConnectedTime { get; set; }

        public string Obfuscation { get; set; }
    }
}
