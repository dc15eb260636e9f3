using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of AboutSettingsViewModel.
    /// </summary>
    public partial class AboutSettingsView : UserControl
    {
        public AboutSettingsView()
        {
            InitializeComponent();
        }
    }
}
