/*
 * Display texts (heading, message, button text and URL, background colour, action), an int Code
 * and three flags; unset values are null, 0 or false.
 */
namespace PelvaTec.App.Models
{
    public class OnErrorMessage
    {
        public string Action { get; set; }

        public string ActionButtonText { get; set; }

        public string ActionButtonUrl { get; set; }

        public string BackgroundColor { get; set; }

        public int Code { get; set; }

        public string Heading { get; set; }

        public bool IsError { get; set; }

        public string Message { get; set; }

        public bool RetryAble { get; set; }

        public bool ShowCloseButton { get; set; }
    }
}
