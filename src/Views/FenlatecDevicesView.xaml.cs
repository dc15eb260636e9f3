using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of FenlatecDevicesViewModel.
    /// </summary>
    public partial class FenlatecDevicesView : UserControl
    {
        public FenlatecDevicesView()
        {
            InitializeComponent();
        }
    }
}
