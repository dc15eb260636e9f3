namespace PelvaTec.Entity.Models.DTO
{
    public class MigrationTokenBody
    {
        public object refreshToken { get; set; }

        public string token { get; set; }
    }
}
