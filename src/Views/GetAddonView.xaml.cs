using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of GetAddonViewModel.
    /// </summary>
    public partial class GetAddonView : UserControl
    {
        public GetAddonView()
        {
            InitializeComponent();
        }
    }
}
