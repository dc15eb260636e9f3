using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of GetDedicatedAddOnViewModel.
    /// </summary>
    public partial class GetDedicatedAddOnView : UserControl
    {
        public GetDedicatedAddOnView()
        {
            InitializeComponent();
        }
    }
}
