using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of CountryStatusViewModel.
    /// </summary>
    public partial class CountryStatusView : UserControl
    {
        public CountryStatusView()
        {
            InitializeComponent();
        }
    }
}
