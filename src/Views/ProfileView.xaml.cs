using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of ProfileViewModel.
    /// </summary>
    public partial class ProfileView : UserControl
    {
        public ProfileView()
        {
            InitializeComponent();
        }
    }
}
