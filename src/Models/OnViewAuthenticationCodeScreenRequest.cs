/*
 * Empty class with nothing inside; instances differ only by their type.
 */
namespace PelvaTec.App.Models
{
    public class OnViewAuthenticationCodeScreenRequest
    {

    }
}
