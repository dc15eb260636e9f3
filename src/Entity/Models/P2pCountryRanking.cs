/*
 * Declares P2pCountryRanking as a class with no members.
 */
namespace PelvaTec.Entity.Models
{
    public class P2pCountryRanking
    {

    }
}
