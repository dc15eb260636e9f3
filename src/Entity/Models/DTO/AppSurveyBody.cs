/*
 * Wraps the in_app_survey object of a survey reply's body.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class AppSurveyBody
    {
        public InAppSurvey in_app_survey { get; set; }
    }
}
