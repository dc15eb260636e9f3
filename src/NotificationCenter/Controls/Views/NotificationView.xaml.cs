using System.Windows.Controls;

namespace NotificationCenter.Controls.Views
{
    /// <summary>
    /// The view of NotificationViewModel.
    /// </summary>
    public partial class NotificationView : UserControl
    {
        public NotificationView()
        {
            InitializeComponent();
        }
    }
}
