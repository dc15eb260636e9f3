namespace PelvaTec.App.ViewModels
{
    public class SplitAppsListViewModel
    {

    }
}
