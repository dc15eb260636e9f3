namespace PelvaTec.Entity.Models
{
    public class ApplicationListModel
    {

    }
}
