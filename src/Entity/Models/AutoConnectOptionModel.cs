/*
 * Holds one auto-connect choice; the static RecommendedLocationLocalizedDisplayName is shared by
 * every instance, unlike the per-option properties.
 */
namespace PelvaTec.Entity.Models
{
    public class AutoConnectOptionModel
    {
        public string DisplayName { get; set; }

        public int Id { get; set; }

        public bool IsActive { get; set; }

        public string Name { get; set; }

        public string OptionSlug { get; set; }

        public static string RecommendedLocationLocalizedDisplayName { get; set; }
    }
}
