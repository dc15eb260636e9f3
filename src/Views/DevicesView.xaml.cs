using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of DevicesViewModel.
    /// </summary>
    public partial class DevicesView : UserControl
    {
        public DevicesView()
        {
            InitializeComponent();
        }
    }
}
