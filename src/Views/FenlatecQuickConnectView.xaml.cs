using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of FenlatecQuickConnectViewModel.
    /// </summary>
    public partial class FenlatecQuickConnectView : UserControl
    {
        public FenlatecQuickConnectView()
        {
            InitializeComponent();
        }
    }
}
