/*
 * Three string properties, image URI, title and URL, all null by default.
 */
namespace PelvaTec.App.Models
{
    public class DevicesModel
    {
        public string ImageUri { get; set; }

        public string Title { get; set; }

        public string URL { get; set; }
    }
}
