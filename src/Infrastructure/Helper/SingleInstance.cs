using System;
using PelvaTec.Entity.Enums;

namespace PelvaTec.Infrastructure.Helper
{
    public class SingleInstance
    {
        public SingleInstance(System.Guid guid)
        {
        }

        public event System.Action<object,PelvaTec.App.ArgumentsReceivedEventArgs> ArgumentsReceived;

        public void Dispose()
        {
            throw new NotImplementedException(); // GEN
        }

        public bool IsFirstInstance { get; set; }

        public void ListenForArgumentsFromSuccessiveInstances()
        {
            throw new NotImplementedException(); // GEN
        }

        public void PassArgumentsToFirstInstance(string[] p0)
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
