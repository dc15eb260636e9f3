namespace PelvaTec.Service
{
    public class MixpanelService
    {
        public static string Token { get; set; }
    }
}
