using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of ConnectionStatusViewModel.
    /// </summary>
    public partial class ConnectionStatusView : UserControl
    {
        public ConnectionStatusView()
        {
            InitializeComponent();
        }
    }
}
