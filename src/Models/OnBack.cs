/*
 * No members; only the type of an instance tells anything.
 */
namespace PelvaTec.App.Models
{
    public class OnBack
    {

    }
}
