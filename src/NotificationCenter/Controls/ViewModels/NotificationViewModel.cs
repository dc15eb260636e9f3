namespace NotificationCenter.Controls.ViewModels
{
    public class NotificationViewModel
    {

    }
}
