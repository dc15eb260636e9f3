/*
 * Adds nothing of its own, so all behavior comes from ConnectionStatus.
 */
using PelvaTec.App.Models;

namespace PelvaTec.App.ViewModels
{
    public class CountryStatusViewModel : ConnectionStatus
    {
    }
}
