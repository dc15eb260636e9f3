/*
 * Holds a replaceable lookup function from one string to another; null until assigned.
 */
namespace PelvaTec.Service.Helper
{
    public class StringResources
    {
        public System.Func<string, string> GetString { get; set; }
    }
}
