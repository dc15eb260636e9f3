namespace NotificationCenter.Infrastructure.Models
{
    public class LocalizedText
    {
        public object En { get; set; }
    }
}
