/*
 * One dislike reason: title, placeholder text and an IsReasonRequired flag.
 */
namespace PelvaTec.Entity.Models
{
    public class DislikeReasonModel
    {
        public bool IsReasonRequired { get; set; }

        public string Placeholder { get; set; }

        public string Title { get; set; }
    }
}
