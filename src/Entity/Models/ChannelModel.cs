/*
 * One channel entry: its URL, colour, id, name and title, plus whether it is locked.
 */
namespace PelvaTec.Entity.Models
{
    public class ChannelModel
    {
        public string ChannelUrl { get; set; }

        public string Color { get; set; }

        public string Id { get; set; }

        public bool IsLocked { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }
    }
}
