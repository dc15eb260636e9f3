using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of NotificationsViewModel.
    /// </summary>
    public partial class NotificationsView : UserControl
    {
        public NotificationsView()
        {
            InitializeComponent();
        }
    }
}
