/*
 * The contract CachingService fulfils; GetContent returns a cached file's text or null.
 */
namespace PelvaTec.Service.Contracts
{
    public interface ICachingService
    {
        string GetContent(string name);
        void Initialize();
    }
}
