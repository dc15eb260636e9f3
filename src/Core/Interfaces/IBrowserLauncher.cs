namespace PelvaTec.Core.Interfaces
{
    public interface IBrowserLauncher
    {

    }
}
