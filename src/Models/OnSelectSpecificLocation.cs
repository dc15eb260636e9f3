/*
 * Holds one SelectedLocation string, which is null until it is set.
 */
namespace PelvaTec.App.Models
{
    public class OnSelectSpecificLocation
    {
        public string SelectedLocation { get; set; }
    }
}
