using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of CitiesConnectViewModel.
    /// </summary>
    public partial class CitiesConnectView : UserControl
    {
        public CitiesConnectView()
        {
            InitializeComponent();
        }
    }
}
