/*
 * A login reply body: the is_migrated flag and a password string.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class LoginBody
    {
        public bool is_migrated { get; set; }

        public string password { get; set; }
    }
}
