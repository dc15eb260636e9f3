/*
 * One active add-on, with its title, slug, display text and automation id; Expiry is kept as text,
 * not a date.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class ActiveAddon
    {
        public string AddonText { get; set; }

        public string AddonText_AutomationId { get; set; }

        public string Expiry { get; set; }

        public string Slug { get; set; }

        public string Title { get; set; }
    }
}
