/*
 * Carries one flag telling whether initializing succeeded.
 */
namespace PelvaTec.Entity.Models
{
    public class InitializingStatusModel
    {
        public bool IsInitializingSuccess { get; set; }
    }
}
