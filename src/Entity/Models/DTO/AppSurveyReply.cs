/*
 * A survey reply that carries only a body and has no header.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class AppSurveyReply
    {
        public AppSurveyBody body { get; set; }
    }
}
