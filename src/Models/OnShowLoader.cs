namespace PelvaTec.App.Models
{
    public class OnShowLoader
    {
        public bool OnFav { get; set; }
    }
}
