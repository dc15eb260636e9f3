namespace PelvaTec.App.Models
{
    public enum UpdateType
    {
        AutoUpateApp,
        None,
        NoUpdate,
        UnAvailable
    }
}
