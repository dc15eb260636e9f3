namespace PelvaTec.App.Models
{
    public enum UpdateType
    {
        None,
        AutoUpateApp,
        // A check found no update (Settings reads NoUpdate, member links UnAvailable).
        NoUpdate,
        UnAvailable = NoUpdate
    }
}
