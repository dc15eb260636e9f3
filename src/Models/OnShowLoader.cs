/*
 * A single ShowLoader flag; a new instance has it false.
 */
namespace PelvaTec.App.Models
{
    public class OnShowLoader
    {
        public bool ShowLoader { get; set; }
    }
}
