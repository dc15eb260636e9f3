namespace PelvaTec.Core.Interfaces
{
    public interface ILogger
    {
        void Info(string p0);
        void Info(string p0, object p1);
    }
}
