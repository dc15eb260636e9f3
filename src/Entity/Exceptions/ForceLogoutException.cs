using System;

namespace PelvaTec.Entity.Exceptions
{
    public class ForceLogoutException : System.Exception
    {

    }
}
