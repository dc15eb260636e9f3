namespace PelvaTec.Entity.Models
{
    public class ChannelModel
    {
        public object ChannelUrl { get; set; }

        public string Color { get; set; }

        public object Id { get; set; }

        public bool IsLocked { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }
    }
}
