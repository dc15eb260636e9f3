namespace PelvaTec.Core.Interfaces
{
    public interface IOAuth2BaseURLProvider
    {

    }
}
