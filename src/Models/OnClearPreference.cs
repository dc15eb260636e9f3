/*
 * One flag, ClearCountryViewModelProps, which is false unless set to true.
 */
namespace PelvaTec.App.Models
{
    public class OnClearPreference
    {
        public bool ClearCountryViewModelProps { get; set; }
    }
}
