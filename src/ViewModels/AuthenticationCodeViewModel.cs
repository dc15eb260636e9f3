namespace PelvaTec.App.ViewModels
{
    public class AuthenticationCodeViewModel : Caliburn.Micro.Screen
    {

    }
}
