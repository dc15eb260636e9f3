using System;

namespace PelvaTec.App.Helper
{
    public class BackgroundWorker
    {
        public void Initialize()
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
