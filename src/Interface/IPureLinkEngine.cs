/*
 * Process takes a URL string and returns nothing to its caller.
 */
namespace PelvaTec.App.Interface
{
    public interface IPureLinkEngine
    {
        void Process(string url);
    }
}
