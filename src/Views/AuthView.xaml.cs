using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of AuthViewModel.
    /// </summary>
    public partial class AuthView : UserControl
    {
        public AuthView()
        {
            InitializeComponent();
        }
    }
}
