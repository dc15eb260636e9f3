using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of FenlatecSettingsViewModel.
    /// </summary>
    public partial class FenlatecSettingsView : UserControl
    {
        public FenlatecSettingsView()
        {
            InitializeComponent();
        }
    }
}
