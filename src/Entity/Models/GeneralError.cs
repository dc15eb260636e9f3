/*
 * Error details: an integer code, title and message, plus Action, Cta and Url strings.
 */
namespace PelvaTec.Entity.Models
{
    public class GeneralError
    {
        public string Action { get; set; }

        public int Code { get; set; }

        public string Cta { get; set; }

        public string Message { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }
    }
}
