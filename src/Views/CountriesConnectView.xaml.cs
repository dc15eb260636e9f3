using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of CountriesConnectViewModel.
    /// </summary>
    public partial class CountriesConnectView : UserControl
    {
        public CountriesConnectView()
        {
            InitializeComponent();
        }
    }
}
