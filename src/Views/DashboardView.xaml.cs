using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of DashboardViewModel.
    /// </summary>
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
