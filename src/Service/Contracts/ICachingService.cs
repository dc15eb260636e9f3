namespace PelvaTec.Service.Contracts
{
    public interface ICachingService
    {
        string GetContent(string p0);
        void Initialize();
    }
}
