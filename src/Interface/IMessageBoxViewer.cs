namespace PelvaTec.App.Interface
{
    public interface IMessageBoxViewer
    {

    }
}
