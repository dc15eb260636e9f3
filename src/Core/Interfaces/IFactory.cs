namespace PelvaTec.Core.Interfaces
{
    public interface IFactory
    {

    }
}
