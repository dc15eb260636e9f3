using PelvaTec.Core.Interfaces;

namespace PelvaTec.Core.Factory
{
    public class AunthenticationManagerFactory : IFactory
    {

    }
}
