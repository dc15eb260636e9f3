/*
 * Declares only the nested Content class, a title and description pair.
 */
namespace PelvaTec.Entity.Models
{
    public class HelpModel
    {
        public class Content
        {
            public string Title { get; set; }

            public string Description { get; set; }
        }

    }
}
