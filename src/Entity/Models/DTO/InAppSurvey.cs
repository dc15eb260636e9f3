/*
 * Holds a survey's content, cta and url as plain strings.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class InAppSurvey
    {
        public string content { get; set; }

        public string cta { get; set; }

        public string url { get; set; }
    }
}
