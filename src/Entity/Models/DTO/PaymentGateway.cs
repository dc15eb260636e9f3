/*
 * A profile's payment gateway, known here only by its Name.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class PaymentGateway
    {
        public string Name { get; set; }
    }
}
