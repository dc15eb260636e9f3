using PelvaTec.App.Interface;

namespace PelvaTec.App.Helper
{
    public class MessageBoxViewer : IMessageBoxViewer
    {

    }
}
