using System;
using System.Threading.Tasks;

namespace PelvaTec.App.ViewModels
{
    public class UpdateViewModel
    {
        public Task AutoUpdate(bool p0)
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
