using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of SettingsViewModel.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
