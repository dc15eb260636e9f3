/*
 * Declares Info-level logging, optionally followed by an extra data object.
 */
namespace PelvaTec.Core.Interfaces
{
    public interface ILogger
    {
        void Info(string message);
        void Info(string message, object data);
    }
}
