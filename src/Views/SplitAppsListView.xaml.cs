using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of SplitAppsListViewModel.
    /// </summary>
    public partial class SplitAppsListView : UserControl
    {
        public SplitAppsListView()
        {
            InitializeComponent();
        }
    }
}
